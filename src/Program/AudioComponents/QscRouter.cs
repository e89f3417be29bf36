/*
 * Adapts a QSC router component to IRouter, reading state back through GetRouteStatus and
 * GetMuteStatus. The overloads without an output argument use the Output property, so Output must
 * be set before they are called.
 */
using Crestron.SimplSharp;
using QSCDriver.Component;
using QSCDriver.Helpers;

namespace ElsaRen.Program.AudioComponents
{
    public class QscRouter : IRouter
    {
        public RouterComponent Router { get; set; }
        public int Output { get; set; }
        public void SetRoute(int input)
        {
            // For example, with Output set to 3, SetRoute(2) calls Router.SetRoute(2, 3).
            Router.SetRoute(input, Output);
        }

        public void SetRoute(int input, int output)
        {
            Router.SetRoute(input, output);
        }

        public void SetMute(int output, bool state)
        {
            Router.SetMute(output, state);
        }

        public void SetMute(bool state)
        {
            Router.SetMute(Output, state);
        }

        public double GetRoute(int output)
        {
            return Router.GetRouteStatus(output);
        }

        public double GetRoute()
        {
            return Router.GetRouteStatus(Output);
        }

        public bool GetMute(int output)
        {
            return Router.GetMuteStatus(output);
        }

        public bool GetMute()
        {
            return Router.GetMuteStatus(Output);
        }

        public void Poll()
        {
            Router.Poll();
        }

        public string Id { get; set; }
    }
}
