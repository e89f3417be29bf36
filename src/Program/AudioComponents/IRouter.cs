/*
 * Routing and mute contract for audio outputs. With QscRouter, the overloads without an output
 * number act on the object's Output property.
 */
namespace ElsaRen.Program.AudioComponents
{
    public interface IRouter
    {
        string Id { get; set; }
        int Output { get; set; }
        void SetRoute(int input);
        void SetRoute(int input, int output);
        void SetMute(int output, bool state);
        void SetMute(bool state);
        double GetRoute(int output);
        double GetRoute();
        bool GetMute(int output);
        bool GetMute();
        void Poll();
    }
}
