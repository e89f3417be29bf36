/*
 * Wraps one source of the main system's list. Only when the program's own config names it does the
 * constructor bind it to a server-side bridge object, subscribe to its feedback and ask the other
 * side to resend. Feedback then fills one dictionary per join type, and the getters read from
 * those dictionaries. Sends go straight out on the bridge and are not stored locally.
 */
using System;
using System.Collections.Generic;
using bridge_common;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;

namespace ElsaRen.Program.Sources
{
    /// <summary>
    /// A source of the main system's list. One that the program's own Sources list names is
    /// controllable: its joins go on that entry's Port line of bridge "sources", and the values the
    /// other side sends back are kept per join.
    /// </summary>
    public class Source
    {
        private readonly BridgeObject bridge;
        private readonly Dictionary<int, bool> digitals = new();
        private readonly Dictionary<int, ushort> analogs = new();
        private readonly Dictionary<int, string> serials = new();

        public Source(SourceConfig info, SourceJson control)
        {
            Info = info;
            Controllable = control != null;
            if (!Controllable) return;

            // The topic is the enum name in lower case, so MasterInterSystemLines.Sources gives
            // "sources"; the entry's Port picks the line.
            bridge = Bridge.GetOrCreateBridgeObject(MasterInterSystemLines.Sources.ToString().ToLower(), Convert.ToInt32(control.Port), info.Id, BridgeObjectSide.Server);
            bridge.OnFeedbackChange += BridgeOnFeedbackChange;
            // The handler is attached before the update request, so values resent in answer
            // already reach BridgeOnFeedbackChange and fill the dictionaries.
            bridge.SendUpdateRequest();
        }

        public SourceConfig Info { get; }
        public bool Controllable { get; }

        public IEnumerable<int> GetDigitalKeys() => digitals.Keys;
        public IEnumerable<int> GetAnalogKeys() => analogs.Keys;
        public IEnumerable<int> GetSerialKeys() => serials.Keys;
        /// <summary>
        /// A join that was never received reads as false, 0 or null.
        /// </summary>
        public bool GetDigital(int join) => digitals.GetValueOrDefault(join);
        public ushort GetAnalog(int join) => analogs.GetValueOrDefault(join);
        public string GetSerial(int join) => serials.GetValueOrDefault(join);
        /// <summary>
        /// These sends need a controllable source; otherwise bridge was never set and is null.
        /// </summary>
        public void SendDigital(int join, bool value) => bridge.SendJoin((uint)join, value);
        public void SendAnalog(int join, ushort value) => bridge.SendJoin((uint)join, value);
        public void SendSerial(int join, string value) => bridge.SendJoin((uint)join, value);

        private void BridgeOnFeedbackChange(FeedbackChangeData data)
        {
            // Only the three join types below are stored; any other JoinType falls through the
            // switch and is dropped.
            var join = (int)data.JoinNumber;
            switch (data.JoinType)
            {
                case JoinType.Digital:
                    // A later value for the same join overwrites the earlier one, so only the
                    // latest value is kept.
                    digitals[join] = data.BoolValue;
                    break;
                case JoinType.Analog:
                    analogs[join] = data.UShortValue;
                    break;
                case JoinType.Serial:
                    serials[join] = data.StringValue;
                    break;
            }
        }
    }
}
