/*
 * Holds the preview and program state of one video wall. ChangePreset and ChangeLayer edit only
 * the preview, and TakePreset and TakeLayers copy preview into program and push it over the
 * bridge. Layer state is a dictionary keyed by the layer's Input, holding the source input, and
 * every layer starts at source input 0.
 */
using System.Collections.Generic;
using bridge_common;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;

namespace ElsaRen.Program.VideoWalls
{
    /// <summary>
    /// A video wall: changes go to the preview and a take copies them to the program and sends them
    /// on the wall's line of bridge "videowalls" (analog join 0 the preset, join N the source input
    /// of layer N).
    /// </summary>
    public class WallComponents
    {
        private readonly BridgeObject bridge;

        public WallComponents(VideoWallConfig config)
        {
            Id = config.Id;
            Layers = config.Layers ?? new List<ZoneSourceConfig>();
            PreviewLayerInfo = new Dictionary<int, int>();
            // Every configured layer starts at source input 0; layers sharing one Input end up as
            // a single entry.
            Layers.ForEach(l => PreviewLayerInfo[l.Input] = 0);
            // Program gets its own copy, so preview edits stay out of program until a take.
            ProgramLayerInfo = new Dictionary<int, int>(PreviewLayerInfo);
            bridge = Bridge.GetOrCreateBridgeObject(MasterInterSystemLines.VideoWalls.ToString().ToLower(), config.LineNumber, Id, BridgeObjectSide.Server);
        }

        public string Id { get; }

        /// <summary>
        /// Pairs a display id with its layer number.
        /// </summary>
        public List<ZoneSourceConfig> Layers { get; }

        public int PreviewPreset { get; private set; }
        public int ProgramPreset { get; private set; }
        public Dictionary<int, int> PreviewLayerInfo { get; }
        public Dictionary<int, int> ProgramLayerInfo { get; private set; }

        public int GetPreset()
        {
            return ProgramPreset;
        }

        public int GetPreviewPreset()
        {
            return PreviewPreset;
        }

        public int GetLayerMapInput(string displayId)
        {
            // 0 stands for "no layer", both for an unknown display and for a display with no
            // Layers entry, and ChangeLayer treats 0 as failure.
            return Layers.Find(l => l.Id == displayId)?.Input ?? 0;
        }

        public bool ChangePreset(int preset)
        {
            // Any number is accepted, and nothing is sent until TakePreset.
            PreviewPreset = preset;
            return true;
        }

        public bool TakePreset()
        {
            ProgramPreset = PreviewPreset;
            // The preset is cast to ushort, so 70000 goes out as 4464 and -1 as 65535.
            bridge.SendJoin((uint)VideoWallSubsystems.Presets, (ushort)ProgramPreset);
            return true;
        }

        public bool ChangeLayer(string displayId, string sourceId)
        {
            var layer = GetLayerMapInput(displayId);
            // Only a source that the running program lists as available for this display can be
            // placed on its layer.
            var source = ProgramHelpers.Program.Displays[displayId].AvailableSources.Find(s => s.Id == sourceId);
            if (layer == 0 || source == null)
            {
                return false;
            }

            PreviewLayerInfo[layer] = source.Input;
            return true;
        }

        public bool TakeLayers()
        {
            // A fresh copy replaces ProgramLayerInfo, so later preview edits don't leak into
            // program. Every layer is sent, changed or not; for example, layers 1 and 2 holding
            // inputs 3 and 0 send analog join 1 = 3 and join 2 = 0.
            ProgramLayerInfo = new Dictionary<int, int>(PreviewLayerInfo);
            foreach (var layer in ProgramLayerInfo)
            {
                bridge.SendJoin((uint)layer.Key, (ushort)layer.Value);
            }

            return true;
        }
    }
}
