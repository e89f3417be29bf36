/*
 * Declares process-wide Prometheus gauges that hubs and connection code update. The static
 * constructor stamps the assembly version as a static label on the default registry, then creates
 * the gauges. InitializeMetrics only logs, but calling it forces that constructor to run at a
 * known point.
 */
using Prometheus;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ElsaRen
{
	public static class ResortsFrameworkMetrics
	{
		static ResortsFrameworkMetrics()
		{
			// This comes before any gauge is created, because prometheus-net refuses to add static
			// labels to a registry that already holds metrics.
			Metrics.DefaultRegistry.SetStaticLabels(new Dictionary<string, string>
			{
				{"version_elsaren", Assembly.GetExecutingAssembly().GetName().Version.ToString()}
			});

			MainConnectionStatus = Metrics.CreateGauge("connection_main",
				"Is sub connected to main");

			QscConnectionStatus = Metrics.CreateGauge("connection_qsc",
				"Is sub connected to it's qsc core");

			// One series per hub_name value, kept by HubWithMetrics.
			SignalRConnectedClients = Metrics.CreateGauge("signalr_connected_clients",
				"Number of clients connected to signalr, by hub", new GaugeConfiguration
				{
					LabelNames = new[] {"hub_name"}
				});
		}

		/// <summary>
		/// Any static member access runs the static constructor first, so calling this guarantees
		/// the gauges exist.
		/// </summary>
		public static void InitializeMetrics(Logger log)
		{
			log.Information("Metrics Initialized");
		}

		public static readonly Gauge SignalRConnectedClients;

		public static readonly Gauge QscConnectionStatus;

		public static readonly Gauge MainConnectionStatus;
	}
}
