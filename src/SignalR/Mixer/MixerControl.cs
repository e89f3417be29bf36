/*
 * Exposes mixer control to SignalR clients. Each hub method looks up a mixer, mixer map or zone in
 * the shared ProgramHelpers.Program state, reads or changes it, and wraps the outcome in a
 * CwsResponse: Status holds the success or error string, and Message holds a list of anonymous
 * objects. Setters write to the mixer, read the value back, and push that read-back value to every
 * other connected client, so peers see the change while the caller learns only that the call
 * succeeded. Getters for input gain, input mute and mixer maps share private logic methods, so a
 * single call and a batched dictionary call give the same per-item responses. Every method catches
 * all exceptions itself, logs them, and returns them as an error response, so bad ids or indexes
 * never fault the hub call.
 */
using Microsoft.AspNetCore.SignalR;
using Prometheus;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using ElsaRen.Program;

namespace ElsaRen.SignalR.Mixer
{
    /// <summary>
    /// Class to control the mixers through signalR
    /// </summary>
    public class MixerControl : HubWithMetrics
    {
        /// <summary>
        /// Static, so every hub instance shares this one gauge. It is only ever incremented, and
        /// only by a successful GetMixerStatus, so it works as a running count of status reads.
        /// </summary>
        private static readonly Gauge GetStatus = Metrics
            .CreateGauge("sub_signalr_mixergetstatus_guage", "Number of times mixer status has been retreived");

        /// <summary>
        /// Created per hub instance under the fixed name "API-MixerControl". Every catch block in
        /// this class writes its exception here, together with the arguments of the call that
        /// failed.
        /// </summary>
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-MixerControl");

