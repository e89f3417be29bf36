/*
 * Wraps a Visionary decoder behind the IVideoControl interface, forwarding most calls straight to
 * it. The constructor builds the decoder from the address and credentials, subscribes to its
 * stream host and communication events and polls once; those events are re-raised from this zone
 * with the program's own GenericEventArgs type. Failed serial sends are kept and retried once on
 * the decoder's next serial client event. All instances share one static HttpClient.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using QSCDriver.Helpers;
using ElsaRen.Helpers;
using ElsaRen.Program.VideoComponents;
using Task = System.Threading.Tasks.Task;
using Visionary;
using EndpointBase = Visionary.EndpointBase;
using GenericEventArgs = ElsaRen.Helpers.GenericEventArgs;
using System.Threading.Tasks;
using Serilog.Core;

namespace ElsaRen.Program.VideoComponents
{
    public class VisionaryVideoZone : IVideoControl
    {


        public VisionaryVideoZone(string ipAddress, string username, string password, string id)
        {
            // The client is static, so only the first instance creates it and later ones reuse it.
            Client ??= new HttpClient();
            Id = id;

            if (string.IsNullOrEmpty(ipAddress))
            {
                // With no address the constructor stops here and Decoder stays null, so every
                // member that uses the decoder needs a non-empty address.
                return;
            }

            IpAddress = ipAddress;
            Username = username;
            Password = password;

            var log = new SeriLogBridge(IpAddress);

            Decoder = new VisionDecoder(IpAddress, log) {Username = Username, Password = Password};



            Decoder.StreamHostChanged += DecoderOnStreamHostChanged;
            Decoder.CommunicationError += DecoderOnCommunicationError;
            // Polls once at construction, so status queries start before any caller asks.
            Poll();
        }

        public event EventHandler<GenericEventArgs> StreamHostChanged;
        public event EventHandler<GenericEventArgs> CommunicationError;
        public event EventHandler<GenericEventArgs> ReceivedSerialData;

        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string IpAddress { get; set; }

        private VisionDecoder Decoder { get; set; }
        private static HttpClient Client { get; set; }

        /// <summary>
        /// Holds the one command waiting to be re-sent after a failed SerialSend; a later failure
        /// replaces it.
        /// </summary>
        private string SerialExceptionCommand { get; set; }

        public void Poll()
        {
            Decoder.Poll();
        }

        public void UpdateStatus(string status)
        {
            Decoder.ManualUpdateQuery(status);
        }

        public void CheckCmdQueue()
        {
           
        }

        public bool GetSerialConnected()
        {
            return Decoder.SerialConnected;
            
        }

        public void GetStatus()
        {
            // Status refresh is the same as a poll for this device.
            Poll();
        }

        public void StreamSetRoute(string host)
        {
            Decoder.StreamSetRoute(host);
        }

        public void StreamSetRoute(string host, string multicast)
        {
            Decoder.StreamSetRoute(host, multicast);
        }

        public void VideoOff()
        {
            Decoder.VideoOff();
        }

        public void SerialSend(string serialData)
        {

            try
            {
                Decoder.SerialSend(serialData);
            }
            catch (Exception)
            {
                // After a failed send, the command is queued and re-sent on the next serial client
                // event; only the most recent failed command is kept, and the handler is attached
                // once however often sends fail.
                Decoder.SerialClientEvents -= DecoderOnSerialClientEvents;
                Decoder.SerialClientEvents += DecoderOnSerialClientEvents;
                SerialExceptionCommand = serialData;
                
            }
        }

        /// <summary>
        /// Unsubscribes before re-sending so the stored command goes out once, on the first event
        /// after the failure.
        /// </summary>
        private void DecoderOnSerialClientEvents(object sender, Visionary.GenericEventArgs e)
        {
            Decoder.SerialClientEvents -= DecoderOnSerialClientEvents;

            // The retry calls the decoder directly rather than SerialSend, so a second failure is
            // neither caught nor queued again.
            Decoder.SerialSend(SerialExceptionCommand);
        }

        public void SerialEnable()
        {
            // Runs on the thread pool and returns at once, so the caller does not wait for the
            // port to be ready or see its errors.
            Task.Run(Decoder.SerialEnable);

        }

        public string StreamGetRouteHost()
        {
            return Decoder.StreamGetRouteHost();
        }

        public void SendCecCommandRaw(string command)
        {
            Decoder.SendCecCommandRaw(command);
        }

        public string GetIpaddress()
        {
            // Returns the decoder's address rather than the IpAddress property.
            return Decoder.GetIpaddress();
        }


        private void DecoderOnCommunicationError(object sender, Visionary.GenericEventArgs e)
        {
            // Copies every field of the decoder's event args into the program's type, making this
            // zone the sender.
            CommunicationError?.Invoke(this, new GenericEventArgs(e.MsgType, e.Index, e.SValue, e.AValue, e.DValue));
        }

        private void DecoderOnStreamHostChanged(object sender, Visionary.GenericEventArgs e)
        {
            StreamHostChanged?.Invoke(this, new GenericEventArgs(e.MsgType, e.Index, e.SValue, e.AValue, e.DValue));
        }
    }
}
