/*
 * Tracks one load's level from intersystem feedback and forwards changes to SignalR clients. The
 * constructor builds a dedicated Intersystem with its own named logger and subscribes to its
 * analog and digital events. IsLight then picks whether notifications go through the LightsControl
 * or the ShadesControl hub. The cached LoadLevels backs the getters, and Dispose undoes the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Intersystem_v2;
using Intersystem_v2.Models;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using ElsaRen.Helpers;
using ElsaRen.Program.Lights;
using ElsaRen.SignalR.Lights;
using ElsaRen.SignalR.Shades;
using Serilog.Core;

namespace ElsaRen.Program;

public class LoadBase: IDisposable
{
    
    public LoadBase(string id)
    {
        log = CrestronSink.GenerateLogger.NewLogger("Loads", ProgramHelpers.SeqUrl, ProgramHelpers.ProcessorId);
        LoadIntersystem = new Intersystem(new SeriLogBridge("Load " + id));
        LoadIntersystem.ReceivedAnalog += Its_ReceivedAnalog;
        LoadIntersystem.ReceivedDigital += Its_ReceivedDigital;
        Id = id;
    }

    public string Id { get; set; }

    public List<string> LoadIds { get; set; }

    public ushort LoadLevels { get; set; }

    public Intersystem LoadIntersystem { get; set; }

    public uint LoadLine { get; set; }

    public bool IsLight { get; set; }

    private Logger log { get; set; }

    /// <summary>
    /// Detaches the event handlers from the Intersystem object before letting it go.
    /// </summary>
    public void Dispose()
    {
        // LoadIntersystem is set to null below, so a second call to Dispose throws
        // NullReferenceException here.
        this.LoadIntersystem.ReceivedAnalog -= Its_ReceivedAnalog;
        this.LoadIntersystem.ReceivedDigital -= Its_ReceivedDigital;
        this.LoadIds?.Clear();
        this.LoadIds = null;
        this.LoadIntersystem = null;
        this.LoadLevels = 0;
        LoadLine = 0;
    }
    
    /// <summary>
    /// The id argument is not consulted: both getters read the single cached level, and
    /// GetLoadOnOff reports on for any nonzero level.
    /// </summary>
    public ushort GetLoadLevel(string id)
    {
        return this.LoadLevels;
    }

    public bool GetLoadOnOff(string id)
    {
        return LoadLevels > 0;
    }


    private static void Its_ReceivedSerial(object sender, SerialDataArgs e)
    {
        //Nothing to do here
    }

    /// <summary>
    /// Only the On and Off positions of LightsLoadPositions are acted on, for shade loads as well
    /// as lights, and other digital positions are ignored. Each sends LoadOn or LoadOff with Id,
    /// and the SendAsync task is not awaited.
    /// </summary>
    private void Its_ReceivedDigital(object sender, DigitalDataArgs e)
    {
        switch (e.Position)
        {
            case (int)LightsLoadPositions.On:
	            if (IsLight)
	            {
		            ProgramHelpers.RunInHubContext<LightsControl>(context =>
		            {
			            context.Clients.All.SendAsync("LoadOn", this.Id);
		            });
	            }
	            else
	            {
		            ProgramHelpers.RunInHubContext<ShadesControl>(context =>
		            {
			            context.Clients.All.SendAsync("LoadOn", this.Id);
		            });
	            }
                break;
            case (int)LightsLoadPositions.Off:
	            if (IsLight)
	            {
		            ProgramHelpers.RunInHubContext<LightsControl>(context =>
		            {
			            context.Clients.All.SendAsync("LoadOff", this.Id);
		            });
	            }
	            else
	            {
		            ProgramHelpers.RunInHubContext<ShadesControl>(context =>
		            {
			            context.Clients.All.SendAsync("LoadOff", this.Id);
		            });
	            }
                 break;
        }
    }

    /// <summary>
    /// Every analog event updates LoadLevels whatever its position, then sends LoadChanged with
    /// only the Id, so the message itself carries no level.
    /// </summary>
    private void Its_ReceivedAnalog(object sender, AnalogDataArgs e)
    {
        log.Debug("Received Analog Feedback " + JsonConvert.SerializeObject(e));
        LoadLevels = (ushort)e.Value;
        if (IsLight)
        {
	        ProgramHelpers.RunInHubContext<LightsControl>(context =>
	        {
		        context.Clients.All.SendAsync("LoadChanged", this.Id);
	        });
        }
        else
        {
	        ProgramHelpers.RunInHubContext<ShadesControl>(context =>
	        {
		        context.Clients.All.SendAsync("LoadChanged", this.Id);
	        });
        }
    }

    private void UpdateStatus(ushort level)
    {
        LoadLevels = level;
    }
}
