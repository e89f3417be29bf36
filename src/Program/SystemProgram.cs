/*
 * Builds and runs the control program for one processor from its config. The constructor registers
 * the EISC links and gateways. It then builds every zone with its displays, lights and shades, and
 * finally the sources from the main system's list. Start must follow construction: it brings up
 * the web host, then the Quartz scheduler with a repeating poll job for every QSC control and
 * every display, then the saved schedule events, and last the handheld remotes. Dispose stops
 * remotes, scheduler and host in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using ElsaRen.ConfigFile;
using ElsaRen.Program.AudioComponents;
using ElsaRen.Program.Enums;
using ElsaRen.Program.Handheld_Remotes;
using ElsaRen.Program.Lights;
using ElsaRen.Program.Scheduling;
using ElsaRen.SignalR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using QSCDriver.Component;
using Quartz;
using Quartz.Impl;
using Quartz.Logging;

namespace ElsaRen.Program
{
    /// <summary>
    /// The program of this processor, built from its config and the main system's source list.
    /// </summary>
    public class SystemProgram : IDisposable
    {
        /// <summary>
        /// Every poll job starts as soon as it is scheduled and then repeats at this interval with
        /// no end.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

        // Component types as QscComponentPollJob names them.
        private static readonly Dictionary<QscControlTypes, string> PollTypes = new()
        {
            { QscControlTypes.Gain, "gain" },
            { QscControlTypes.Mixer, "mixer" },
            { QscControlTypes.Router, "router" },
            { QscControlTypes.RoomCombiner, "roomcombiner" },
            { QscControlTypes.Ppower, "power" },
            { QscControlTypes.Toggle, "toggle" }
        };

        private readonly ConfigFile.Program config;
        private readonly IpAddressData subIp;
        /// <summary>
        /// Holds only the EISC types whose settings exist in config, so GetEisc throws
        /// KeyNotFoundException for a type that was left out.
        /// </summary>
        private readonly Dictionary<EiscTypes, Eisc> eiscs = new();
        /// <summary>
        /// Stays empty until Start builds it, so Dispose before Start has no remotes to release.
        /// </summary>
        private List<Hr310Controller> remotes = new();
        /// <summary>
        /// Null until Start; Services and Dispose both allow for that.
        /// </summary>
        private IHost host;

        public SystemProgram(RenravioInterfaces.ILogger logCreator, IpAddressData subIp, SourceMainConfig sources,
            ConfigFile.Program config)
        {
            LogCreator = logCreator;
            this.subIp = subIp;
            this.config = config;

            // Each section is optional, and the port is read as hex, so "A0" becomes 160.
            foreach (var (type, settings) in new[] { (EiscTypes.Lights, config.Light), (EiscTypes.Shades, config.Shade), (EiscTypes.Audio, config.Audio) })
            {
                if (settings == null) continue;
                eiscs[type] = new Eisc(Convert.ToUInt32(settings.Port, 16), settings.IpAddress, Cs);
                eiscs[type].Register();
            }

            // Only the lights EISC has its string outputs handled here; each changed line is sent
            // to the light areas and loads that own it.
            if (eiscs.TryGetValue(EiscTypes.Lights, out var lightsEisc))
            {
                lightsEisc.StringOutputChange += LightsEiscOnStringOutputChange;
            }

            // Gateway IP ids are hex as well. A repeated gateway Id makes ToDictionary throw, and
            // then the constructor fails.
            Gateways = All(config.Gateways).ToDictionary(g => g.Id, g =>
            {
                var gateway = new GatewayBase(Convert.ToUInt32(g.IpId, 16), Cs);
                gateway.Register();
                return gateway;
            });

            foreach (var zone in All(config.Zones))
            {
                // AddDisplay registers each of the zone's displays in Displays while the zone's
                // list is built. A display id repeated anywhere in config makes Dictionary.Add
                // throw, and so does a repeated zone id.
                Zones.Add(zone.Id, new ZoneControl(zone, All(zone.Video).Select(AddDisplay).ToList()));

                if (zone.Lights != null)
                {
                    // The light and the shade both take the zone's id, which lets ScheduleJob's
                    // AreaPreset find both under one key.
                    var light = new Light { Id = zone.Id, AreaLine = zone.Lights.Line };
                    All(zone.Lights.Loads).ForEach(l => light.AddLoad(l.Id, new LoadBase(l.Id) { LoadLine = l.Line, IsLight = true }));
                    Lights.Add(zone.Id, light);
                }

                if (zone.Shades != null)
                {
                    var shade = new Shades.Shade { Id = zone.Id, AreaLine = zone.Shades.Line };
                    shade.Initialize();
                    foreach (var l in All(zone.Shades.Loads))
                    {
                        var load = new BridgeLoad { Id = l.Id, LineNumber = l.Line };
                        load.Initialize();
                        shade.AddLoad(l.Id, load);
                    }

                    LightsAndShades.Add(zone.Id, shade);
                }
            }

            // Floating displays belong to no zone, but they still join Displays, so Start polls
            // them and they can be routed by id.
            All(config.FloatingDisplays).ForEach(d => AddDisplay(d));
            VideoWalls = All(config.VideoWalls).ToDictionary(w => w.Id, w => new VideoWalls.WallComponents(w));
            MixerMaps = All(config.MixerInputMaps).ToDictionary(m => m.Id);
            // Sources are built after the zones and displays; a null list yields an empty
            // dictionary.
            UpdateMainSourceConfig(sources);
            ZonesConfigured = true;
        }

        public event EventHandler UpdateMainSources;

        [JsonIgnore]
        public CrestronControlSystem Cs { get; } = new();

        [JsonIgnore]
        public RenravioInterfaces.ILogger LogCreator { get; }

        [JsonIgnore]
        public IScheduler Scheduler { get; private set; }

        public string ProcessorId { get; set; }
        public bool ZonesConfigured { get; }
        public Dictionary<string, ZoneControl> Zones { get; } = new();
        public Dictionary<string, VideoComponents.VideoComponents> Displays { get; } = new();
        public Dictionary<string, VideoWalls.WallComponents> VideoWalls { get; }
        public Dictionary<string, Sources.Source> Sources { get; private set; }
        public Dictionary<string, Light> Lights { get; } = new();
        public Dictionary<string, Shades.Shade> LightsAndShades { get; } = new();
        public Dictionary<string, MixerInputMap> MixerMaps { get; }
        public string MixerPatchInfo { get; set; }

        [JsonIgnore]
        public Dictionary<string, GatewayBase> Gateways { get; }

        [JsonIgnore]
        internal IServiceProvider Services => host?.Services;

        /// <summary>
        /// Starts the web host, whose hubs take browser pages only from this processor's and the main
        /// system's hosts, the scheduler with the saved events (one that cannot be scheduled is logged
        /// and passed over) and the poll jobs, then the handheld remotes, which reach the main system
        /// at mainIp.
        /// </summary>
        public void Start(IpAddressData mainIp)
        {
            // The host listens on this processor's address and web port. SystemHosts joins both
            // hosts with ';'; when mainIp is null, only this processor's address comes before the
            // separator.
            host = new HostBuilder().ConfigureWebHost(web => web.UseKestrel()
                .UseUrls($"http://{subIp.IpAddress}:{subIp.Webport}")
                .UseSetting("SystemHosts", $"{subIp.IpAddress};{mainIp?.IpAddress}").UseStartup<Startup>()).Build();
            host.Start();

            // The log provider is set before the scheduler is created, so Quartz's own log lines
            // go through CrestronLogProvider.
            LogProvider.SetCurrentLogProvider(new CrestronLogProvider());
            // Start blocks until the scheduler is running, so the jobs below are added to a
            // running scheduler.
            Scheduler = new StdSchedulerFactory().GetScheduler().Result;
            Scheduler.Start().Wait();
            foreach (var zone in All(config.Zones))
            {
                foreach (var control in All(zone.AudioControls))
                {
                    // The job name joins the zone and control ids, as in "zone1.gain1", so equal
                    // control ids in two zones do not clash. A Type outside QscControlTypes makes
                    // Enum.Parse throw, and a type missing from PollTypes makes the lookup throw.
                    Schedule<QscComponentPollJob>(zone.Id + "." + control.Id, new JobDataMap
                    {
                        { "zn_id", zone.Id }, { "type", PollTypes[Enum.Parse<QscControlTypes>(control.Type)] }, { "id", control.Id }
                    });
                }
            }

            foreach (var id in Displays.Keys)
            {
                // Every display, whether in a zone or floating, gets its own VisionaryPoll job
                // under its id.
                Schedule<VisionaryPoll>(id, new JobDataMap { { "id", id } });
            }

            // Saved events are scheduled after the poll jobs. One that throws, such as one whose
            // cron cannot be scheduled, is logged, and the rest still go on.
            foreach (var saved in ScheduleController.GetAllScheduleEvents())
            {
                try
                {
                    ScheduleController.AddScheduleEvent(saved);
                }
                catch (Exception e)
                {
                    LogCreator.GenerateLogger("SystemProgram").Error(e, "Unable to schedule saved event {Id}", saved.Id);
                }
            }

            // Remotes are built last, after the scheduler is running, and each is given mainIp.
            remotes = All(config.Hr310S).Select(r => new Hr310Controller(r.ZoneId, r.GatewayId, r.RfId, r.ButtonConfig, mainIp)).ToList();
        }

        public Eisc GetEisc(EiscTypes type)
        {
            return eiscs[type];
        }

        public MixerComponent GetMixer(string id)
        {
            // Searches the mixers of all zones; First throws InvalidOperationException when no
            // mixer has this id.
            return Zones.Values.SelectMany(z => z.Mixer).First(m => m.Id == id).Mixer;
        }

        public RoomCombiner GetRoomCombine(string id)
        {
            return Zones.Values.SelectMany(z => z.AudioCombiner).First(c => c.Id == id);
        }

        /// <summary>
        /// Rebuilds the sources from the main system's list; those the program's own Sources list
        /// names are controllable.
        /// </summary>
        public void UpdateMainSourceConfig(SourceMainConfig sources)
        {
            // Every main-system source is kept, and each one gets its matching config.Sources
            // entry, or null when none matches. Calling this again replaces the whole dictionary.
            Sources = All(sources?.Sources).ToDictionary(s => s.Id,
                s => new Sources.Source(s, All(config.Sources).FirstOrDefault(p => p.Id == s.Id)));
        }

        public void Dispose()
        {
            // Remotes are disposed first, then the scheduler is shut down and awaited, then the
            // host is stopped and disposed. Clearing host makes Services return null afterwards.
            remotes.ForEach(r => r.Dispose());
            Scheduler?.Shutdown().Wait();
            host?.StopAsync().Wait();
            host?.Dispose();
            host = null;
        }

        private static List<T> All<T>(List<T> list)
        {
            // Treats a missing config list as empty, so an absent section builds nothing instead
            // of throwing.
            return list ?? new List<T>();
        }

        private VideoComponents.VideoComponents AddDisplay(VideoControl display)
        {
            var component = new VideoComponents.VideoComponents(display, All(config.Sources), Cs, LogCreator);
            Displays.Add(display.Id, component);
            return component;
        }

        private void Schedule<T>(string name, JobDataMap data) where T : IJob
        {
            // The job's identity is its name inside a group named after the job type, as in
            // ("zone1.gain1", "QscComponentPollJob"). The trigger fires at once and then every
            // PollInterval.
            Scheduler.ScheduleJob(JobBuilder.Create<T>().WithIdentity(name, typeof(T).Name).UsingJobData(data).Build(),
                TriggerBuilder.Create().StartNow().WithSimpleSchedule(s => s.WithInterval(PollInterval).RepeatForever()).Build()).Wait();
        }

        /// <summary>
        /// A string on a line of the lights EISC goes to the intersystem of the light area or load that
        /// owns the line.
        /// </summary>
        private void LightsEiscOnStringOutputChange(uint line, string value)
        {
            // Every area and every load is checked against the line, so a line shared by several
            // of them reaches all of them.
            foreach (var light in Lights.Values)
            {
                if (light.AreaLine == line) light.AreaIntersystem.Decode(value);
                light.Loads.Values.Where(l => l.LoadLine == line).ToList().ForEach(l => l.LoadIntersystem.Decode(value));
            }
        }
    }
}
