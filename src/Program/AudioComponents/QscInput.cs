/*
 * Pairs a QSC input component with an output number, id and name. The constructor sets all four,
 * and each stays settable afterwards.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscInput
    {
        public QscInput(InputComponent input, int output, string id, string name)
        {
            InputComponent = input;
            Output = output;
            Id = id;
            Name = name;
        }
        public InputComponent InputComponent { get; set; }
        public int Output { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
