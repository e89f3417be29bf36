/*
 * Controls a Marantz receiver over one serial port as both a volume device and a routing device.
 * Commands go out as text ended by a carriage return. Replies are buffered, split at carriage
 * returns and parsed into mute, power, input, volume and maximum-volume state, and each change
 * raises the matching event. Routing and volume commands first power on the main zone unless it is
 * known to be on. Getters report only what the last parsed replies said, so they keep their
 * defaults until the receiver answers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using Crestron.SimplSharpPro.DeviceSupport;

namespace ElsaRen.Program.AudioComponents
{
    public class Marantz : IVolume, IRouter
    {
        /// <summary>
        /// Each event starts with an empty handler, so Invoke in ProcessPoll never meets null even
        /// without subscribers. The event args carry only zeros and an empty string, so subscribers
        /// must read the new state through the getters.
        /// </summary>
        public event EventHandler<GenericEventArgs> GainChanged = (sender, e) => { };
        public event EventHandler<GenericEventArgs> MuteChanged = (sender, e) => { };
        public event EventHandler<GenericEventArgs> RouteChanged = (sender, e) => { };
        public event EventHandler<GenericEventArgs> PowerChanged = (sender, e) => { };
        /// <summary>
        /// output selects the port by index in cs.ComPorts. The receive handler is attached before
        /// Register is called.
        /// </summary>
        public Marantz(IComPorts cs, uint output)
        {
            ComPort = cs.ComPorts[output];
            ComPort.SerialDataReceived += ComPortOnSerialDataReceived;
            ComPort.Register();
        }
        public string Id { get; set; }
        public int Output { get; set; }
        public string Name { get; set; }
        public bool MainVolume { get; set; }
        private ComPort ComPort { get; set; }
        /// <summary>
        /// 1-based position in MarantzInputs.Inputs; it stays 0 until a source reply is parsed.
        /// </summary>
        private int MainRouteInput { get; set; }
        /// <summary>
        /// Percent from AnalogScaler, while MainVolumeDb keeps the raw number from the MV reply.
        /// </summary>
        private int MainVolumeLevel { get; set; }
        private int MainVolumeDb { get; set; }
        private bool MainMute { get; set; }
        private bool MainZoneOn { get; set; }
        /// <summary>
        /// Held in tenths: a reported value below 100 is multiplied by 10 before it is stored.
        /// </summary>
        private int MainVolumeMax { get; set; }
        /// <summary>
        /// Null until the first MVMAX reply arrives, so percent levels cannot be computed before
        /// then.
        /// </summary>
        private QSCDriver.Helpers.AnalogScaler AnalogScaler { get; set; }
        /// <summary>
        /// Holds any text after the last carriage return. It starts null, and += treats null as
        /// empty.
        /// </summary>
        private string RxBuffer { get; set; }
        /// <summary>
        /// input is 1-based, so SetRoute(2) sends SICD. A value outside 1–25 throws from the list
        /// indexer, after any ZMON that CheckZoneOn sent.
        /// </summary>
        public void SetRoute(int input)
        {
            CheckZoneOn();
            SendSerialData(MarantzInputs.Inputs[input - 1]);
        }

        /// <summary>
        /// output is not used, so this overload behaves exactly as SetRoute(input).
        /// </summary>
        public void SetRoute(int input, int output)
        {
            CheckZoneOn();
            SendSerialData(MarantzInputs.Inputs[input - 1]);
        }

        public void SetMute(int output, bool state)
        {
            SendSerialData(state ?"MUON":"MUOFF");
        }

        public void SetMute(bool state)
        {
            SendSerialData(state ? "MUON" : "MUOFF");
        }

        /// <summary>
        /// Both overloads return the last parsed input number, whatever output is given.
        /// </summary>
        public double GetRoute(int output)
        {
            return MainRouteInput;
        }

        public double GetRoute()
        {
            return MainRouteInput;
        }

        public bool GetMute(int output)
        {
            return MainMute;
        }

        /// <summary>
        /// The new level becomes known only when the receiver's MV reply is parsed.
        /// </summary>
        public void VolumeUp()
        {
            CheckZoneOn();
            SendSerialData("MVUP");
        }

        public void VolumeDn()
        {
            CheckZoneOn();
            SendSerialData("MVDOWN");
        }

        public void SetVolumePercent(int level, int ramp)
        {
        }

        /// <summary>
        /// level is formatted with at least two digits, so 5 is sent as MV05 and 45 as MV45, on the
        /// same scale MainVolumeDb reports. ramp is not used.
        /// </summary>
        public void SetVolumeDb(int level, int ramp)
        {
            CheckZoneOn();
            SendSerialData("MV" + level.ToString("00"));
        }

        /// <summary>
        /// The command is chosen from the last reported mute state, so before any MU reply has
        /// arrived this sends MUON.
        /// </summary>
        public void MuteToggle()
        {
            SendSerialData(MainMute ? "MUOFF" : "MUON");
        }

        public void Mute(bool state)
        {
            SendSerialData(state ? "MUON" : "MUOFF");
        }

        public bool GetMute()
        {
            return MainMute;
        }

        /// <summary>
        /// Stays 0 until both an MVMAX reply and an MV reply have been parsed.
        /// </summary>
        public int GetVolumePercent()
        {
            return MainVolumeLevel;
        }

        public double GetVolumeDb()
        {
            return MainVolumeDb;
        }

        /// <summary>
        /// Asks for main zone power; the ZMON or ZMOFF reply sets MainZoneOn and raises
        /// PowerChanged.
        /// </summary>
        public void Poll()
        {
            SendSerialData("ZM?");
        }

        /// <summary>
        /// MainZoneOn changes only when a ZMON reply is parsed. Until then, every call sends ZMON
        /// again and blocks the calling thread for one second before the caller's own command goes
        /// out.
        /// </summary>
        private void CheckZoneOn()
        {
            if (MainZoneOn) return;
            SendSerialData("ZMON");
            Thread.Sleep(TimeSpan.FromSeconds(1));
        }

        private void SendSerialData(string data)
        {
            // Adds the carriage return that ends every command, the same character reply parsing
            // splits on.
            ComPort.Send(data + '\r');
        }
        /// <summary>
        /// Gathers partial serial data and handles every carriage-return-terminated reply in it; a
        /// partial reply stays buffered until more data comes in.
        /// </summary>
        private void ComPortOnSerialDataReceived(ComPort receivingcomport, ComPortSerialDataEventArgs args)
        {
            RxBuffer += args.SerialData;
            
            // For example, with RxBuffer holding MUON\rMV4, the loop handles MUON and keeps MV4
            // until more data arrives.
            while (RxBuffer.Contains("\r"))
            {
                var rxData = RxBuffer.Substring(0, RxBuffer.IndexOf("\r", StringComparison.Ordinal));
                RxBuffer = RxBuffer.Remove(0, rxData.Length + 1); //clear buffer for this command
                ProcessPoll(rxData);
            }
        }

        private void ProcessPoll(string data)
        {
            foreach (var line in data.Split('\r'))
            {
                // The switch compares the upper-cased line, while the MV and SI checks below use
                // the line exactly as received.
                switch (line.ToUpper())
                {
                    
                    // The reply carries a number after MVMAX.
                    case var max when max.StartsWith("MVMAX"):
                            // MVMAX98 gives 98, which is below 100 and becomes 980; a value of 100
                            // or more is kept as is. A remainder that is not a whole number makes
                            // Convert.ToInt32 throw out of the receive handler.
                            MainVolumeMax = Convert.ToInt32(line.Replace("MVMAX", string.Empty));
                            if(MainVolumeMax < 100) MainVolumeMax *= 10;
                            // A new scaler is built on every MVMAX reply, so later percent levels
                            // follow the newest maximum.
                            AnalogScaler = new QSCDriver.Helpers.AnalogScaler(0, 100, -800, MainVolumeMax);
                            
                        break;
                    case ("MUON"):
                            MainMute = true;
                            MuteChanged.Invoke(this, new GenericEventArgs(0,0,string.Empty,0,0));
                        break;
                    case ("MUOFF"):
                            MainMute = false;
                            MuteChanged.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
                        break;
                    case ("ZMON"):
                            MainZoneOn = true;
                            PowerChanged.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
                        break;
                    case ("ZMOFF"):
                            MainZoneOn = false;
                            PowerChanged.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
                        break;
                }
                // Any line containing MV but not MVMAX is parsed as a number; the percent level
                // follows once an MVMAX reply has set AnalogScaler.
                if (line.Contains("MV") && !line.Contains("MVMAX"))
                {
                    // MV50 stores 50 in MainVolumeDb but passes 500 to the scaler. A three-digit
                    // value such as 505 passes through unchanged.
                    var volumeLevel = Convert.ToInt32(line.Replace("MV", string.Empty));
                    MainVolumeDb = volumeLevel;
                    // Maps the receiver level, in tenths as for MVMAX, from the range -800 to max
                    // onto 0–100 percent.
                    MainVolumeLevel = AnalogScaler?.GetScale(volumeLevel < 100 ? volumeLevel * 10 : volumeLevel) ?? MainVolumeLevel;
                    GainChanged.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
                }
                else if (line.Contains("SI") && MarantzInputs.Inputs.Contains(line))
                {
                    MainRouteInput = MarantzInputs.Inputs.IndexOf(line) + 1;
                    RouteChanged.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
                }
            }


        }


    }
    /// <summary>
    /// The order of Inputs fixes the 1-based input numbers that SetRoute and GetRoute use: Phono is
    /// 1, Cd is 2, and so on through Fvp as 25.
    /// </summary>
    public static class MarantzInputs
    {
        public static string Phono => "SIPHONO";
        public static string Cd => "SICD";
        public static string Tuner => "SITUNER";
        public static string Dvd => "SIDVD";
        public static string Bd => "SIBD";
        public static string Tv => "SITV";
        public static string SatCbl => "SISAT/CBL";
        public static string MPlay => "SIMPLAY";
        public static string Game => "SIGAME";
        public static string Aux1 => "SIAUX1";
        public static string Aux2 => "SIAUX2";
        public static string HdRadio => "SIHDRADIO";
        public static string Net => "SINET";
        public static string Pandora => "SIPADORA";
        public static string SiriusXm => "SISIRIUSXM";
        public static string LastFm => "SILASTFM";
        public static string Flickr => "SIFLICKR";
        public static string Favorites => "SIFAVORITES";
        public static string Radio => "SIRADIO";
        public static string Server => "SISERVER";
        public static string UsbIpod => "SIUSB/IPOD";
        public static string Usb => "SIUSB";
        public static string Ipd => "SIIPD";
        public static string Irp => "SIIRP";
        public static string Fvp => "SIFVP";

        /// <summary>
        /// Inputs is a public, writable static list, so adding or reordering entries renumbers
        /// every input after that point.
        /// </summary>
        public static List<string> Inputs = new List<string> { Phono,Cd,Tuner,Dvd,Bd,Tv,SatCbl,MPlay,Game,Aux1,Aux2,HdRadio,Net,Pandora,SiriusXm,
        LastFm,Flickr,Favorites,Radio,Server,UsbIpod,Usb,Ipd,Irp,Fvp};
    }
}
