/*
 * Models one lighting area and its loads, and turns calls into encoded messages on the lights
 * EISC. Setters get the lights EISC from the program on every call and write an analog or digital
 * value, encoded by an Intersystem instance, to the area's AreaLine or to a load's own LoadLine.
 * Incoming digital feedback on AreaIntersystem updates AreaStatus and ActivePreset and pushes
 * preset changes to every SignalR client of the LightsControl hub. Loads must be added with
 * AddLoad before any per-load call names them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QSCDriver.Helpers;
using ElsaRen.Helpers;
using ElsaRen.Program.Enums;
using ElsaRen.Program.Lights;
using ElsaRen.SignalR.Lights;
using Serilog.Core;
using Microsoft.AspNetCore.SignalR;


namespace ElsaRen.Program.Lights
{
    public class Light
    {
        public Light()
        {
            // The logger is created before anything else so AddLoad can report failures.
            log = CrestronSink.GenerateLogger.NewLogger("Loads", ProgramHelpers.SeqUrl, ProgramHelpers.ProcessorId);

            // The bridge name is built while Id still has its default value, so setting Id after
            // construction does not rename it.
            AreaIntersystem = new Intersystem_v2.Intersystem(new SeriLogBridge((Id + " Lights Area")));
            AreaIntersystem.ReceivedAnalog += AreaIntersystem_ReceivedAnalog;
            AreaIntersystem.ReceivedDigital += AreaIntersystem_ReceivedDigital;
            AreaIntersystem.ReceivedSerial += AreaIntersystem_ReceivedSerial;

            // Keyed by the id passed to AddLoad, which need not match the load's own Id property.
            Loads = new Dictionary<string, LoadBase>();
        }

        public string Id { get; set; }
        /// <summary>
        /// Holds the raw digital position of the last preset reported by the area, not a 1-based
        /// preset number.
        /// </summary>
        public int ActivePreset { get; set; }
        public Intersystem_v2.Intersystem AreaIntersystem { get; set; }
        /// <summary>
        /// Index into the EISC StringInput array that all area-level messages are written to.
        /// </summary>
        public uint AreaLine { get; set; }
        private Logger log { get; set; }
        public Dictionary<string, LoadBase> Loads { get; set; }
        /// <summary>
        /// True after an On feedback and false after an Off feedback; other positions leave it
        /// unchanged.
        /// </summary>
        public bool AreaStatus { get; set; }

        /// <summary>
        /// A duplicate or null id makes Dictionary.Add throw; the exception is caught and logged,
        /// and any load already stored under that id is kept.
        /// </summary>
        public void AddLoad(string id, LoadBase lb)
        {
            try
            {
                Loads.Add(id, lb);
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Error adding load to control {id}");
            }
        }

        /// <summary>
        /// Keys come from each load's Id property rather than the dictionary keys, so two loads
        /// sharing an Id make ToDictionary throw.
        /// </summary>
        public Dictionary<string, int> GetAreaLoads()
        {
            return Loads.Values.ToDictionary(value => value.Id, value => (int)value.LoadLevels);
        }

        // Set light level directly
        public void SetAreaLevelActual(int level)
        {
            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);

            eisc.StringInput[AreaLine].StringValue = AreaIntersystem.EncodeAnalog(level, (int)LightsAreaPositions.SetLevel);
        }

        // Set light level to scaled value from 0-65535 to 0-100
        public void SetAreaLevelPercent(int level)
        {
            // The setters build the scaler with these ranges; GetLoadLevelPercent builds it with
            // them swapped.
            var scale = new AnalogScaler(0, 65535, 0, 100);

            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);

            eisc.StringInput[AreaLine].StringValue = AreaIntersystem.EncodeAnalog(scale.GetScale(level), (int)LightsAreaPositions.SetLevel);
        }

        // Set lighting preset
        public void SetAreaPreset(int presetNum)
        {
            // A fresh Intersystem is used for encoding here instead of AreaIntersystem.
            var intersystem = new Intersystem_v2.Intersystem(new SeriLogBridge("Set Area Preset"));

            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);

            // Pulses the preset as a press then release; Thread.Sleep blocks the calling thread
            // for 200 ms between the two writes.
            eisc.StringInput[AreaLine].StringValue = intersystem.EncodeDigital(true, presetNum);
            Thread.Sleep(200);
            eisc.StringInput[AreaLine].StringValue = intersystem.EncodeDigital(false, presetNum);
        }

        /// <summary>
        /// Sends only the press (true) or the release (false), leaving the pairing and timing to
        /// the caller.
        /// </summary>
        public void SetAreaPresetPR(int presetNum, bool pressrelease)
        {
            var intersystem = new Intersystem_v2.Intersystem(new SeriLogBridge("Set Area Preset Press/Release"));

            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);
            if(pressrelease)
                eisc.StringInput[AreaLine].StringValue = intersystem.EncodeDigital(true, presetNum);
            else
                eisc.StringInput[AreaLine].StringValue = intersystem.EncodeDigital(false, presetNum);
        }

        // Set area RGB values directly
        public void SetAreaRGB(int redLevel, int greenLevel, int blueLevel)
        {
            var intersystem = new Intersystem_v2.Intersystem(new SeriLogBridge("Set Area RGB"));
            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);

            // Each assignment sends a separate message on the same line, in red, green, blue
            // order.
            eisc.StringInput[AreaLine].StringValue = intersystem.EncodeAnalog(redLevel, (int)LightsAreaPositions.RedLevel);
            eisc.StringInput[AreaLine].StringValue = intersystem.EncodeAnalog(greenLevel, (int)LightsAreaPositions.GreenLevel);
            eisc.StringInput[AreaLine].StringValue = intersystem.EncodeAnalog(blueLevel, (int)LightsAreaPositions.BlueLevel);
        }

        // Set level of load to scaled value from 0-65535 to 0-100
        public void SetLoadLevelPercent(string loadid, int level)
        {
            var scale = new AnalogScaler(0, 65535, 0, 100);
            // The indexer throws KeyNotFoundException for an unknown id, unlike the level getters,
            // which return 0.
            var load = Loads[loadid];
            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);

            // Uses the load's own line and intersystem, so the message targets that load rather
            // than the area.
            eisc.StringInput[load.LoadLine].StringValue = load.LoadIntersystem.EncodeAnalog(scale.GetScale(level), (int)LightsLoadPositions.Level);
        }

        // Get the level of load
        public ushort GetLoadLevelActual(string loadid)
        {
            // An unknown id returns 0, which cannot be told apart from a load that is fully off.
            if (Loads.ContainsKey(loadid))
            {
                return Loads[loadid].LoadLevels;
            }

            return 0;
        }

        // Get the level of load as percent
        public int GetLoadLevelPercent(string loadid)
        {
            var scale = new AnalogScaler(0, 100, 0, 65535);
            if (Loads.ContainsKey(loadid))
            {
                return scale.GetScale(Loads[loadid].LoadLevels);
            }

            return 0;
        }

        public void SetLoadLevelActual(string loadid, int level)
        {
            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);
            // Unknown ids throw here, as in SetLoadLevelPercent; the value is sent unscaled.
            eisc.StringInput[Loads[loadid].LoadLine].StringValue = Loads[loadid].LoadIntersystem.EncodeAnalog(level, (int)LightsLoadPositions.Level);
        }

        public void SetLoadRGB(string loadid, int redValue, int greenValue, int blueValue)
        {
            var eisc = ProgramHelpers.Program.GetEisc(EiscTypes.Lights);
            // Three separate messages on the load's line, in red, green, blue order.
            eisc.StringInput[Loads[loadid].LoadLine].StringValue = Loads[loadid].LoadIntersystem.EncodeAnalog(redValue, (int)LightsLoadPositions.RedLevel);
            eisc.StringInput[Loads[loadid].LoadLine].StringValue = Loads[loadid].LoadIntersystem.EncodeAnalog(greenValue, (int)LightsLoadPositions.GreenLevel);
            eisc.StringInput[Loads[loadid].LoadLine].StringValue = Loads[loadid].LoadIntersystem.EncodeAnalog(blueValue, (int)LightsLoadPositions.BlueLevel);
        }

        #region Intersystem Handlers

        private void AreaIntersystem_ReceivedSerial(object sender, Intersystem_v2.Models.SerialDataArgs e)
        {
        }

        private void AreaIntersystem_ReceivedDigital(object sender, Intersystem_v2.Models.DigitalDataArgs e)
        {
            // Any position not listed here throws ArgumentOutOfRangeException out of the event
            // handler.
            switch (e.Position)
            {
                case (int)LightsAreaPositions.On:
                    AreaStatus = true;
                    break;
                case (int)LightsAreaPositions.Off:
                    AreaStatus = false;
                    break;
                case (int)LightsAreaPositions.Preset1:
                case (int)LightsAreaPositions.Preset2:
                case (int)LightsAreaPositions.Preset3:
                case (int)LightsAreaPositions.Preset4:
                case (int)LightsAreaPositions.Preset5:
                case (int)LightsAreaPositions.Preset6:
                case (int)LightsAreaPositions.Preset7:
                case (int)LightsAreaPositions.Preset8:
                case (int)LightsAreaPositions.Preset9:
                case (int)LightsAreaPositions.Preset10:
                    // Stores the position first, so ActivePreset already holds the new value when
                    // clients are told of the change.
                    ActivePreset = e.Position;

                    ProgramHelpers.RunInHubContext<LightsControl>(context =>
                    {
                        // The SendAsync task is not awaited, so the handler returns without
                        // waiting for delivery.
                        context.Clients.All.SendAsync("LightPresetChanged", Id, e.Position, e.Value);
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AreaIntersystem_ReceivedAnalog(object sender, Intersystem_v2.Models.AnalogDataArgs e)
        {
        }

        #endregion
    }

}
