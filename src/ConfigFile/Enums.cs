/*
 * Enumerations for configuration choices: IP address roles, control methods, relay actions and QSC
 * control kinds. Members take implicit values from zero in declared order.
 */
namespace ElsaRen.ConfigFile
{
    public enum IpAddressesType
    {
        Main,
        Redundant,
        Sub
    }

    public enum ControlTypes
    {
        QSC,
        SimplWindows
    }

    public enum RelayControlTypes
    {
        Pulse,
        Hold,
        Release
    }

    public enum QscControlTypes
    {
        Gain,
        Mixer,
        Router,
        RoomCombiner,
        Ppower,
        Toggle
    }
}
