/*
 * Three categories, Shades, Lights and Audio, with implicit values 0, 1 and 2.
 */
namespace ElsaRen.Program.Enums
{
    public enum EiscTypes
    {
        Shades,
        Lights,
        Audio
    }
}
