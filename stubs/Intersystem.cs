// Stand-in for Intersystem_v2, which packs analog and digital values with their position into one
// string for an intersystem line and unpacks received strings into events. The text format here
// is this project's own: "A:{position}:{value}" and "D:{position}:{0|1}".
using System;
using InterfaceHelpers;
using Intersystem_v2.Models;

namespace Intersystem_v2
{
    public class Intersystem
    {
        public Intersystem(ILog log)
        {
        }

        public event EventHandler<AnalogDataArgs> ReceivedAnalog;
        public event EventHandler<DigitalDataArgs> ReceivedDigital;
        public event EventHandler<SerialDataArgs> ReceivedSerial;

        public string EncodeAnalog(int value, int position)
        {
            return $"A:{position}:{value}";
        }

        public string EncodeDigital(bool value, int position)
        {
            return $"D:{position}:{(value ? 1 : 0)}";
        }

        /// <summary>
        /// Raises the event that matches a received string; text in no known form is ignored.
        /// </summary>
        public void Decode(string data)
        {
            var parts = data.Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[1], out var position) || !int.TryParse(parts[2], out var value))
            {
                return;
            }

            if (parts[0] == "A") ReceivedAnalog?.Invoke(this, new AnalogDataArgs(value));
            if (parts[0] == "D") ReceivedDigital?.Invoke(this, new DigitalDataArgs(position, value != 0));
        }
    }
}

namespace Intersystem_v2.Models
{
    public class AnalogDataArgs : EventArgs
    {
        public AnalogDataArgs(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class DigitalDataArgs : EventArgs
    {
        public DigitalDataArgs(int position, bool value)
        {
            Position = position;
            Value = value;
        }

        public int Position { get; }
        public bool Value { get; }
    }

    public class SerialDataArgs : EventArgs
    {
    }
}
