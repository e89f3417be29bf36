/*
 * Reports what is known about sources in the shared Sources collection: the whole source object,
 * its raw JSON, or whether it is controllable, for one id or for several at once. The controllable
 * checks treat an unknown id as not controllable rather than as an error. It logs under the same
 * name as the source control hub.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using ElsaRen.Helpers;
using ElsaRen.Program.Sources;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElsaRen.SignalR.SourceControl
{
    public class SourceInfo : HubWithMetrics
    {
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-SourceControl");

        protected override string GetMetricLabel()
        {
            return "source_info";
        }

        public CwsResponse GetSourceInfo(string sourceid)
        {
            try
            {
                // The entire source object goes into the response under "info", so the client
                // receives whatever the serializer emits for that object.
                var tMessage = new List<dynamic>
                {
                    new { info = ProgramHelpers.Program.Sources[sourceid] }
                };

                return new CwsResponse { Status = "Success", Message = tMessage };
            }
            catch (Exception e)
            {
                log.Error(e, "Error with source info GetSourceInfo " + sourceid);
                return new CwsResponse { Status = "Error", Message = new List<dynamic> { new { Error = e.Message }, new { Stack = e.StackTrace } } };
            }
        }

        /// <summary>
        /// Serializes with Newtonsoft and returns the string directly, with no status wrapper. An
        /// unknown id gives an empty string.
        /// </summary>
        public string GetSourceInfoRaw(string sourceid)
        {
            if (ProgramHelpers.Program.Sources.ContainsKey(sourceid))
            {
                return JsonConvert.SerializeObject(ProgramHelpers.Program.Sources[sourceid]);
            }
            return string.Empty;

        }

        public CwsResponse CheckSourceControlable(string sourceid)
        {
            return CheckSourceControllableLogic(sourceid);
        }

        public Dictionary<string, CwsResponse> checkSourceControlableDict(IEnumerable<string> sources)
        {
            // Each id maps to its own response. Duplicate ids make ToDictionary throw, and nothing
            // here catches that.
            return sources.ToDictionary(source => source, CheckSourceControllableLogic);
        }

        private CwsResponse CheckSourceControllableLogic(string sourceid)
        {
            List<dynamic> tMessage;
            var tStatus = "Success";
            try
            {
                if (ProgramHelpers.Program.Sources.ContainsKey(sourceid))
                {
                    tMessage = new List<dynamic>
                    {
                        new {controllable = ProgramHelpers.Program.Sources[sourceid].Controllable}
                    };
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // An unknown id still returns "Success" with controllable false, so the status
                // alone does not tell it apart from a known but uncontrollable source.
                tMessage = new List<dynamic>
                {
                    new {controllable = false}
                };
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
                log.Error(e, "Error with source info SourceControllable " + sourceid);
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }
    }
}
