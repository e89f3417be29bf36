/*
 * Adapts a QSC gain component to IVolume. Each call forwards to Gain, which must be assigned
 * before any call, and the reads return the component's MuteValue, GainValue and GainValuePercent.
 * VolumeUp and VolumeDn do nothing here.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscGain : IVolume
    {
        public GainComponent Gain { get; set; }
        public int Output { get; set; }
        public string Id { get; set; }
        public bool MainVolume { get; set; }
        public void VolumeUp()
        {
        }

        public void VolumeDn()
        {
        }

        public void SetVolumePercent(int level, int ramp)
        {
            Gain.SetGainPercentage(level, ramp);
        }

        public void SetVolumeDb(int level, int ramp)
        {
            Gain.SetGain(level, ramp);
        }

        public void MuteToggle()
        {
            // Sets the opposite of the component's last known mute value rather than sending a
            // toggle command.
            Mute(!GetMute());

        }

        public void Mute(bool state)
        {
            Gain.SetMute(state);
        }

        public bool GetMute()
        {
            return Gain.MuteValue;
        }

        public int GetVolumePercent()
        {
            return Gain.GainValuePercent;
        }

        public double GetVolumeDb()
        {
            return Gain.GainValue;
        }

        public void Poll()
        {
            Gain.Poll();
        }
    }


}
