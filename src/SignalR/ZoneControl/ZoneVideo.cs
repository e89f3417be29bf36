/*
 * Exposes display and video-wall control as a hub: routing, volume, mute, power-off, wall presets
 * and wall layers. Each public method looks up a display in ProgramHelpers.Program.Displays or a
 * wall in ProgramHelpers.Program.VideoWalls, calls the component, and wraps the result in a
 * CwsResponse. That response carries Status "Success" and a message list, or Status "Error" with
 * the exception text, so most failures reach the caller as data rather than as a hub fault. The
 * Dict variants apply one per-id routine to several ids and key the responses by id. Layer queries
 * go through GetVideoWallLayerLogic, which turns a wall's layer input into a source Id. The hub
 * keeps no state of its own beyond its logger; all device state lives in the program-wide
 * collections.
 */
using ElsaRen.Helpers;
using ElsaRen.Program.VideoComponents;
using ElsaRen.Program.VideoWalls;
using RenravioInterfaces;
using Serilog.Core;
using System.Collections.Generic;
using System.Linq;

namespace ElsaRen.SignalR.ZoneControl
{
    public class ZoneVideo : HubWithMetrics
    {
        /// <summary>
        /// Logger tagged "API-ZoneVideo", shared by every method in this hub for both debug traces
        /// and caught exceptions.
        /// </summary>
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-ZoneVideo");

        public Dictionary<string, CwsResponse> SetRouteDict(IEnumerable<string> displays, string sourceid)
        {
            // ToDictionary calls SetRoute for each display as it builds the map, so routes are
            // applied one by one. A repeated display id still triggers its SetRoute before the
            // duplicate key throws ArgumentException. That exception is not caught here and
            // escapes to the caller, even though every earlier route has already been applied.
            return displays.ToDictionary(display => display, display => SetRoute(display, sourceid));
        }

        public CwsResponse SetRoute(string displayid, string sourceid)
        {
            try
            {
                log.Debug("Setting Route for Display " + displayid + ", For Source " + sourceid);
                // No ContainsKey pre-check here, unlike the wall methods. Any exception the lookup
                // raises for an unknown id lands in the catch below and becomes an Error response.
                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                // Collection-initializer elements are evaluated in order, so SetRoute runs before
                // GetRoute. CurrentSource therefore reports the route as it stands after the
                // change attempt, whether or not it succeeded.
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>()
                        {new {Success = this_display.SetRoute(sourceid)}, new {CurrentSource = this_display.GetRoute()}}
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to set video route " + displayid + ", " + sourceid);
                // Error responses share one shape across the hub: Status "Error" and a single
                // object whose Message is the exception text.
                return new CwsResponse
                    {Status = "Error", Message = new List<object>() {new {Message = ex.Message}}};
            }
        }

        public CwsResponse GetVideoWallPreset(string wallId)
        {
            try
            {
                log.Debug("Setting WallPreset for Wall " + wallId);
                // The explicit check replaces the collection's own missing-key failure with an
                // InvalidOperationException that names the wall. The catch below then forwards
                // that text to the caller.
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }

                // The object is only read here; GetPreset is the sole call made on it.
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() {new {NewPreset = this_wall.GetPreset()}}
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall preset " + wallId);
                return new CwsResponse
                    {Status = "Error", Message = new List<object>() {new {Message = ex.Message}}};
            }
        }

