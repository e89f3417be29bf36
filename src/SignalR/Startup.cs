/*
 * Sets up the web host that serves the SignalR hubs, static files and a Prometheus scrape
 * endpoint. ConfigureServices registers logging, a CORS policy keyed to configured host names, MVC
 * and SignalR using Newtonsoft JSON. Configure then builds the request pipeline and maps each hub
 * class to its own path.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prometheus;
using ElsaRen.SignalR;
using ElsaRen.SignalR.Lights;
using ElsaRen.SignalR.Microphone;
using ElsaRen.SignalR.Mixer;
using ElsaRen.SignalR.RoomCombine;
using ElsaRen.SignalR.Scheduler;
using ElsaRen.SignalR.Shades;
using ElsaRen.SignalR.SourceControl;
using ElsaRen.SignalR.ZoneControl;


namespace ElsaRen.SignalR
{
	public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		public void ConfigureServices(IServiceCollection services)
		{
			
			services.AddLogging(config =>
			{
				// Default providers are dropped, so log output goes only to the debug provider
				// added below, at Warning or above for these categories.
				config.ClearProviders();
				config.AddFilter( "Default", LogLevel.Warning );
				config.AddFilter( "Microsoft", LogLevel.Warning );
				config.AddFilter( "Microsoft.Hosting.Lifetime", LogLevel.Warning );
				config.AddDebug();
			});
			
			services.AddCors(options =>
			{
				options.AddPolicy("CorsPolicy",
					builder => builder.AllowAnyHeader().AllowAnyMethod()
						.SetIsOriginAllowed(origin => Uri.TryCreate(origin, UriKind.Absolute, out var uri)
						                              && Configuration["SystemHosts"].Split(';').Contains(uri.Host))
						.AllowCredentials());
			});

			services.AddMvc(options => options.EnableEndpointRouting = false);
			services.AddSignalR().AddNewtonsoftJsonProtocol();
		}

		public void Configure(IApplicationBuilder app, IHostingEnvironment env)
		{
			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			
			// Registered first, so the scrape endpoint (prometheus-net's default path is /metrics)
			// answers before the static file and routing middleware.
			app.UseMetricServer();

			app.UseDefaultFiles();
			app.UseStaticFiles();
			// Sits ahead of the endpoints so hub negotiate requests carry the CORS headers.
			app.UseCors("CorsPolicy");
			app.UseMvc();
			app.UseRouting();
			app.UseEndpoints(options =>
			{
				options.MapHub<Version>("/version");
				options.MapHub<LightsControl>("/lights");
				options.MapHub<MicController>("/mics");
				options.MapHub<MixerControl>("/mixers");
				options.MapHub<RoomCombine.RoomCombine>("/roomcombine");
				options.MapHub<ScheduledEvents>("/events");
				options.MapHub<ShadesControl>("/shades");
				options.MapHub<SourceControl.SourceControl>("/sourcecontrol");
				options.MapHub<SourceInfo>("/sourceinfo");
				options.MapHub<ZoneControl.Visionary>("/visionary");
				options.MapHub<ZoneAudio>("/zoneaudio");
				options.MapHub<ZoneVideo>("/zonevideo");
			});
		}
	}
}
