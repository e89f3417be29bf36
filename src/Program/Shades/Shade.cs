/*
 * Controls one shade area and the BridgeLoad objects under it. Initialize binds a bridge object
 * chosen by Id and AreaLine and hooks its feedback. Area commands send joins on that object, while
 * per-load commands look the load up in Loads and delegate to it. Feedback sets AreaStatus on Open
 * and Close and ActivePreset on preset joins, and broadcasts preset changes through the
 * ShadesControl hub. Loads must be added before the per-load methods can find them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.SignalR;
using QSCDriver.Helpers;
using ElsaRen.SignalR.Shades;
using Serilog.Core;

namespace ElsaRen.Program.Shades;

public class Shade
{
    public Shade()
    {
        Log = CrestronSink.GenerateLogger.NewLogger("Loads", Helpers.ProgramHelpers.SeqUrl, Helpers.ProgramHelpers.ProcessorId);

        Loads = new Dictionary<string, BridgeLoad>();
    }

    public string Id { get; set; }
    public int ActivePreset { get; set; }

    public uint AreaLine { get; set; }

    public Dictionary<string, BridgeLoad> Loads { get; set; }

    public bool AreaStatus { get; set; }

    private Logger Log { get; set; }

    private bridge_common.BridgeObject Kafka { get; set; }

    /// <summary>
    /// Id and AreaLine must be set first. All area commands need this method to have run, since
    /// Kafka is null until then.
    /// </summary>
    public void Initialize()
    {
        this.Kafka = bridge_common.Bridge.GetOrCreateBridgeObject("shades", (int)this.AreaLine, this.Id, bridge_common.BridgeObjectSide.Server);
        this.Kafka.OnFeedbackChange += KafkaOnOnFeedbackChange;
    }

    /// <summary>
    /// Dictionary.Add throws on a null or duplicate id; the error is logged, and any load already
    /// stored under that id stays.
    /// </summary>
    public void AddLoad(string loadid, BridgeLoad lb)
    {
        try
        {
            this.Loads.Add(loadid, lb);
        }
        catch (Exception e)
        {
            this.Log.Error(e, string.Format("Error adding load to control {0}", loadid));
        }
    }

    /// <summary>
    /// Area open, close and stop pulse their digital joins for half a second.
    /// </summary>
    public bool SetAllLoadsOpen()
    {
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Open, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Open, false);
        return true;
    }

    public bool SetAllLoadsClose()
    {
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Close, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Close, false);
        return true;
    }

    public bool SetAllLoadsStop()
    {
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Stop, true);
        Thread.Sleep(500);
        this.Kafka.SendJoin((uint)ShadesAreaPositions.Stop, false);
        return true;
    }

    /// <summary>
    /// Keys the result by each load's own Id, not by its key in Loads. Two loads sharing an Id make
    /// ToDictionary throw ArgumentException, which is not caught here.
    /// </summary>
    public Dictionary<string, int> GetAreaLoads()
    {
        return this.Loads.Values.ToDictionary(value => value.Id, value => value.LoadLevels);
    }

    public void SetAreaLevelActual(int level)
    {
	    // The unchecked cast wraps values outside 0–65535, so 70000 becomes 4464.
	    this.Kafka.SendJoin((uint)ShadesAreaPositions.SetLevel, (ushort)level); 
    }

    public void SetAreaLevelPercent(int level)
    {
        // The scaler gets the ranges 0–65535 and 0–100 in this order, the reverse of the order
        // GetLoadLevelPercent uses.
        QSCDriver.Helpers.AnalogScaler scaler = new AnalogScaler(0, 65535, 0, 100);
	    this.Kafka.SendJoin((uint)ShadesAreaPositions.SetLevel, (ushort)scaler.GetScale(level));
    }

    /// <summary>
    /// presetNum is used as the digital join number itself, pulsed true then false with a 500 ms
    /// block between.
    /// </summary>
    public void SetAreaPreset(int presetNum)
    {
	    this.Kafka.SendJoin((uint)presetNum, true);
	    Thread.Sleep(500);
	    this.Kafka.SendJoin((uint)presetNum, false);
    }

    /// <summary>
    /// Sends a single press or release edge with no delay, so pairing the two is left to the
    /// caller.
    /// </summary>
    public void SetAreaPresetPR(int presetNum, bool pressrelease)
    {
        if (pressrelease)
        {
	        this.Kafka.SendJoin((uint)presetNum, true);
        }
        else
        {
	        this.Kafka.SendJoin((uint)presetNum, false);
        }
    }

    /// <summary>
    /// These throw KeyNotFoundException for an id not in Loads and block about 500 ms in the load's
    /// pulse. The true result does not depend on the outcome.
    /// </summary>
    public bool SetLoadOn(string loadid)
    {
        Loads[loadid].On();
        return true;
    }

    public bool SetLoadClose(string loadid)
    {
        Loads[loadid].Off();
        return true;
    }

    public bool SetLoadStop(string loadid)
    {
        Loads[loadid].Stop();
        return true;
    }

    public void SetLoadLevelPercent(string loadid, int level)
    {
        QSCDriver.Helpers.AnalogScaler scaler = new AnalogScaler(0, 65535, 0, 100);
        this.Loads[loadid].SetLevel(scaler.GetScale(level), 10);
    }

    /// <summary>
    /// An unknown id yields 0 rather than throwing, and the load's int level is cast to ushort.
    /// </summary>
    public ushort GetLoadLevelActual(string loadid)
    {
        return (ushort)(this.Loads.ContainsKey(loadid) ? this.Loads[loadid].LoadLevels : 0);
    }

    public int GetLoadLevelPercent(string loadid)
    {
        QSCDriver.Helpers.AnalogScaler scaler = new AnalogScaler(0, 100, 0, 65535);
        return this.Loads.ContainsKey(loadid) ? scaler.GetScale(this.Loads[loadid].LoadLevels) : 0;
    }

    public void SetLoadLevelActual(string loadid, int level)
    {
        this.Loads[loadid].SetLevel(level, 10);
    }
    
    /// <summary>
    /// Preset joins store the join number itself in ActivePreset and send LightPresetChanged with
    /// Id, that number and UShortValue. Any digital join not listed throws
    /// ArgumentOutOfRangeException, as does any join type not listed.
    /// </summary>
    private void KafkaOnOnFeedbackChange(bridge_common.FeedbackChangeData obj)
    {
        switch (obj.JoinType)
        {
            case bridge_common.JoinType.Digital:

                switch ((ShadesAreaPositions)obj.JoinNumber)
                {
                    case ShadesAreaPositions.SetLevel:
                    case ShadesAreaPositions.Stop:
                        break;
                    case ShadesAreaPositions.Open:
                        this.AreaStatus = true;
                        break;
                    case ShadesAreaPositions.Close:
                        this.AreaStatus = false;
                        break;
                    case ShadesAreaPositions.Preset1:
                    case ShadesAreaPositions.Preset2:
                    case ShadesAreaPositions.Preset3:
                    case ShadesAreaPositions.Preset4:
                    case ShadesAreaPositions.Preset5:
                    case ShadesAreaPositions.Preset6:
                    case ShadesAreaPositions.Preset7:
                    case ShadesAreaPositions.Preset8:
                    case ShadesAreaPositions.Preset9:
                    case ShadesAreaPositions.Preset10:
                        this.ActivePreset = (int)obj.JoinNumber;
                        Helpers.ProgramHelpers.RunInHubContext<ShadesControl>(context =>
                        {
                            context.Clients.All.SendAsync("LightPresetChanged", this.Id, obj.JoinNumber, obj.UShortValue);
                        });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;
            case bridge_common.JoinType.Analog:
                //Unused
                break;
            case bridge_common.JoinType.Serial:
                //Unused
                break;
            case bridge_common.JoinType.NText:
                break;
            case bridge_common.JoinType.Text:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