        /// <summary>
        /// Mirrors GetVideoWallPreset but reads GetPreviewPreset, so both preset getters answer
        /// under the same NewPreset key.
        /// </summary>
        public CwsResponse GetVideoWallPreviewPreset(string wallId)
        {
            try
            {
                log.Debug("Setting WallPreset for Wall " + wallId);
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { NewPreset = this_wall.GetPreviewPreset() } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall preset " + wallId);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        public CwsResponse GetVideoWallLayer(string wallid, string layerids)
        {
            try
            {
                // The single-layer variant wraps its one id in a list so it can reuse
                // GetVideoWallLayerLogic. It then unwraps the first entry's value, so RouteDict is
                // a single id string rather than a map.
                var lst = new List<string> {layerids};
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { RouteDict = GetVideoWallLayerLogic(false, wallid, lst).First().Value } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall layer info " + wallid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// Returns the whole layer-to-source map. A repeated layer id makes Dictionary.Add throw
        /// inside the logic method, which the catch here turns into an Error response.
        /// </summary>
        public CwsResponse GetVideoWallLayerDict(string wallid, IEnumerable<string> layerids)
        {
            try
            {
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { RouteDict = GetVideoWallLayerLogic(false, wallid, layerids) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall layer info " + wallid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// Preview counterpart of GetVideoWallLayer: passing true makes the logic read
        /// PreviewLayerInfo instead of ProgramLayerInfo.
        /// </summary>
        public CwsResponse GetVideoWallPreviewLayer(string wallid, string layerids)
        {
            try
            {
                var lst = new List<string> { layerids };
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { RouteDict = GetVideoWallLayerLogic(true, wallid, lst).First().Value } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall layer info " + wallid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        public CwsResponse GetVideoWallPreviewLayerDict(string wallid, IEnumerable<string> layerids)
        {
            try
            {
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { RouteDict = GetVideoWallLayerLogic(true, wallid, layerids) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get wall layer info " + wallid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// The layer to change is named by a display id, the same kind of id the layer getters use
        /// as their keys. The success flag comes from ChangeLayer unchanged.
        /// </summary>
        public CwsResponse SetVideoWallLayer(string wallId, string displayid, string sourceid)
        {
            try
            {
                log.Debug("Setting Wall Layer for Wall " + wallId);
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_wall.ChangeLayer(displayid, sourceid) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to set Wall Layers " + wallId);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// Takes no layer or source arguments: TakeLayers acts on whatever the wall already holds.
        /// </summary>
        public CwsResponse TakeVideoWallLayer(string wallId)
        {
            try
            {
                log.Debug("Setting Wall Layer for Wall " + wallId);
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_wall.TakeLayers() } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to Take Wall Layers " + wallId);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// Same guard and response shape as TakeVideoWallLayer, but calls TakePreset.
        /// </summary>
        public CwsResponse TakeVideoWallPresets(string wallId)
        {
            try
            {
                log.Debug("Setting Wall Layer for Wall " + wallId);
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_wall.TakePreset() } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to Take Wall Layers " + wallId);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// presetNumber is passed to ChangePreset without any range check in this method.
        /// </summary>
        public CwsResponse SetVideoWallPreset(string wallId, int presetNumber)
        {
            try
            {
                log.Debug("Setting WallPreset for Wall " + wallId);
                if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallId))
                {
                    throw new System.InvalidOperationException("VideoWalls does not contain " + wallId);
                }
                WallComponents this_wall = ProgramHelpers.Program.VideoWalls[wallId];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_wall.ChangePreset(presetNumber) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to set wall preset " + wallId);
                return new CwsResponse
                    {Status = "Error", Message = new List<object>() {new {Message = ex.Message}}};
            }
        }

        public CwsResponse GetRoute(string displayid)
        {
            // Delegates so that GetRouteDict can pass the same routine as a method group.
            return GetRouteLogic(displayid);
        }

        public Dictionary<string, CwsResponse> GetRouteDict(IEnumerable<string> displays)
        {
            // GetRouteLogic catches its own errors, so each unknown display yields an Error entry
            // rather than aborting the map. Only a repeated id, which ToDictionary rejects,
            // escapes from here.
            return displays.ToDictionary(zone => zone, GetRouteLogic);
        }

        /// <summary>
        /// state is passed straight to DisplayVolumeUpTrigger; this method gives it no meaning of
        /// its own.
        /// </summary>
        public CwsResponse SetVolumeUp(string displayid, bool state)
        {
            try
            {
                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_display.DisplayVolumeUpTrigger(state) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to volume up " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { Message = ex.Message } }
                };
            }

        }

        /// <summary>
        /// Takes no state flag, unlike the volume up/down methods; the display's mute trigger is
        /// called once per request.
        /// </summary>
        public CwsResponse SetMuteToggle(string displayid)
        {
            try
            {
                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_display.DisplayVolumeMuteTrigger() } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to set mute " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { Message = ex.Message } }
                };
            }
        }
        /// <summary>
        /// Mirror of SetVolumeUp, calling DisplayVolumeDnTrigger with the same state pass-through.
        /// </summary>
        public CwsResponse SetVolumeDn(string displayid, bool state)
        {
            try
            {
                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { Success = this_display.DisplayVolumeDnTrigger(state) } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to volume down " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { Message = ex.Message } }
                };
            }

        }

        public CwsResponse DisplayOff(string displayid)
        {
            try
            {
                log.Debug("Turning Display " + displayid + " Off");
                // The lookup is not pre-checked; an unknown id fails here and is reported through
                // the catch.
                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                // The return value of DisplayOff is not used. Success is reported as long as no
                // exception is raised, and the route is read afterwards so CurrentSource shows the
                // state after power-off.
                this_display.DisplayOff();
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() {new { CurrentSource = this_display.GetRoute() }}
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to turn display off " + displayid);
                return new CwsResponse
                {
                    Status = "Error",
                    Message = new List<object> { new { Message = ex.Message } }
                };
            }
        }

        public CwsResponse GetAvailableSources(string displayid)
        {
            return GetAvailableSourcesLogic(displayid);
        }

        /// <summary>
        /// Builds the map by hand instead of with ToDictionary so that a failure can be written to
        /// the console before it propagates.
        /// </summary>
        public Dictionary<string, CwsResponse> GetAvailableSourcesDict(IEnumerable<string> zones)
        {
            var toReturn = new Dictionary<string, CwsResponse>();

            try
            {
                foreach (var zone in zones)
                {
                    // GetAvailableSourcesLogic catches its own errors, so what reaches the catch
                    // is mainly a duplicate or null zone id rejected by Add. The partly filled map
                    // is then discarded.
                    toReturn.Add(zone, GetAvailableSourcesLogic(zone));
                }
                return toReturn;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                // A bare throw rethrows with the original stack trace, so the caller sees the real
                // exception rather than an Error response.
                throw;
            }
            
        }

        protected override string GetMetricLabel()
        {
            // Label this hub supplies to the HubWithMetrics base through the overridden
            // GetMetricLabel.
            return "zone_video";
        }

        private CwsResponse GetRouteLogic(string displayid)
        {
            try
            {
                log.Debug("Getting Route for Display " + displayid);
                // This pre-check is what lets GetRouteDict report a clear "Displays does not
                // contain" message per missing id.
                if (!ProgramHelpers.Program.Displays.ContainsKey(displayid))
                {
                    throw new System.InvalidOperationException("Displays does not contain " + displayid);
                }

                VideoComponents this_display = ProgramHelpers.Program.Displays[displayid];
                return new CwsResponse
                {
                    Status = "Success",
                    Message = new List<object>() { new { CurrentSource = this_display.GetRoute() } }
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to get video route " + displayid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        private CwsResponse GetAvailableSourcesLogic(string displayid)
        {
            try
            {
                log.Debug("Getting Available Video Sources for zone " + displayid);
                // No ContainsKey check here; an unknown zone fails at this lookup and is reported
                // through the catch.
                var sources = ProgramHelpers.Program.Displays[displayid].AvailableSources;
                log.Debug("Found Available Video Sources " + Newtonsoft.Json.JsonConvert.SerializeObject(sources) + " for zone " + displayid);
                // Only each source's Id is returned. Cast<object> turns them into the List<object>
                // that Message expects, so this response is a flat list of ids rather than the
                // wrapped objects other methods send.
                var lstSources = sources.Select(config => config.Id).Cast<object>().ToList();

                return new CwsResponse
                {
                    Status = "Success",
                    Message = lstSources
                };
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Unable to Get Available sources for display " + displayid);
                return new CwsResponse
                { Status = "Error", Message = new List<object>() { new { Message = ex.Message } } };
            }
        }

        /// <summary>
        /// Has no try/catch of its own. Its InvalidOperationException for an unknown wall, lookup
        /// failures and duplicate-layer Add failures all propagate to the four public layer
        /// getters, which turn them into Error responses.
        /// </summary>
        private Dictionary<string,string> GetVideoWallLayerLogic(bool preview, string wallid, IEnumerable<string> layers)
        {
            var toReturn = new Dictionary<string, string>();
            log.Debug("GetVideoWallLayerLogic for Wall " + wallid);
            if (!ProgramHelpers.Program.VideoWalls.ContainsKey(wallid))
            {
                throw new System.InvalidOperationException("VideoWalls does not contain " + wallid);
            }

            WallComponents wall = ProgramHelpers.Program.VideoWalls[wallid];

            foreach (var layer in layers)
            {
                
                // Each layer id is looked up as a display, because the display's AvailableSources
                // is what maps a wall input back to a source Id.
                VideoComponents display = ProgramHelpers.Program.Displays[layer];

                // A lookup that yields null does not stop the loop. The layer gets the all-zero id
                // string, an error is logged, and the remaining layers are still processed.
                if (display == null)
                {
                    toReturn.Add(layer, "00000000-0000-0000-0000-000000000000");
                    log.Error("Wall Layer status requested but Display " + layer + " not found");
                    continue;
                }
                
                // Both branches call GetLayerMapInput the same way and treat 0 as having no mapped
                // input. They differ only in which table, PreviewLayerInfo or ProgramLayerInfo,
                // the mapped input then indexes.
                if (preview)
                {
                    int previewinput = wall.GetLayerMapInput(layer);
                    if (previewinput == 0)
                        toReturn.Add(layer, "00000000-0000-0000-0000-000000000000");
                    else
                        toReturn.Add(layer, display.AvailableSources.Find(x => x.Input == wall.PreviewLayerInfo[previewinput])?.Id ?? "00000000-0000-0000-0000-000000000000");
                }
                else
                {
                    // Example: if GetLayerMapInput("D1") returns 3 and ProgramLayerInfo[3] equals
                    // 7, then the display's source whose Input equals 7 supplies the Id. If no
                    // source matches, Find returns null and the ?? fallback writes the all-zero id
                    // string.
                    int programInput = wall.GetLayerMapInput(layer);
                    if (programInput == 0)
                        toReturn.Add(layer, "00000000-0000-0000-0000-000000000000");
                    else
                        toReturn.Add(layer, display.AvailableSources.Find(x => x.Input == wall.ProgramLayerInfo[programInput])?.Id ?? "00000000-0000-0000-0000-000000000000");
                }
            }

            // Keys are the requested layer ids and values are source Id strings. An empty layers
            // sequence yields an empty map, which makes the single-layer callers' First() throw;
            // only those single-layer callers call First().
            return toReturn;
        }
    }
}
