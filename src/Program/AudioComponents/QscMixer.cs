/*
 * Holds a QSC mixer component with an output number and id, all set through properties.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscMixer
    {
        public MixerComponent Mixer { get; set; }
        public int Output { get; set; }
        public string Id { get; set; }
    }
}
