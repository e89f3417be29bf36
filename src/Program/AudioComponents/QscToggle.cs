/*
 * Wraps a QSC toggle component given to the constructor, with an output number and id set through
 * properties.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscToggle
    {
        public QscToggle(ToggleComponent tgl)
        {
            Toggle = tgl;
        }
        public ToggleComponent Toggle { get; set; }
        public int Output { get; set; }
        public string Id { get; set; }
    }
}
