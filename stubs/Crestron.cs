// Stand-in for the Crestron SDK (the processor, its console and its devices). Nothing here talks
// to hardware: devices register with Success and keep what the program sends them, so a test can
// read it, and input from a device is raised through one public method per event kind.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharpPro;

namespace Crestron.SimplSharp
{
    public delegate void SimplSharpProConsoleCmdFunction(string cmdParameters);

    public enum ConsoleAccessLevelEnum
    {
        AccessAdministrator
    }

    public static class CrestronConsole
    {
        private static readonly Dictionary<string, SimplSharpProConsoleCmdFunction> Commands = new();

        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction function, string name, string help,
            ConsoleAccessLevelEnum access)
        {
            return AddNewConsoleCommand(function, name, help, access, false);
        }

        /// <summary>
        /// The help text, access level and hidden flag are ignored, and true is always returned in
        /// this stub, while the Crestron console shows the help and limits the command to the given
        /// access level.
        /// </summary>
        public static bool AddNewConsoleCommand(SimplSharpProConsoleCmdFunction function, string name, string help,
            ConsoleAccessLevelEnum access, bool isHidden)
        {
            Commands[name] = function;
            return true;
        }

        public static void PrintLine(string format, params object[] args)
        {
            // In this stub the line goes to the process's standard output, not to the processor
            // console as in Crestron.
            Console.WriteLine(format, args);
        }

        /// <summary>
        /// Runs a line typed on the processor console: the first word names the command, the rest
        /// is handed to it. Answers false for an unknown command.
        /// </summary>
        public static bool RunCommand(string line)
        {
            var parts = line.Split(' ', 2);
            if (!Commands.TryGetValue(parts[0], out var function)) return false;
            function(parts.Length > 1 ? parts[1] : string.Empty);
            return true;
        }
    }
}

namespace Crestron.SimplSharpPro
{
    public enum eDeviceRegistrationUnRegistrationResponse
    {
        Success
    }

    public delegate void OnlineStatusChangeEventHandler(GenericBase currentDevice, OnlineOfflineEventArgs args);

    public delegate void BaseEventHandler(GenericBase device, BaseEventArgs args);

    public delegate void ButtonEventHandler(GenericBase device, ButtonEventArgs args);

    public class CrestronControlSystem
    {
        public List<GenericBase> Devices { get; } = new();
    }

    public class OnlineOfflineEventArgs : EventArgs
    {
        public OnlineOfflineEventArgs(bool online)
        {
            DeviceOnLine = online;
        }

        public bool DeviceOnLine { get; }
    }

    public class BaseEventArgs : EventArgs
    {
    }

    public class GenericBase
    {
        /// <summary>
        /// The id is ignored in this stub, while Crestron keeps it as the device's id.
        /// </summary>
        public GenericBase(uint id, CrestronControlSystem controlSystem)
        {
            ControlSystem = controlSystem;
        }

        public string RegistrationFailureReason { get; } = string.Empty;
        internal CrestronControlSystem ControlSystem { get; }

        public event OnlineStatusChangeEventHandler OnlineStatusChange;
        public event BaseEventHandler BaseEvent;

        /// <summary>
        /// This stub always answers Success and only adds the device to the control system's list,
        /// whereas registration on a Crestron processor can fail.
        /// </summary>
        public eDeviceRegistrationUnRegistrationResponse Register()
        {
            ControlSystem.Devices.Add(this);
            return eDeviceRegistrationUnRegistrationResponse.Success;
        }

        public void UnRegister()
        {
            ControlSystem.Devices.Remove(this);
        }

        public void SetOnline(bool online)
        {
            OnlineStatusChange?.Invoke(this, new OnlineOfflineEventArgs(online));
        }

        public void RaiseBaseEvent()
        {
            BaseEvent?.Invoke(this, new BaseEventArgs());
        }
    }

    public class GatewayBase : GenericBase
    {
        public GatewayBase(uint ipId, CrestronControlSystem controlSystem) : base(ipId, controlSystem)
        {
        }
    }

    /// <summary>
    /// Numbered sigs or ports of a device; an entry is made the first time it is asked for.
    /// </summary>
    public class CrestronCollection<T> where T : new()
    {
        private readonly Dictionary<uint, T> items = new();

        public T this[uint number] => items.TryGetValue(number, out var item) ? item : items[number] = new T();
    }

    /// <summary>
    /// A string going from the program to the device; every value sent is kept in order.
    /// </summary>
    public class StringInputSig
    {
        public List<string> Sent { get; } = new();

