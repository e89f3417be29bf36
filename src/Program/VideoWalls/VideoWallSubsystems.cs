/*
 * Numbers the two video-wall subsystems: presets as 0 and layers as 1.
 */
namespace ElsaRen.Program.VideoWalls
{
    public enum VideoWallSubsystems
    {
        Presets = 0,
        Layers = 1
    }
}
