/*
 * Contract for a networked video endpoint, identified by id, name, credentials and IP address. It
 * covers stream routing to a host, with or without a multicast address, video off, serial
 * pass-through, raw CEC commands, polling and status updates. Events report stream host changes,
 * communication errors and received serial data.
 */
using System;

namespace ElsaRen.Helpers
{
    public interface IVideoControl {

        string Id { get; set; }
        string Name { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string IpAddress { get; set; }
        void GetStatus();
        void StreamSetRoute(string host);
        void StreamSetRoute(string host, string multicast);
        void VideoOff();
        void SerialSend(string serialData);
        void SerialEnable();
        string StreamGetRouteHost();
        void SendCecCommandRaw(string command);
        void Poll();
        void UpdateStatus(string status);
        event EventHandler<GenericEventArgs> StreamHostChanged;
        void CheckCmdQueue();
        bool GetSerialConnected();
        event EventHandler<GenericEventArgs> CommunicationError;
        string GetIpaddress();
        event EventHandler<GenericEventArgs> ReceivedSerialData;
    }
}
