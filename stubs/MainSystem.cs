// Stand-in for the main system, the processor this sub-processor serves: a SignalR server with the
// two hubs the handheld remotes use, /channelring and /sources, answering from a JSON file given at
// its start: {"Areas": {zoneId: ringId}, "Rings": {ringId: [sourceIds]}, "SourceConfig": {"Sources": [...]}}.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace MainSystem
{
    public class MainSystemServer : IDisposable
    {
        private readonly WebApplication app;
        private readonly JObject data;

        public MainSystemServer(string url, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Services.AddSignalR();
            builder.Services.AddSingleton(data);
            app = builder.Build();
            app.MapHub<ChannelRingHub>("/channelring");
            app.MapHub<SourcesHub>("/sources");
            app.StartAsync().Wait();
        }

        /// <summary>
        /// Replaces the channels of a ring and pushes ChannelRingUpdated to every client.
        /// </summary>
        public void UpdateRing(string ringId, List<string> channels)
        {
            lock (data) data["Rings"][ringId] = JArray.FromObject(channels);
            app.Services.GetRequiredService<IHubContext<ChannelRingHub>>().Clients.All
                .SendAsync("ChannelRingUpdated", ringId, channels).Wait();
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
            ((IDisposable)app).Dispose();
        }
    }

    public class ChannelRingHub : Hub
    {
        private readonly JObject data;

        public ChannelRingHub(JObject data)
        {
            this.data = data;
        }

        public string GetStringRingIdFromArea(string areaId)
        {
            lock (data) return (string)data["Areas"][areaId];
        }

        public List<string> GetChannelRingInfoList(string ringId)
        {
            lock (data) return data["Rings"][ringId]?.ToObject<List<string>>();
        }
    }

    public class SourcesHub : Hub
    {
        private readonly JObject data;

        public SourcesHub(JObject data)
        {
            this.data = data;
        }

        public string GetAllSourceConfigRaw()
        {
            lock (data) return data["SourceConfig"].ToString();
        }
    }
}
