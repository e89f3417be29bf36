/*
 * Drives one shade load over a bridge object and relays its feedback to SignalR clients.
 * Initialize fetches or creates the bridge object from Id and LineNumber, hooks the feedback
 * handler and asks for current state. The command methods then send joins on that object. Feedback
 * arrives in KafkaOnOnFeedbackChange, which caches the analog level in LoadLevels and broadcasts
 * LoadOn, LoadOff or LoadChanged with the load's Id through the ShadesControl hub.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using ElsaRen.Program.Shades;
using ElsaRen.SignalR.Shades;
using Serilog.Core;

namespace ElsaRen.Program;

public class BridgeLoad
{
    private Logger Log { get; set; }

    public BridgeLoad()
    {
        this.Log = CrestronSink.GenerateLogger.NewLogger("Loads", Helpers.ProgramHelpers.SeqUrl, Helpers.ProgramHelpers.ProcessorId);

    }
    /// <summary>
    /// Holds the last value from the Level feedback join, stored as received without scaling; it
    /// stays 0 until feedback arrives.
    /// </summary>
    public int LoadLevels { get; set; }
    public string Name { get; set; }
    public string Id { get; set; }
    public bool IsLight { get; set; }
    
    private bridge_common.BridgeObject Kafka { get; set; }

    public int LineNumber { get; set; }
    /// <summary>
    /// LineNumber and Id must be set first, since both pick the bridge object. Every command method
    /// needs Initialize to have run, because Kafka is null before it. Subscribing before
    /// SendUpdateRequest lets feedback triggered by the request reach the handler.
    /// </summary>
    public void Initialize()
    {
        this.Kafka = bridge_common.Bridge.GetOrCreateBridgeObject("shades", this.LineNumber, this.Id, bridge_common.BridgeObjectSide.Server);
        this.Kafka.OnFeedbackChange += KafkaOnOnFeedbackChange;
        this.Kafka.SendUpdateRequest();
    }
    
    /// <summary>
    /// Pulses the On digital join: true, then a 500 ms block of the calling thread, then false.
    /// </summary>
    public void On()
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.On, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesLoadPositions.On, false);
    }

    public void Off()
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Off, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Off, false);
    }

    public void Stop()
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Stop, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Stop, false);
    }

    /// <summary>
    /// The int is cast unchecked, so values outside 0–65535 wrap: 70000 becomes 4464 and -1 becomes
    /// 65535.
    /// </summary>
    public void SetLevel(int level, int ramp)
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Level, (ushort)level);
    }

    public void SetLevelUshort(ushort level, int ramp)
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Level, level);
    }

    public void SetLevelPercent(int level, int ramp)
    {
        this.Kafka.SendJoin((uint)ShadesLoadPositions.Level, (ushort)level);
    }

    public int GetLoadPercent()
    {
        return this.LoadLevels;
    }

    /// <summary>
    /// Digital joins other than On and Off, and analog joins other than Level, fall through and are
    /// ignored. Serial and NText are ignored too. Any other join type, Text included, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void KafkaOnOnFeedbackChange(bridge_common.FeedbackChangeData obj)
    {
        switch (obj.JoinType)
        {
            case bridge_common.JoinType.Digital:
            {

                switch ((ShadesLoadPositions)obj.JoinNumber)
                {
                    case ShadesLoadPositions.On:
                        Helpers.ProgramHelpers.RunInHubContext<ShadesControl>(context =>
                        {
                            context.Clients.All.SendAsync("LoadOn", this.Id);
                        });
                        break;
                    case ShadesLoadPositions.Off:
                        Helpers.ProgramHelpers.RunInHubContext<ShadesControl>(context =>
                        {
                            context.Clients.All.SendAsync("LoadOff", this.Id);
                        });
                        break;
                }

                break;
            }
            case bridge_common.JoinType.Analog:
                switch ((ShadesLoadPositions)obj.JoinNumber)
                {
                    case ShadesLoadPositions.Level:
                        LoadLevels = obj.UShortValue;
                        Helpers.ProgramHelpers.RunInHubContext<ShadesControl>(context =>
                        {
                            context.Clients.All.SendAsync("LoadChanged", this.Id);
                        });
                        break;
                }
                break;
            case bridge_common.JoinType.Serial:
                //Unused
                break;
            case bridge_common.JoinType.NText:
                //Unused
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
