/*
 * Function numbers for shade areas and loads. Area presets take 1–10, SetLevel is 0, and Open,
 * Close and Stop sit at 11–13, while load functions run 0–3.
 */
namespace ElsaRen.Program.Shades
{
    public enum ShadesAreaPositions
    {
        SetLevel = 0,
        Open = 11,
        Close = 12,
        Stop = 13,
        Preset1 = 1,
        Preset2 = 2,
        Preset3 = 3,
        Preset4 = 4,
        Preset5 = 5,
        Preset6 = 6,
        Preset7 = 7,
        Preset8 = 8,
        Preset9 = 9,
        Preset10 = 10
    }

    public enum ShadesLoadPositions
    {
        Level = 0,
        On = 1,
        Off = 2,
        Stop = 3
    }
}
