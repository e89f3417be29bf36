// Stand-in for Visionary, the driver of the Visionary video decoder and the decoder itself. It
// keeps its stream host, video state and what is sent to the display, so a test can read them.
using System;
using System.Collections.Generic;
using InterfaceHelpers;
using Newtonsoft.Json.Linq;

namespace Visionary
{
    public class EndpointBase
    {
    }

    public class GenericEventArgs : EventArgs
    {
        public ushort MsgType { get; init; }
        public ushort Index { get; init; }
        public string SValue { get; init; }
        public ushort AValue { get; init; }
        public ushort DValue { get; init; }
    }

    public class VisionDecoder : EndpointBase
    {
        public VisionDecoder(string ipAddress, ILog log)
        {
            IpAddress = ipAddress;
            lock (Created) Created.Add(this);
        }

        /// <summary>
        /// Every decoder made, in order, for tests and tries to find the one a display uses.
        /// </summary>
        public static List<VisionDecoder> Created { get; } = new();

        public string IpAddress { get; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SerialConnected { get; private set; }
        public string StreamHost { get; private set; }
        public bool VideoEnabled { get; private set; }
        public int PollCount { get; private set; }
        public List<string> SerialSent { get; } = new();
        public List<string> CecSent { get; } = new();

        public event EventHandler<GenericEventArgs> StreamHostChanged;
        public event EventHandler<GenericEventArgs> CommunicationError;
        public event EventHandler<GenericEventArgs> SerialClientEvents;

        public void Poll()
        {
            PollCount++;
        }

        /// <summary>
        /// Takes a status response of the decoder, a JSON object whose "StreamHost" names the host
        /// it plays.
        /// </summary>
        public void ManualUpdateQuery(string response)
        {
            var host = (string)JObject.Parse(response)["StreamHost"];
            if (host != null && host != StreamHost) SetHost(host);
        }

        public void StreamSetRoute(string host)
        {
            VideoEnabled = true;
            SetHost(host);
        }

        public void StreamSetRoute(string host, string multicast)
        {
            StreamSetRoute(host);
        }

        public void VideoOff()
        {
            VideoEnabled = false;
        }

        public void SerialSend(string data)
        {
            SerialSent.Add(data);
        }

        public void SerialEnable()
        {
            SerialConnected = true;
            SerialClientEvents?.Invoke(this, new GenericEventArgs { SValue = "connected" });
        }

        public string StreamGetRouteHost()
        {
            return StreamHost;
        }

        public void SendCecCommandRaw(string command)
        {
            CecSent.Add(command);
        }

        public string GetIpaddress()
        {
            return IpAddress;
        }

        public void RaiseCommunicationError(string message)
        {
            CommunicationError?.Invoke(this, new GenericEventArgs { SValue = message });
        }

        private void SetHost(string host)
        {
            StreamHost = host;
            StreamHostChanged?.Invoke(this, new GenericEventArgs { SValue = host });
        }
    }
}
