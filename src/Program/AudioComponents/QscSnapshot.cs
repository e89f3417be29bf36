/*
 * Holds a QSC snapshot component and its id, both set through properties.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscSnapshot
    {
        public SnapshotComponent Snapshot { get; set; }
        public string Id { get; set; }
    }
}
