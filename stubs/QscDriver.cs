// Stand-in for the QSC Q-SYS core and its driver, QSCDriver. The components keep their values as a
// core would: what is set is what is read back. Gains convert between percent and dB over one fixed
// range (-100 dB to +20 dB). Mixers have four inputs and four outputs, combiners four walls; Poll
// counts the status requests the program makes.
using System;
using System.Collections.Generic;
using QSCDriver.Helpers;

namespace QSCDriver.Helpers
{
    /// <summary>
    /// Linear scaling of a value from the input range (last two arguments) onto the output range
    /// (first two), rounded to the nearest whole number.
    /// </summary>
    public class AnalogScaler
    {
        private readonly int outMin;
        private readonly int outMax;
        private readonly int inMin;
        private readonly int inMax;

        public AnalogScaler(int outMin, int outMax, int inMin, int inMax)
        {
            this.outMin = outMin;
            this.outMax = outMax;
            this.inMin = inMin;
            this.inMax = inMax;
        }

        public int GetScale(int value)
        {
            return (int)Math.Round(outMin + (double)(value - inMin) * (outMax - outMin) / (inMax - inMin));
        }
    }

    public class GenericEventArgs : EventArgs
    {
        public GenericEventArgs(string sValue)
        {
            SValue = sValue;
        }

        public string SValue { get; }
    }
}

namespace QSCDriver.Component
{
    public abstract class Component
    {
        protected Component(string name)
        {
        }

        public int PollCount { get; private set; }

        public void Poll()
        {
            PollCount++;
        }
    }

    /// <summary>
    /// One gain level, kept both in percent and in dB.
    /// </summary>
    internal class Level
    {
        private static readonly AnalogScaler ToDb = new AnalogScaler(-100, 20, 0, 100);
        private static readonly AnalogScaler ToPercent = new AnalogScaler(0, 100, -100, 20);

        public int Percent { get; private set; }
        public double Db { get; private set; } = -100;

        public void SetPercent(int percent)
        {
            Percent = percent;
            Db = ToDb.GetScale(percent);
        }

        public void SetDb(int db)
        {
            Db = db;
            Percent = ToPercent.GetScale(db);
        }
    }

    public class GainComponent : Component
    {
        private readonly Level level = new();

        public GainComponent(string name) : base(name)
        {
        }

        public bool MuteValue { get; private set; }
        public int GainValuePercent => level.Percent;
        public double GainValue => level.Db;

        public void SetGainPercentage(int value, int ramp)
        {
            level.SetPercent(value);
        }

        public void SetGain(int value, int ramp)
        {
            level.SetDb(value);
        }

        public void SetMute(bool state)
        {
            MuteValue = state;
        }
    }

    public class RouterComponent : Component
    {
        private readonly Dictionary<int, int> routes = new();
        private readonly Dictionary<int, bool> mutes = new();

        public RouterComponent(string name) : base(name)
        {
        }

        public void SetRoute(int input, int output)
        {
            routes[output] = input;
        }

        public void SetMute(int output, bool state)
        {
            mutes[output] = state;
        }

        public double GetRouteStatus(int output)
        {
            return routes.GetValueOrDefault(output);
        }

        public bool GetMuteStatus(int output)
        {
            return mutes.GetValueOrDefault(output);
        }
    }

    public class MixerComponent : Component
    {
        private readonly Dictionary<(int, int), Level> levels = new();
        private readonly Dictionary<(int, int), bool> mutes = new();

        public MixerComponent(string name) : base(name)
        {
        }

        public int MaxInputs { get; } = 4;
        public int MaxOutputs { get; } = 4;

        // Inputs are kept under (input, 0), outputs under (0, output), crosspoints under both.
        private Level At(int input, int output)
        {
            return levels.TryGetValue((input, output), out var level) ? level : levels[(input, output)] = new Level();
        }

        public double GetGainInputDb(int input) => At(input, 0).Db;
        public double GetGainOutputDb(int output) => At(0, output).Db;
        public double GetGainInputOutputDb(int input, int output) => At(input, output).Db;
        public int GetGainInputPercent(int input) => At(input, 0).Percent;
        public int GetGainOutputPercent(int output) => At(0, output).Percent;
        public int GetGainInputOutputPercent(int input, int output) => At(input, output).Percent;
        public bool GetInputMute(int input) => mutes.GetValueOrDefault((input, 0));
        public bool GetOutputMute(int output) => mutes.GetValueOrDefault((0, output));
        public void SetInputMute(int input, bool state) => mutes[(input, 0)] = state;
        public void SetOutputMute(int output, bool state) => mutes[(0, output)] = state;
        public void SetInputGainPercent(int input, int value, int ramp) => At(input, 0).SetPercent(value);
        public void SetInputGainDb(int input, int value, int ramp) => At(input, 0).SetDb(value);
        public void SetOutputGainPercent(int output, int value, int ramp) => At(0, output).SetPercent(value);
        public void SetOutputGainDb(int output, int value, int ramp) => At(0, output).SetDb(value);
        public void SetInputOutputGainPercent(int input, int output, int value, int ramp) => At(input, output).SetPercent(value);
        public void SetInputOutputGainDb(int input, int output, int value, int ramp) => At(input, output).SetDb(value);
    }

    /// <summary>
    /// A room combiner block: each wall is open or closed and carries a config text. A change,
    /// whether made by the program or on the core, raises WallChanged with "wall.{n}.open" or
    /// "wall.{n}.config".
    /// </summary>
    public class RoomCombinerComponent : Component
    {
        private readonly Dictionary<int, bool> walls = new();
        private readonly Dictionary<int, string> configs = new();

        public RoomCombinerComponent(string name) : base(name)
        {
        }

        public int MaxWalls { get; } = 4;

        public event EventHandler<GenericEventArgs> WallChanged;

        public bool GetWallStatus(int wall) => walls.GetValueOrDefault(wall);
        public string GetWallConfig(int wall) => configs.GetValueOrDefault(wall, string.Empty);

        public void SetWall(int wall, bool open)
        {
            walls[wall] = open;
            WallChanged?.Invoke(this, new GenericEventArgs($"wall.{wall}.open"));
        }

        public void SetWallConfig(int wall, string config)
        {
            configs[wall] = config;
            WallChanged?.Invoke(this, new GenericEventArgs($"wall.{wall}.config"));
        }
    }

    public class ToggleComponent : Component
    {
        public ToggleComponent(string name) : base(name)
        {
        }
    }

    public class InputComponent : Component
    {
        public InputComponent(string name) : base(name)
        {
        }
    }

    public class SnapshotComponent
    {
    }
}