        public string StringValue
        {
            get => Sent.LastOrDefault();
            set => Sent.Add(value);
        }
    }

    /// <summary>
    /// A string the device reports back.
    /// </summary>
    public class StringOutputSig
    {
        public string StringValue { get; set; }
    }

    public class ComPort
    {
        public List<string> Sent { get; } = new();

        public void Send(string data)
        {
            Sent.Add(data);
        }

        /// <summary>
        /// The body is empty in this stub, so no setting is kept, while Crestron applies them to
        /// the port.
        /// </summary>
        public void SetComPortSpec(eComBaudRates baudRate, eComDataBits dataBits, eComParityType parity,
            eComStopBits stopBits, eComProtocolType protocol, eComHardwareHandshakeType hardwareHandshake,
            eComSoftwareHandshakeType softwareHandshake, bool reportCts)
        {
        }

        public enum eComBaudRates { ComspecBaudRate9600 }
        public enum eComDataBits { ComspecDataBits8 }
        public enum eComParityType { ComspecParityNone }
        public enum eComStopBits { ComspecStopBits1 }
        public enum eComProtocolType { ComspecProtocolRS232 }
        public enum eComHardwareHandshakeType { ComspecHardwareHandshakeNone }
        public enum eComSoftwareHandshakeType { ComspecSoftwareHandshakeNone }
    }

    public class Button
    {
        public Button(string name)
        {
            Name = name;
        }

        public object UserObject { get; set; }
        public string Name { get; }
    }

    public class ButtonEventArgs : EventArgs
    {
        public ButtonEventArgs(Button button)
        {
            Button = button;
        }

        public Button Button { get; }
    }
}

namespace Crestron.SimplSharpPro.DeviceSupport
{
    /// <summary>
    /// An Ethernet intersystem link to another processor: numbered string lines each way.
    /// </summary>
    public class Eisc : GenericBase
    {
        public Eisc(uint ipId, string ipAddress, CrestronControlSystem controlSystem) : base(ipId, controlSystem)
        {
        }

        public CrestronCollection<StringInputSig> StringInput { get; } = new();

        /// <summary>
        /// Raised with the line number and the text when the other processor sends a string.
        /// </summary>
        public event Action<uint, string> StringOutputChange;

        public void ReceiveString(uint line, string value)
        {
            StringOutputChange?.Invoke(line, value);
        }
    }
}

namespace Crestron.SimplSharpPro.Remotes
{
    public class Hr310 : GenericBase
    {
        public Hr310(uint rfId, GatewayBase gateway) : base(rfId, gateway.ControlSystem)
        {
        }

        public event ButtonEventHandler ButtonStateChange;

        public Button ChannelUp { get; } = new("ChannelUp");
        public Button ChannelDown { get; } = new("ChannelDown");
        public Button VolumeUp { get; } = new("VolumeUp");
        public Button VolumeDown { get; } = new("VolumeDown");
        public Button Mute { get; } = new("Mute");
        public Button Power { get; } = new("Power");
        public Button Custom1 { get; } = new("Custom1");
        public Button Custom2 { get; } = new("Custom2");
        public Button Custom3 { get; } = new("Custom3");
        public Button Custom4 { get; } = new("Custom4");
        public Button Custom5 { get; } = new("Custom5");
        public Button Custom6 { get; } = new("Custom6");
        public Button Custom7 { get; } = new("Custom7");
        public Button Custom8 { get; } = new("Custom8");

        public void Press(Button button)
        {
            ButtonStateChange?.Invoke(this, new ButtonEventArgs(button));
        }
    }
}

namespace Crestron.SimplSharpPro.DM
{
    public class Cec
    {
        public StringInputSig Send { get; } = new();
    }
}

namespace Crestron.SimplSharpPro.DM.Streaming
{
    public class DmNvx360 : GenericBase
    {
        public DmNvx360(uint ipId, CrestronControlSystem controlSystem) : base(ipId, controlSystem)
        {
        }

        public HdmiOutput HdmiOut { get; } = new();
        public NvxControl Control { get; } = new();
        public CrestronCollection<ComPort> ComPorts { get; } = new();

        public class HdmiOutput
        {
            public bool Enabled { get; private set; }
            public DM.Cec StreamCec { get; } = new();

            public void OutputEnable()
            {
                Enabled = true;
            }

            public void OutputDisable()
            {
                Enabled = false;
            }
        }

        public class NvxControl
        {
            public StringInputSig ServerUrl { get; } = new();
            public StringOutputSig ServerUrlFeedback { get; } = new();
        }
    }
}
