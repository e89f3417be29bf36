/*
 * Gives SignalR clients read and write access to the digital, analog and serial values of sources
 * held in the shared Sources collection. A source is addressed by its id, and a single value also
 * by a numeric index. SourceSync returns every value of one source at once. The Get calls return
 * one value wrapped as Value, and the Set calls pass one value to the source's Send methods and
 * answer with an empty message. Every call treats a null lookup result as not found and lists the
 * known source ids. Any exception becomes an "Error" response carrying message and stack trace.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElsaRen.Helpers;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElsaRen.SignalR.SourceControl
{
    public class SourceControl : HubWithMetrics
    {
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-SourceControl");

        public CwsResponse SourceSync(string sourceid)
        {
            List<dynamic> tMessage;
            // Status starts as "Error", so the not-found return reports failure without touching
            // it.
            var tStatus = "Error";
            try
            {
                // A source id with no entry reaches the client either through the null check below
                // or, if the indexer throws for a missing key, through the catch. Both paths
                // answer "Error".
                var src = ProgramHelpers.Program.Sources[sourceid];
                if (src == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error("Unable to find Source with ID " + sourceid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // Fetches each channel's key set once, then reads the current value for every key,
                // producing three key-to-value maps. With two digital keys holding true and false,
                // the first map has exactly those two entries.
                var dkeys = src.GetDigitalKeys();
                var akeys = src.GetAnalogKeys();
                var skeys = src.GetSerialKeys();
                // ToDictionary throws if a key set repeats a key, which sends the whole sync to
                // the catch instead of returning partial data.
                var dvalues = dkeys.ToDictionary(dkey => dkey, dkey => src.GetDigital(dkey));
                var avalues = akeys.ToDictionary(akey => akey, akey => src.GetAnalog(akey));
                var svalues = skeys.ToDictionary(skey => skey, skey => src.GetSerial(skey));
                // These names and this order are what clients see: digital values under "Value",
                // analog under "AnalogData" and serial under "SerialData", each in its own list
                // entry.
                tMessage = new List<dynamic>
                {
                    new {Value = dvalues},
                    new {AnalogData = avalues},
                    new {SerialData = svalues}
                };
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
                log.Error(e, "Error with source sync " + sourceid);
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse GetDigitalValue(string sourceid, int number)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if(s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error($"Unable to find room with ID {sourceid}");
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // Only the requested value is returned. An index the source does not know is left
                // to GetDigital, and any exception it throws becomes an "Error" response.
                tMessage = new List<dynamic>
                {
                    new {Value = s.GetDigital(number) }
                };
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
                log.Error(e, $"Error with source GetDigitalValue {sourceid}, {number}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse GetAnalogValue(string sourceid, int number)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if (s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error("Unable to find room with ID " + sourceid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // Same shape as the digital read, with the value taken from GetAnalog.
                tMessage = new List<dynamic>
                {
                    new {Value = s.GetAnalog(number) }
                };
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
                log.Error(e, $"Error with source GetAnalogValue {sourceid}, {number}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse GetSerialValue(string sourceid, int number)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if (s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error($"Unable to find room with ID {sourceid}");
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // Same shape as the digital read, with the value taken from GetSerial.
                tMessage = new List<dynamic>
                {
                    new {Value = s.GetSerial(number) }
                };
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
                log.Error(e, $"Error with source GetSerialValue {sourceid}, {number}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        /// <summary>
        /// Writes one digital channel, with the same not-found check and error handling as the
        /// getters. Nothing is read back from the source, so "Success" means only that SendDigital
        /// returned without throwing.
        /// </summary>
        public CwsResponse SetDigitalValue(string sourceid, int number, bool value)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if (s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error("Unable to find room with ID " + sourceid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // On success the message stays empty and does not echo the value that was sent.
                s.SendDigital(number, value);
                tStatus = "Success";
                tMessage = new List<dynamic>();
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
                log.Error(e, $"Error with source SetDigitalValue {sourceid}, {number}, {value}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse SetAnalogValue(string sourceid, int number, ushort value)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if (s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error("Unable to find room with ID " + sourceid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // The ushort parameter limits the value to 0 through 65535 before SendAnalog
                // receives it.
                s.SendAnalog(number, value);
                tStatus = "Success";
                tMessage = new List<dynamic>();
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
                log.Error(e, $"Error with source SetAnalogValue {sourceid}, {number}, {value}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        public CwsResponse SetSerialValue(string sourceid, int number, string value)
        {
            List<dynamic> tMessage;
            var tStatus = "Error";
            try
            {
                var s = ProgramHelpers.Program.Sources[sourceid];
                if (s == null)
                {
                    tMessage = new List<dynamic>
                    {
                        new {error = "Source not found"},
                        new {sources = ProgramHelpers.Program.Sources.Keys.ToList()}
                    };
                    log.Error("Unable to find room with ID " + sourceid);
                    return new CwsResponse { Status = tStatus, Message = tMessage };
                }
                // The string goes to SendSerial exactly as received, and "Success" again means
                // only that the call did not throw.
                s.SendSerial(number, value);
                tStatus = "Success";
                tMessage = new List<dynamic>();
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
                log.Error(e, $"Error with source SetSerialValue {sourceid}, {number}, {value}");
                return new CwsResponse { Status = tStatus, Message = tMessage };
            }
        }

        /// <summary>
        /// Fixed metric label for this hub, supplied to the HubWithMetrics base through the
        /// override.
        /// </summary>
        protected override string GetMetricLabel()
        {
            return "source_control";
        }
    }
}
