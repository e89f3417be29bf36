/*
 * Lets SignalR clients set and read shade levels through the shared LightsAndShades dictionary. A
 * whole area is addressed by its zone id, and a single load by its load id. Area calls look the
 * zone up directly; when it is absent they answer "Error" and list the known zone ids. Load calls
 * find the owning shade by scanning every zone for the load id. Any exception becomes an "Error"
 * response with message and stack trace, and the log entry includes the arguments that caused it.
 */
using Microsoft.AspNetCore.SignalR;
using ElsaRen.Helpers;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElsaRen.SignalR.Shades
{
    public class ShadesControl : HubWithMetrics
    {
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-SHADESCONTROL");

        protected override string GetMetricLabel()
        {
            return "shades";
        }

        /// <summary>
        /// Returns the first shade whose Loads contain the id. First throws
        /// InvalidOperationException when no shade has it, and the calling methods catch that and
        /// report "Error". When several shades hold the same load id, the one met first in the
        /// dictionary's enumeration wins.
        /// </summary>
        private static Program.Shades.Shade ShadeOfLoad(string loadid)
        {
            return ProgramHelpers.Program.LightsAndShades.Values.First(shade => shade.Loads.ContainsKey(loadid));
        }

        public CwsResponse SetAreaPercent(string zoneid, int level)
        {
            List<dynamic> tMessage;
            // Status starts as "Error", so the early not-found return needs no assignment. It
            // becomes "Success" only after the shade accepts the level.
            var tStatus = "Error";
            try
            {
                // The key is checked before indexing, so a bad zone id gets the listing response
                // rather than falling through to the generic error path.
                if (!ProgramHelpers.Program.LightsAndShades.ContainsKey(zoneid))
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Shade not found"},
                        new {rooms = ProgramHelpers.Program.LightsAndShades.Keys.ToList()}
                    };
                    log.Error($"Unable to find room with ID {zoneid}");
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }

                // The level is passed through unchecked: any range rule belongs to
                // SetAreaLevelPercent, and any exception it throws lands in the catch below.
                ProgramHelpers.Program.LightsAndShades[zoneid].SetAreaLevelPercent(level);
                tMessage = new List<dynamic>();
                tStatus = "Success";
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, $"Error with Shade Control Set Area Percentage {zoneid}, {level}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse SetAreaLevel(string zoneid, int level)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                if (!ProgramHelpers.Program.LightsAndShades.ContainsKey(zoneid))
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Shade not found"},
                        new {rooms = ProgramHelpers.Program.LightsAndShades.Keys.ToList()}
                    };
                    log.Error("Unable to find room with ID " + zoneid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }

                // Same path as the percentage call, but the level goes to SetAreaLevelActual
                // instead.
                ProgramHelpers.Program.LightsAndShades[zoneid].SetAreaLevelActual(level);
                tMessage = new List<dynamic>();
                tStatus = "Success";
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, $"Error with Shade Control Set Area Level {zoneid}, {level}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse SetLoadPercent(string loadid, int level)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                // The load id is used twice: once to find the owning shade, and again to tell that
                // shade which of its loads to set.
                ShadeOfLoad(loadid).SetLoadLevelPercent(loadid, level);
                tMessage = new List<dynamic>();
                tStatus = "Success";
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, $"Error with Shade Set load Percent {loadid}, {level}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse SetLoadValue(string loadid, int level)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                ShadeOfLoad(loadid).SetLoadLevelActual(loadid, level);
                tMessage = new List<dynamic>();
                tStatus = "Success";
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, $"Error with Shade Set load Value {loadid}, {level}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse GetAreaLoads(string zoneid)
        {
            // The message list starts empty here, unlike in the set calls, because the success
            // path adds to it instead of replacing it.
            var tMessage = new List<dynamic>();
            var tStatus = "Error";
            try
            {
                if (!ProgramHelpers.Program.LightsAndShades.ContainsKey(zoneid))
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Shade not found"},
                        new {rooms = ProgramHelpers.Program.LightsAndShades.Keys.ToList()}
                    };
                    log.Error($"Unable to find room with ID {zoneid}");
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }

                if (ProgramHelpers.Program.LightsAndShades.ContainsKey(zoneid))
                {
                    var zone = ProgramHelpers.Program.LightsAndShades[zoneid];
                    // The response holds a single item, whatever the zone's GetAreaLoads returns,
                    // rather than one item per load.
                    tMessage.Add(zone.GetAreaLoads());
                    tStatus = "Success";
                }

                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, "Error with Shades Get");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse GetLoadValue(string loadid)
        {
            var tMessage = new List<dynamic>();
            var tStatus = "Error";
            try
            {
                // Reads one load's actual level. An unknown load id fails inside ShadeOfLoad and
                // comes back as "Error", logged as a generic shades get.
                tMessage.Add(ShadeOfLoad(loadid).GetLoadLevelActual(loadid));
                tStatus = "Success";
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
            catch (Exception e)
            {
                tStatus = "Error";
                tMessage = new List<dynamic>
                {
                    new { Error = e.Message },
                    new { Stack = e.StackTrace }
                };
                log.Error(e, "Error with Shades Get");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }
    }
}
