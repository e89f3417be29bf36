/*
 * Holds a room combiner component from the QSC driver, with an output number and id. RoomCombiner
 * derives from it to add wall control.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscCombiner
    {
        public QscCombiner(RoomCombinerComponent cbnr)
        {
            RoomCombiner = cbnr;
        }
        public RoomCombinerComponent RoomCombiner { get; set; }


        public int Output { get; set; }
        public string Id { get; set; }
    }
}
