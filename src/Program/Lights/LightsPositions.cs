/*
 * Function numbers for lighting areas and loads. Area presets take 1–10, SetLevel is 0, and On,
 * Off and the colour levels sit at 11–15. Load functions run 0–5, where Blue is 4 and Green is 5,
 * the reverse of the area order.
 */
namespace ElsaRen.Program.Lights
{
    public enum LightsAreaPositions
    {
        SetLevel = 0,
        On = 11,
        Off = 12,
        RedLevel = 13,
        GreenLevel = 14,
        BlueLevel = 15,
        Preset1 = 1,
        Preset2 = 2,
        Preset3 = 3,
        Preset4 = 4,
        Preset5 = 5,
        Preset6 = 6,
        Preset7 = 7,
        Preset8 = 8,
        Preset9 = 9,
        Preset10 = 10
    }

    public enum LightsLoadPositions
    {
        Level = 0,
        On = 1,
        Off = 2,
        RedLevel = 3,
        BlueLevel = 4,
        GreenLevel = 5
    }
}