        /// <summary>
        /// Get the status of a mixer
        /// </summary>
        /// <param name="mixerid">Mixer to get status of</param>
        /// <returns>Info on that mixer</returns>
        public CwsResponse GetMixerStatus(string mixerid)
        {
            // Starts empty but is replaced on both the success and the error path, so this initial
            // list is never returned.
            var message = new List<object>();
            string status;
            try
            {
                // Any failure to resolve the id is thrown here and caught below, so it becomes an
                // error response instead of a hub fault.
                var mix = ProgramHelpers.Program.GetMixer(mixerid);


                // Set before any mixer reads. If a read throws, the catch overwrites it, so an
                // error response never carries the success string.
                status = CwsResponse.SuccessString;
                var listInputGains = new List<double>();
                var listInputMutes = new List<bool>();
                var listOutputGains = new List<double>();
                var multiInputOutputGains = new Dictionary<string, List<double>>();
                var listOutputMutes = new List<bool>();
                // Channels are 1-based and the bound is inclusive. With MaxInputs 4, inputs 1, 2,
                // 3 and 4 are read, and list position k holds channel k+1.
                for (var i = 1; i <= mix.MaxInputs; i++)
                {
                    listInputGains.Add(mix.GetGainInputDb(i));
                    listInputMutes.Add(mix.GetInputMute(i));
                }

                // Walks the outputs the same 1-based, inclusive way. Gains are read in dB here,
                // not percent.
                for (var o = 1; o <= mix.MaxOutputs; o++)
                {
                    listOutputGains.Add(mix.GetGainOutputDb(o));
                    listOutputMutes.Add(mix.GetOutputMute(o));
                }

                // Builds the full crosspoint matrix one input row at a time. For MaxInputs 2 and
                // MaxOutputs 3 the result is {"Input 1": [g11, g12, g13], "Input 2": [g21, g22,
                // g23]}, where each value is a dB gain.
                for (var i = 1; i <= mix.MaxInputs; i++)
                {
                    var appendOutput = new List<double>();
                    for (var o = 1; o <= mix.MaxOutputs; o++)
                    {
                        // Takes input first and output second, the same order the
                        // single-crosspoint getters and setters use.
                        appendOutput.Add(mix.GetGainInputOutputDb(i, o));
                    }

                    // Each key is the literal text "Input " followed by the 1-based number, so
                    // clients look up a row by that string, not by a numeric index.
                    multiInputOutputGains.Add($"Input {i}", appendOutput);
                }

                // The payload is seven separate single-property objects in a fixed order, not one
                // object with seven properties. Clients must scan the list or rely on position to
                // find each field.
                message = new List<object>
                {
                    new
                    {
                        MaxInputs = mix.MaxInputs
                    },
                    new
                    {
                        MaxOutputs = mix.MaxOutputs
                    },
                    new
                    {
                        InputGains = listInputGains
                    },
                    new
                    {
                        InputMutes = listInputMutes
                    },
                    new
                    {
                        OutputGains = listOutputGains
                    },
                    new
                    {
                        OutputMutes = listOutputMutes
                    },
                    new

                    {
                        CrosspointGain = multiInputOutputGains
                    }
                };
                // Counted only after every read above has succeeded, so a failed status call never
                // reaches this line.
                GetStatus.Inc();
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                // Every error response in this class has this shape: one object holding Error with
                // the exception message, then one holding StackTrace.
                status = CwsResponse.ErrorString;
                message = new List<object>()
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Unable to get mixer status {mixerid}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer inputs mute value
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="input">The input index</param>
        /// <param name="value">The new mute value</param>
        /// <returns>The sucess result</returns>
        public async Task<CwsResponse> SetMixerInputMute(string mixerid, int input, bool value)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // The mute is applied before anything is sent. If the broadcast below throws, the
                // mixer has already changed, but the caller still gets an error response.
                mix.SetInputMute(input, value);
                // Clients.Others leaves out the calling connection, which learns the outcome only
                // from the return value. Peers get the value read back from the mixer after the
                // set, not the requested value, so they see the state the mixer actually holds.
                await Clients.Others.SendAsync("MixerInputMuteChanges", mixerid, input, mix.GetInputMute(input));

                status = CwsResponse.SuccessString;
                // A successful set returns an empty message list, so the caller gets no echo of
                // the new state.
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Mixer Input Mute Control {mixerid}, {input}, {value}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer outputs mute value
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="output">The output index</param>
        /// <param name="value">The new mute value</param>
        /// <returns>The sucess result</returns>
        public async Task<CwsResponse> SetMixerOutputMute(string mixerid, int output, bool value)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // Follows the input mute path: set the mute first, then read it back for the
                // broadcast. A broadcast failure after this line leaves the mute applied.
                mix.SetOutputMute(output, value);
                // Peers subscribe to "MixerOutputMuteChanges" and receive the mixer id, output
                // number and the mute read back after the set.
                await Clients.Others.SendAsync("MixerOutputMuteChanges", mixerid, output, mix.GetOutputMute(output));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Mixer Output Mute Control {mixerid}, {output}, {value}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer inputs gain value in a percentage
        /// </summary>
        /// <param name="mixerid">Mixer to set </param>
        /// <param name="input">The input index</param>
        /// <param name="value">The new percent value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerGainInputPercent(string mixerid, int input, int value, int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // This method does no range checks on input, value or ramp. Any rejection comes
                // from the mixer as an exception, which is returned as an error response.
                mix.SetInputGainPercent(input, value, ramp);
                // After the input number, peers receive the requested percent and then the percent
                // read back, so they can compare the request with the resulting state.
                await Clients.Others.SendAsync("MixerInputGainChanged", mixerid, input, value,
                    mix.GetGainInputPercent(input));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Set Mixer Input Gain Percent {mixerid}, {input}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer inputs gain value in DB
        /// </summary>
        /// <param name="mixerid">Mixer to set </param>
        /// <param name="input">The input index</param>
        /// <param name="value">The new DB value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerGainInputDb(string mixerid, int input, int value, int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // The dB value arrives as an int, so clients can only request whole-dB steps here.
                // The read-back on the next line uses GetGainInputDb, the same getter
                // GetMixerStatus uses.
                mix.SetInputGainDb(input, value, ramp);
                // The event name differs from the percent variant ("MixerInputGainDbChanged"
                // versus "MixerInputGainChanged"), so clients subscribe separately for changes
                // made in each unit.
                await Clients.Others.SendAsync("MixerInputGainDbChanged", mixerid, input, value, mix.GetGainInputDb(input));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Set Mixer Input Gain DB {mixerid}, {input}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer outputs gain value in a percentage
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="output">The output index</param>
        /// <param name="value">The new percent value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerGainOutputPercent(string mixerid, int output, int value, int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // Same flow as the input gain setter, applied to an output: set first, then read
                // back. A failed broadcast still leaves the new gain in place.
                mix.SetOutputGainPercent(output, value, ramp);
                // Peers get the mixer id, output number, requested percent and the percent read
                // back, in that order, under "MixerOutputGainChanged".
                await Clients.Others.SendAsync("MixerOutputGainChanged", mixerid, output, value,
                    mix.GetGainOutputPercent(output));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Set Mixer Output Gain Percent {mixerid}, {output}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer outputs gain value in DB
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="output">The output index</param>
        /// <param name="value">The new DB value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerGainOutputDb(string mixerid, int output, int value, int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // The output dB value is also a whole number. The read-back below comes from
                // GetGainOutputDb, which GetMixerStatus uses for OutputGains.
                mix.SetOutputGainDb(output, value, ramp);
                await Clients.Others.SendAsync("MixerOutputGainDbChanged", mixerid, output, value, mix.GetGainOutputDb(output));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error with Set Mixer Output Gain DB {mixerid}, {output}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer inputs output crosspoint gain value in a percentage
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="input">The input index</param>
        /// <param name="output">The output index</param>
        /// <param name="value">The new percent value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerCrosspointGainPercent(string mixerid, int input, int output, int value,
            int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                // The crosspoint is addressed as input then output, matching
                // GetGainInputOutputPercent and the row/column order of the matrix built in
                // GetMixerStatus.
                mix.SetInputOutputGainPercent(input, output, value, ramp);
                // The broadcast puts output before input, the reverse of this method's parameters.
                // A client handler for "MixerCrosspointGainChanged" must read mixerid, output,
                // input, requested percent, read-back percent.
                await Clients.Others.SendAsync("MixerCrosspointGainChanged", mixerid, output, input, value,
                    mix.GetGainInputOutputPercent(input, output));

                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error SetMixerCrosspointGainPercent {mixerid}, {input}, {output}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to set a mixer inputs output crosspoint gain value in DB
        /// </summary>
        /// <param name="mixerid">Mixer to set</param>
        /// <param name="input">The input index</param>
        /// <param name="output">The output index</param>
        /// <param name="value">The new DB value</param>
        /// <param name="ramp">The time to ramp the change in ms</param>
        /// <returns>The success result</returns>
        public async Task<CwsResponse> SetMixerCrosspointGainDb(string mixerid, int input, int output, int value, int ramp)
        {
            List<object> message;
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);
                mix.SetInputOutputGainDb(input, output, value, ramp);
                // Uses the same reversed output-then-input order as the percent crosspoint
                // broadcast, under the separate "MixerCrosspointGainDbChanged" event.
                await Clients.Others.SendAsync("MixerCrosspointGainDbChanged", mixerid, output, input, value, mix.GetGainInputOutputDb(input, output));
                status = CwsResponse.SuccessString;
                message = new List<object>();

                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error SetMixerCrospointGainDb {mixerid}, {input}, {output}, {value}, {ramp}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to get a mixer inputs gain value
        /// </summary>
        /// <param name="mixerid">Mixer to Get</param>
        /// <param name="input">The input index</param>
        /// <returns>The gain value in percent and db</returns>
        public CwsResponse GetMixerInputGain(string mixerid, int input)
        {
            // Packs the two arguments into the "mixerid:input" combo form, so single and batched
            // calls share one parsing and error path. Mixer "M1", input 3 becomes "M1:3".
            return GetMixerInputGainLogic($"{mixerid}:{input}");
        }

        /// <summary>
        /// Function to get a mixer inputs gain value
        /// </summary>
        /// <param name="comboIds">The Mixer input combo ids</param>
        /// <returns>The gain value in percent and db</returns>
        public Dictionary<string, CwsResponse> GetMixerInputGainDict(IEnumerable<string> comboIds)
        {
            // Each combo id becomes a key mapped to its own response, so one bad id gives an error
            // entry without affecting the rest. A repeated combo id makes ToDictionary throw
            // before any response is returned, and that exception is not caught in this method.
            return comboIds.ToDictionary(comboId => comboId, GetMixerInputGainLogic);
        }

        /// <summary>
        /// Function to get a mixer outputs gain value
        /// </summary>
        /// <param name="mixerid">Mixer to Get</param>
        /// <param name="output">The output index</param>
        /// <returns>The gain value in percent and db</returns>
        public CwsResponse GetMixerOutputGain(string mixerid, int output)
        {
            string status;
            try
            {
                // The id is resolved once and reused for both reads below. Output gain has no
                // combo-id or batched variant, unlike input gain.
                var mix = ProgramHelpers.Program.GetMixer(mixerid);


                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new
                        {
                            // Returns one object holding both units, so a client gets percent and
                            // dB for the output from a single call.
                            PercentOutput = mix.GetGainOutputPercent(output),
                            DbOutput = mix.GetGainOutputDb(output)
                        }
                    }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error Get Mixer Output Gain {mixerid}, {output}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to get a mixer inputs mute value
        /// </summary>
        /// <param name="mixerid">Mixer to Get</param>
        /// <param name="input">The input index</param>
        /// <returns>The mute value</returns>
        public CwsResponse GetMixerInputMute(string mixerid, int input)
        {
            // Builds the same "mixerid:input" combo id as GetMixerInputGain, so single and batched
            // mute reads share parsing and error handling.
            return GetMixerInputMuteLogic($"{mixerid}:{input}");
        }

        /// <summary>
        /// Function to get a mixer inputs mute value
        /// </summary>
        /// <param name="comboIds">The mixer input combo indexes</param>
        /// <returns>The mute value</returns>
        public Dictionary<string, CwsResponse> GetMixerInputMuteDict(IEnumerable<string> comboIds)
        {
            // One response per combo id, each succeeding or failing on its own. Duplicate ids make
            // ToDictionary throw, and this method does not catch that.
            return comboIds.ToDictionary(comboId => comboId, GetMixerInputMuteLogic);
        }

        /// <summary>
        /// Function to get a mixer outputs mute value
        /// </summary>
        /// <param name="mixerid">Mixer to Get</param>
        /// <param name="output">The output index</param>
        /// <returns>The mute value</returns>
        public CwsResponse GetMixerOutputMute(string mixerid, int output)
        {
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);

                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new
                        {
                            // The payload holds only MuteOutput, the value read straight from the
                            // mixer for that output.
                            MuteOutput = mix.GetOutputMute(output)
                        }
                    }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error Get Mixer Output Mute {mixerid}, {output}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to get a mixer inputs output crosspoint gain value
        /// </summary>
        /// <param name="mixerid">Mixer to Get</param>
        /// <param name="input">The input index</param>
        /// <param name="output">The output index</param>
        /// <returns>The percent and db gain value</returns>
        public CwsResponse GetMixerCrosspointGain(string mixerid, int input, int output)
        {
            string status;
            try
            {
                var mix = ProgramHelpers.Program.GetMixer(mixerid);

                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new
                        {
                            // Reads the single crosspoint in both units, input first and output
                            // second, the same addressing the crosspoint setters use.
                            PercentCrosspoint = mix.GetGainInputOutputPercent(input, output),
                            DbCrosspoint = mix.GetGainInputOutputDb(input, output)
                        }
                    }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error Get Mixer Crosspoint Gain {mixerid}, {input}, {output}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Function to get the mixers input map
        /// </summary>
        /// <param name="id">Mixer to get Map of</param>
        public CwsResponse GetMixerMap(string id)
        {
            // Delegates to the shared map logic so that a single lookup and a batched lookup
            // report a missing id the same way.
            return GetMixerMapLogic(id);
        }

        /// <summary>
        /// Keys are the mixer ids as given, and each value is the response GetMixerMap would return
        /// for that id. Duplicate ids make ToDictionary throw.
        /// </summary>
        public Dictionary<string, CwsResponse> GetMixerMapDict(IEnumerable<string> mixerIds)
        {
            return mixerIds.ToDictionary(mixerId => mixerId, GetMixerMapLogic);
        }

        /// <summary>
        /// Stores the text in shared program state, replacing any earlier value, then broadcasts it
        /// under "NewPatchInfo" to every client, the caller included. The send is not awaited, so
        /// the method returns once the send has started and a send failure never reaches the
        /// caller.
        /// </summary>
        public void WritePatchInfo(string info)
        {
            ProgramHelpers.Program.MixerPatchInfo = info;
            Clients.All.SendAsync("NewPatchInfo", info);
        }

        /// <summary>
        /// Returns the value WritePatchInfo last stored. Before any write, it returns whatever
        /// initial value the shared field holds, which is not set in this class.
        /// </summary>
        public string GetPatchInfo()
        {
            return ProgramHelpers.Program.MixerPatchInfo;
        }

        /// <summary>
        /// Routes a source to the zone behind a mixer input: the mixer map gives the input's zone,
        /// and that zone's first audio router is switched to sourceid. Unlike the mixer setters,
        /// nothing is broadcast, and the response reports the router value read back after the
        /// change.
        /// </summary>
        public CwsResponse SourceSelect(string mixerid, int input, string sourceid)
        {
            string status;
            try
            {
                // Indexing MixerMaps throws KeyNotFoundException for an unknown mixer id, and
                // First throws InvalidOperationException when no input has this Number. The catch
                // below turns both into error responses.
                var inConfig = ProgramHelpers.Program.MixerMaps[mixerid].Inputs.First(x => x.Number == input);
                // An input whose ZoneId is missing from Zones fails here with KeyNotFoundException
                // and ends in the same catch.
                var zone = ProgramHelpers.Program.Zones[inConfig.ZoneId];
                // Only the first router in AudioRouter.Values enumeration order is switched, and
                // any other routers in the zone are left unchanged. A zone with no routers makes
                // First throw.
                zone.SetRouter(zone.AudioRouter.Values.First().Id, sourceid);
                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new { SourceSelected = zone.GetRouter(zone.AudioRouter.Values.First().Id) } }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, $"Error Unable Set Router Specific source {mixerid}, {input},{sourceid}");
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Supplies the fixed label "mixer" to the HubWithMetrics base through this override.
        /// </summary>
        protected override string GetMetricLabel()
        {
            return "mixer";
        }

        /// <summary>
        /// Parses a combo id of the form "mixerId:input" and reports that input's gain in both
        /// percent and dB. For "M1:3", the split gives ["M1", "3"], so the mixer is "M1" and the
        /// input is 3.
        /// </summary>
        private CwsResponse GetMixerInputGainLogic(string comboId)
        {
            string status;
            try
            {
                // Only the first two parts are used, and extra parts are ignored. A mixer id
                // containing ':' is cut at its first colon, so "A:B:3" tries to convert "B" and
                // throws FormatException. A missing colon makes splitted[1] throw
                // IndexOutOfRangeException. Every such failure becomes an error response.
                var splitted = comboId.Split(':');
                var mixerId = splitted[0];
                var input = Convert.ToInt32(splitted[1]);
                var mix = ProgramHelpers.Program.GetMixer(mixerId);


                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new
                        {
                            PercentInput = mix.GetGainInputPercent(input),
                            DbInput = mix.GetGainInputDb(input)
                        }
                    }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                // The whole combo id is logged, because the failure may come before its parts are
                // parsed.
                log.Error(e, "Error Get Mixer Input Gain " + comboId);
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }

        /// <summary>
        /// Returns the configured input map for one mixer as a MixerId plus its Inputs collection,
        /// or an error response.
        /// </summary>
        private CwsResponse GetMixerMapLogic(string id)
        {
            string status;
            try
            {
                // This check replaces the dictionary's own KeyNotFoundException with an error
                // whose message names the missing id, and that message is what the caller sees in
                // Error.
                if (!ProgramHelpers.Program.MixerMaps.ContainsKey(id))
                    throw new Exception("Dictionary Does not contain " + id);
                status = CwsResponse.SuccessString;
                var inMap = ProgramHelpers.Program.MixerMaps[id];
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object> { new { MixerId = id, InMap = inMap.Inputs } }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, "Error Unable to get Mixer Input Map for Mixer " + id);
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }
        /// <summary>
        /// Uses the same combo-id parsing and failure cases as GetMixerInputGainLogic, but the
        /// payload holds only the input's mute state, as MuteInput.
        /// </summary>
        private CwsResponse GetMixerInputMuteLogic(string comboId)
        {
            string status;
            try
            {
                var splittedValue = comboId.Split(':');
                var mixerId = splittedValue[0];
                var input = Convert.ToInt32(splittedValue[1]);
                var mix = ProgramHelpers.Program.GetMixer(mixerId);


                status = CwsResponse.SuccessString;
                return new CwsResponse
                {
                    Status = status,
                    Message = new List<object>
                    {
                        new
                        {
                            MuteInput = mix.GetInputMute(input)
                        }
                    }
                };
            }
            catch (Exception e)
            {
                status = CwsResponse.ErrorString;
                var message = new List<object>
                {
                    new
                    {
                        Error = e.Message
                    },
                    new
                    {
                        StackTrace = e.StackTrace
                    }
                };
                log.Error(e, "Error Get Mixer Input Mute " + comboId);
                return new CwsResponse
                {
                    Status = status,
                    Message = message
                };
            }
        }
    }
}
