/*
 * Volume contract shared by Marantz and QscGain: step up or down, set by percent or dB with a
 * ramp, mute, read back and poll.
 */
namespace ElsaRen.Program.AudioComponents
{
    public interface IVolume
    {
        string Id { get; set; }
        bool MainVolume { get; set; }
        void VolumeUp();
        void VolumeDn();
        void SetVolumePercent(int level, int ramp);
        void SetVolumeDb(int level, int ramp);
        void MuteToggle();
        void Mute(bool state);
        bool GetMute();
        int GetVolumePercent();
        double GetVolumeDb();
        void Poll();
    }
}
