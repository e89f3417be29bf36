/*
 * Builds a zone's QSC audio components from its config and exposes volume, mute and audio routing
 * on them. Each AudioControl's Type decides which list or map it joins. Routes are set by input
 * number. They are read back by mapping a router's current input to a source id in
 * AvailableSources, with NoSource when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElsaRen.ConfigFile;
using ElsaRen.Program.AudioComponents;
using QSCDriver.Component;

namespace ElsaRen.Program
{
    /// <summary>
    /// One zone's audio controls and displays. Volume and mute act on the main volume, the gain
    /// named by MainVolumeName.
    /// </summary>
    public class ZoneControl
    {
        /// <summary>
        /// The source id meaning no source: a display's SetRoute treats it as off, and SourceOf
        /// returns it when no source matches.
        /// </summary>
        public const string NoSource = "00000000-0000-0000-0000-000000000000";

        public ZoneControl(ZoneConfig config, List<VideoComponents.VideoComponents> displays)
        {
            Id = config.Id;
            Name = config.Name;
            VideoDisplays = displays;
            AvailableSources = config.AvailableAudioSources ?? new List<AudioZoneSourceConfig>();

            foreach (var control in config.AudioControls ?? new List<AudioControl>())
            {
                // Enum.Parse throws on a Type outside QscControlTypes, so one bad entry stops the
                // zone from being built; a parsed type with no case here joins no list.
                switch (Enum.Parse<QscControlTypes>(control.Type))
                {
                    case QscControlTypes.Gain:
                        // Only gains can be the main volume. If several gains match
                        // MainVolumeName, all are flagged, and MainVolume uses the first.
                        Gain.Add(new QscGain
                        {
                            Gain = new GainComponent(control.Name), Id = control.Id, Output = control.Output,
                            MainVolume = control.Name == config.MainVolumeName
                        });
                        break;
                    case QscControlTypes.Mixer:
                        Mixer.Add(new QscMixer { Mixer = new MixerComponent(control.Name), Id = control.Id, Output = control.Output });
                        break;
                    case QscControlTypes.Router:
                        // Routers are keyed by control id, so a repeated id makes Add throw;
                        // SetARoute and GetARoute take routers in the dictionary's enumeration
                        // order.
                        AudioRouter.Add(control.Id, new QscRouter { Router = new RouterComponent(control.Name), Id = control.Id, Output = control.Output });
                        break;
                    case QscControlTypes.RoomCombiner:
                        AudioCombiner.Add(new RoomCombiner(new RoomCombinerComponent(control.Name)) { Id = control.Id, Output = control.Output });
                        break;
                    case QscControlTypes.Ppower:
                        PhantomPowers.Add(new QscInput(new InputComponent(control.Name), control.Output, control.Id, control.Name));
                        break;
                    case QscControlTypes.Toggle:
                        Toggles.Add(new QscToggle(new ToggleComponent(control.Name)) { Id = control.Id, Output = control.Output });
                        break;
                }
            }
        }

        public string Id { get; }
        public string Name { get; }
        public List<IVolume> Gain { get; } = new();
        public List<QscMixer> Mixer { get; } = new();
        public Dictionary<string, IRouter> AudioRouter { get; } = new();
        public List<RoomCombiner> AudioCombiner { get; } = new();
        public List<QscToggle> Toggles { get; } = new();
        public List<QscInput> PhantomPowers { get; } = new();
        public List<VideoComponents.VideoComponents> VideoDisplays { get; }
        public List<AudioZoneSourceConfig> AvailableSources { get; }

        /// <summary>
        /// Looked up on every call; First throws InvalidOperationException when no gain is flagged,
        /// so every volume and mute method then throws too.
        /// </summary>
        private IVolume MainVolume => Gain.First(g => g.MainVolume);

        public bool SetVolumePercent(int level, int ramp)
        {
            // The ramp is passed straight to the gain; ScheduleJob always passes 0.
            MainVolume.SetVolumePercent(level, ramp);
            return true;
        }

        public bool SetVolumeDb(int level, int ramp)
        {
            MainVolume.SetVolumeDb(level, ramp);
            return true;
        }

        public int GetVolumePercent()
        {
            return MainVolume.GetVolumePercent();
        }

        public double GetVolumeDb()
        {
            return MainVolume.GetVolumeDb();
        }

        public bool SetMuteState(bool state)
        {
            MainVolume.Mute(state);
            return true;
        }

        public bool GetMuteState()
        {
            return MainVolume.GetMute();
        }

        public void SetMuteToggleState()
        {
            MainVolume.MuteToggle();
        }

        /// <summary>
        /// Input 0 routes every router of the zone off. A stereo source goes to every router of the
        /// zone, any other to the first.
        /// </summary>
        public bool SetARoute(int input, bool? stereo)
        {
            // With three routers: stereo true and input 5 sets all three; stereo false or null and
            // input 5 sets only the first; input 0 sets all three whatever stereo is. The result
            // is false only when the zone has no routers.
            var routers = AudioRouter.Values.Take(stereo == true || input == 0 ? AudioRouter.Count : 1).ToList();
            routers.ForEach(r => r.SetRoute(input));
            return routers.Count > 0;
        }

        public string GetARoute()
        {
            // Reads only the first router, the one a non-stereo route sets. With no routers,
            // SourceOf maps input 0.
            return SourceOf(AudioRouter.Values.FirstOrDefault());
        }

        public bool SetRouter(string routerId, string sourceId)
        {
            // An unknown router id or source id throws rather than returning false.
            AudioRouter[routerId].SetRoute(AvailableSources.First(s => s.Id == sourceId).Input);
            return true;
        }

        public string GetRouter(string routerId)
        {
            return SourceOf(AudioRouter[routerId]);
        }

        private string SourceOf(IRouter router)
        {
            // GetRoute's value is cast to int to compare with the configured Input. A router on
            // input 3 maps to the source whose Input is 3, else to NoSource.
            var input = router == null ? 0 : (int)router.GetRoute();
            return AvailableSources.FirstOrDefault(s => s.Input == input)?.Id ?? NoSource;
        }
    }
}
