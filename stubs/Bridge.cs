// Stand-in for bridge_common, which carries joins between this processor and another program over
// a Kafka broker. Here the bridge is in-process: the server object and the client object of the
// same topic and line see each other's joins as OnFeedbackChange.
using System;
using System.Collections.Generic;
using System.Linq;

namespace bridge_common
{
    public enum JoinType
    {
        Digital,
        Analog,
        Serial,
        NText,
        Text
    }

    public enum BridgeObjectSide
    {
        Server,
        Client
    }

    public class FeedbackChangeData
    {
        public JoinType JoinType { get; init; }
        public uint JoinNumber { get; init; }
        public bool BoolValue { get; init; }
        public ushort UShortValue { get; init; }
        public string StringValue { get; init; }
    }

    public static class Bridge
    {
        private static readonly Dictionary<(string, int, BridgeObjectSide), BridgeObject> Objects = new();

        public static BridgeObject GetOrCreateBridgeObject(string topic, int line, string id, BridgeObjectSide side)
        {
            lock (Objects)
            {
                return Objects.TryGetValue((topic, line, side), out var found)
                    ? found
                    : Objects[(topic, line, side)] = new BridgeObject(topic, line, side);
            }
        }
    }

    public class BridgeObject
    {
        private readonly string topic;
        private readonly int line;
        private readonly BridgeObjectSide side;
        private readonly Dictionary<(JoinType, uint), FeedbackChangeData> sent = new();

        internal BridgeObject(string topic, int line, BridgeObjectSide side)
        {
            this.topic = topic;
            this.line = line;
            this.side = side;
        }

        public event Action<FeedbackChangeData> OnFeedbackChange;

        private BridgeObject Other => Bridge.GetOrCreateBridgeObject(topic, line, null,
            side == BridgeObjectSide.Server ? BridgeObjectSide.Client : BridgeObjectSide.Server);

        public void SendJoin(uint join, bool value) => Send(new FeedbackChangeData { JoinType = JoinType.Digital, JoinNumber = join, BoolValue = value });

        public void SendJoin(uint join, ushort value) => Send(new FeedbackChangeData { JoinType = JoinType.Analog, JoinNumber = join, UShortValue = value });

        public void SendJoin(uint join, string value) => Send(new FeedbackChangeData { JoinType = JoinType.Serial, JoinNumber = join, StringValue = value });

        /// <summary>
        /// Asks the other side to send every join it has sent again.
        /// </summary>
        public void SendUpdateRequest()
        {
            var other = Other;
            List<FeedbackChangeData> values;
            lock (other.sent) values = other.sent.Values.ToList();
            values.ForEach(other.Deliver);
        }

        private void Send(FeedbackChangeData data)
        {
            lock (sent) sent[(data.JoinType, data.JoinNumber)] = data;
            Deliver(data);
        }

        private void Deliver(FeedbackChangeData data)
        {
            Other.OnFeedbackChange?.Invoke(data);
        }
    }
}
