/*
 * Each call parses its text anew and returns a fresh JObject, so a test may add to its copy
 * (Hr310Tests adds remotes and sources) without changing what another test gets. Ids, ports and
 * line numbers here are what the other tests' asserts point back to, so changing one of them means
 * changing those tests too.
 */
using Newtonsoft.Json.Linq;

namespace ElsaRen.Tests
{
    /// <summary>
    /// The program config and source list the tests build from: two zones with QSC controls, a
    /// Visionary display on RS-232, an NVX display on CEC, a floating display, a video wall,
    /// lights, shades and a mixer input map.
    /// </summary>
    public static class Config
    {
        public static JObject Program() => JObject.Parse("""
        {
          Audio: { IpAddress: '127.0.0.1', Port: 'A1' },
          Light: { IpAddress: '127.0.0.1', Port: 'A2' },
          Shade: { IpAddress: '127.0.0.1', Port: 'A3' },
          Sources: [ { Id: 'src-a', IpAddress: '127.0.0.1', Port: '31' }, { Id: 'src-b', IpAddress: 'localhost', Port: '32' } ],
          Zones: [
            { Id: 'zone1', Name: 'Lobby', MainVolumeName: 'lobby-gain',
              AudioControls: [
                { Name: 'lobby-gain', Id: 'g1', Type: 'Gain' }, { Name: 'lobby-page', Id: 'g2', Type: 'Gain' },
                { Name: 'lobby-left', Id: 'r1', Type: 'Router', Output: 1 }, { Name: 'lobby-right', Id: 'r2', Type: 'Router', Output: 2 },
                { Name: 'lobby-mixer', Id: 'mix1', Type: 'Mixer' }, { Name: 'lobby-walls', Id: 'cmb1', Type: 'RoomCombiner' },
                { Name: 'lobby-toggle', Id: 't1', Type: 'Toggle' }, { Name: 'lobby-mic', Id: 'p1', Type: 'Ppower' } ],
              AvailableAudioSources: [ { Id: 'src-a', Input: 1, stereo: true }, { Id: 'src-b', Input: 2 } ],
              Video: [
                { Id: 'disp1', Name: 'Lobby TV', EndPointIp: '127.0.0.1',
                  DisplayControl: { ControlType: 'RS232', ControlCommands: { PowerOn: 'PON', PowerOff: 'POF', InputHdmi1: 'IN1', InputHdmi2: 'IN2' } },
                  AvailableSourceId: [ { Id: 'src-a', Input: 1 }, { Id: 'src-b', Input: 2 } ] },
                { Id: 'disp2', Name: 'Lobby NVX', EndPointIp: '127.0.0.1',
                  DisplayControl: { ControlType: 'CEC', IpId: '1A', ControlCommands: { PowerOn: 'CEC-ON', PowerOff: 'CEC-OFF', InputHdmi1: 'CEC-IN1', InputHdmi2: 'CEC-IN2' } },
                  AvailableSourceId: [ { Id: 'src-a', Input: 1 }, { Id: 'src-b', Input: 2 } ] } ],
              Lights: { Line: 5, Loads: [ { Id: 'light-load1', Line: 6 } ] },
              Shades: { Line: 7, Loads: [ { Id: 'shade-load1', Line: 8 } ] } },
            { Id: 'zone2', Name: 'Bar', MainVolumeName: 'bar-gain',
              AudioControls: [ { Name: 'bar-gain', Id: 'g3', Type: 'Gain' }, { Name: 'bar-router', Id: 'r3', Type: 'Router', Output: 1 } ],
              AvailableAudioSources: [ { Id: 'src-b', Input: 3 }, { Id: 'src-c', Input: 4 } ] } ],
          Video: [ { Id: 'floating1', EndPointIp: '127.0.0.1', DisplayControl: { ControlType: 'CEC' }, AvailableSourceId: [ { Id: 'src-c', Input: 3 } ] } ],
          VideoWalls: [ { Id: 'wall1', LineNumber: 40, Layers: [ { Id: 'disp1', Input: 1 }, { Id: 'floating1', Input: 2 } ] } ],
          MixerInputMap: [ { Id: 'mix1', Inputs: [ { Number: 1, ZoneID: 'zone2', InputName: 'Mic 1' } ] } ],
          Gateways: [ { Id: 'gw1', IpAddress: '127.0.0.1', IPid: '2B' } ]
        }
        """);

        /// <summary>
        /// Names shown to clients, keyed by the same ids as Sources; src-c has a name here even
        /// though the program has no connection for it.
        /// </summary>
        public static JObject SourceList() => JObject.Parse("""
        { Sources: [ { Id: 'src-a', Name: 'Cable' }, { Id: 'src-b', Name: 'Apple TV' }, { Id: 'src-c', Name: 'Radio' } ] }
        """);
    }
}
