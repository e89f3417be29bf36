/*
 * Drives an NVX 360 decoder through the Crestron control system behind the IVideoControl
 * interface. The constructor creates and registers the device from a hexadecimal IP ID, and device
 * online changes are reported through CommunicationError. Routing sets the decoder's stream server
 * URL, CEC and serial data go out through the device's HDMI output and COM port, and base device
 * events are only logged.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using ElsaRen.Helpers;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.DM;
using Crestron.SimplSharpPro.DM.Streaming;

namespace ElsaRen.Program.VideoComponents
{
    public class NvxVideoZone : IVideoControl
    {


        public NvxVideoZone(string ipAddress, string username, string password, string ipid, CrestronControlSystem cs)
        {
            IpAddress = ipAddress;
            // The log is named after the IP address, so it must be set first.
            Log = new SeriLogBridge(IpAddress);

            Username = username;
            Password = password;

            // The IP ID string is parsed as hexadecimal, e.g. "1A" gives 26.
            Decoder = new DmNvx360(Convert.ToUInt16(ipid, 16), cs);
            Decoder.BaseEvent += DecoderOnBaseEvent;
            Decoder.OnlineStatusChange += DecoderOnOnlineStatusChange;

            var result = Decoder.Register();
            // A failed registration is reported as CommunicationError with a DValue of 0, the same
            // value used for offline.
            if (result != eDeviceRegistrationUnRegistrationResponse.Success)
            {
                CommunicationError?.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, 0));
            }
        }

        private void DecoderOnOnlineStatusChange(GenericBase currentdevice, OnlineOfflineEventArgs args)
        {
            // Convert.ToUInt16 turns the online flag into DValue 1 for online and 0 for offline.
            CommunicationError?.Invoke(this, new GenericEventArgs(0, 0, string.Empty, 0, Convert.ToUInt16(args.DeviceOnLine)));
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string IpAddress { get; set; }
        private DmNvx360 Decoder { get; set; }
        private SeriLogBridge Log { get; set; }
        public event EventHandler<GenericEventArgs> StreamHostChanged;
        public event EventHandler<GenericEventArgs> CommunicationError;
        public event EventHandler<GenericEventArgs> ReceivedSerialData;

        public void Poll()
        {

        }

        public void UpdateStatus(string status)
        {

        }

        public void CheckCmdQueue()
        {
           
        }

        public bool GetSerialConnected()
        {
            return true;
            
        }

        public void GetStatus()
        {

        }

        public void StreamSetRoute(string host)
        {
            // The HDMI output is enabled before the new stream URL is set, so routing also undoes
            // VideoOff.
            Decoder.HdmiOut.OutputEnable();
            Decoder.Control.ServerUrl.StringValue = host;
        }

        public void StreamSetRoute(string host, string multicast)
        {
            Decoder.HdmiOut.OutputEnable();
            Decoder.Control.ServerUrl.StringValue = host;
        }

        public void VideoOff()
        {
            Decoder.HdmiOut.OutputDisable();
        }

        public void SerialSend(string serialData)
        {
            // Crestron COM port collections are indexed from 1, so this is the decoder's first
            // port.
            Decoder.ComPorts[1].Send(serialData);
        }

        public void SerialEnable()
        {
            // Sets the port to 9600 baud, 8 data bits, no parity, 1 stop bit, RS-232, no
            // handshaking; this should happen before SerialSend.
            Decoder.ComPorts[1].SetComPortSpec(ComPort.eComBaudRates.ComspecBaudRate9600,
                ComPort.eComDataBits.ComspecDataBits8,
                ComPort.eComParityType.ComspecParityNone,
                ComPort.eComStopBits.ComspecStopBits1,
                ComPort.eComProtocolType.ComspecProtocolRS232,
                ComPort.eComHardwareHandshakeType.ComspecHardwareHandshakeNone,
                ComPort.eComSoftwareHandshakeType.ComspecSoftwareHandshakeNone, false);
        }

        public string StreamGetRouteHost()
        {
            // Reads the device's reported URL, which can lag behind the value just set by
            // StreamSetRoute.
            return Decoder.Control.ServerUrlFeedback.StringValue;
        }

        public void SendCecCommandRaw(string command)
        {
            Decoder.HdmiOut.StreamCec.Send.StringValue = command;
        }

        public string GetIpaddress()
        {
            return IpAddress;
        }


        private void DecoderOnBaseEvent(GenericBase device, Crestron.SimplSharpPro.BaseEventArgs args)
        {
            // Every base event is logged at Warning level as JSON.
            Log.Warning("NVX Event " + JsonConvert.SerializeObject(args));
        }
    }
}
