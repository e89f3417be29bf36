/*
 * Boots one application slot. It checks a license bound to the device's MAC address and slot, then
 * reads the main, redundant and own-processor addresses from a JSON file. Next it opens four
 * SignalR hubs to the main system, fetches this processor's program and the source configuration,
 * and hands them to ProgramHelpers to build the running program. The constructor's steps must run
 * in order, because each step reads state set by the one before. Connection failures retry once a
 * minute, and after repeated failures the hubs are rebuilt to point at the redundant system.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;
using RenravioInterfaces;
using SeriousBit.Ellipter;
using Serilog.Core;


namespace ElsaRen
{
	public class SystemConfig
	{
		/// <summary>
		/// Any exception thrown during boot is caught and logged as fatal, so the constructor never
		/// throws. A failed step leaves the later properties unset.
		/// </summary>
		public SystemConfig(ISystemEvents sysEvents, ISystemInformation sysInfo, ILogger loggerInterface)
		{
			try
			{
				ResortsFrameworkMetrics.InitializeMetrics(loggerInterface.GenerateLogger("Metrics"));

				log = loggerInterface.GenerateLogger("SystemConfig");

				SystemEvents = sysEvents;
				SystemInformation = sysInfo;
				LogCreator = loggerInterface;
				// This is subscribed before the license check, so a stop request always cancels
				// CancelToken, if one exists, even when boot ends early.
				SystemEvents.SystemStoping += SystemEventsOnSystemStoping;

				ApplicationSlot = (uint) SystemInformation.ApplicationNumber;

				// If the license is invalid, boot stops here: no hubs are created and no program
				// is built.
				if (!ValidateLicense()) return;

				var ipConfig = JsonConvert.DeserializeObject<IpAddressesJson>(
					FileFunctions.ReadFile( sysInfo.IpAddressLocation ) );

				// First throws InvalidOperationException when no entry matches. That includes the
				// lookup by ProcessorId, which stays null when the processor config file is
				// missing. The outer catch logs it.
				MainIp = ipConfig.IpAddresses.First(x => x.Type == IpAddressesType.Main);
				RedundantIp = ipConfig.IpAddresses.First(x => x.Type == IpAddressesType.Redundant);

				ReadProcessorId();

				SubIp = ipConfig.IpAddresses.First(x => x.Id == ProcessorId);

				// Every hub restarts itself when closed. Next(0, 5) yields 0 to 4, so the wait is
				// 0 to 4 seconds, which spreads the reconnects of the four hubs.
				SourceHub = new HubConnectionBuilder().WithUrl($"http://{MainIp.IpAddress}:{MainIp.Webport}/sources")
					.Build();
				SourceHub.Closed += async error =>
				{
					await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
					await SourceHub.StartAsync();
				};

				ConfigHub = new HubConnectionBuilder().WithUrl($"http://{MainIp.IpAddress}:{MainIp.Webport}/config")
					.Build();
				ConfigHub.Closed += async error =>
				{
					await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
					await ConfigHub.StartAsync();
				};

				IpaddressesHub = new HubConnectionBuilder()
					.WithUrl($"http://{MainIp.IpAddress}:{MainIp.Webport}/ipaddresses").Build();
				IpaddressesHub.Closed += async error =>
				{
					await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
					await IpaddressesHub.StartAsync();
				};

				ProgramsHub = new HubConnectionBuilder()
					.WithUrl( $"http://{MainIp.IpAddress}:{MainIp.Webport}/program" ).Build();
				ProgramsHub.Closed += async error =>
				{
					await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
					await ProgramsHub.StartAsync();
				};
				
				// The callback runs only once all hubs have started. ProgramFile stays null when
				// GetProgram fails or the server replies "Error".
				SignalRConnect
				(
					() =>
					{
						BuildProgram();
						if( ProgramFile == null ) log.Fatal( "Empty program config build" );
					}
				);
			}
			catch (Exception e)
			{
				log.Fatal(e, $"Unable to boot System");
			}
		}
		
		private enum MainSystemConnectionTarget
		{
			Main,
			Redundant
		}
		
		private void SystemEventsOnSystemStoping(object sender, EventArgs e)
		{
			CancelToken?.Cancel();
		}
		
		private Logger log { get; set; }
		private uint ApplicationSlot { get; }
		private ISystemInformation SystemInformation { get; set; }
		private ISystemEvents SystemEvents { get; set; }
		private ILogger LogCreator { get; set; }
		private CancellationTokenSource CancelToken { get; set; }
		private ProgramJson ProgramFile { get; set; }
		private SourceMainConfig SourceFile { get; set; }
		private string ProcessorId { get; set; }
		private IpAddressData MainIp { get; }
		private IpAddressData RedundantIp { get; }
		private IpAddressData SubIp { get; set; }
		private int ConnectionAttempts { get; set; }
		private int BuildAttempts { get; set; }
		private HubConnection ConfigHub { get; set; }
		private HubConnection IpaddressesHub { get; set; }
		private HubConnection ProgramsHub { get; set; }
		private HubConnection SourceHub { get; set; }

		/// <summary>
		/// Runs asynchronously on a continuation, so the constructor returns before the connection
		/// completes. The retry recursion also happens on continuation threads.
		/// </summary>
		private void SignalRConnect(Action onComplete)
		{
			// Every hub not yet connected is started; when one fails, all are tried again.
			Task.WhenAll( new[] { ConfigHub, IpaddressesHub, ProgramsHub, SourceHub }
				.Where( hub => hub.State == HubConnectionState.Disconnected ).Select( hub => hub.StartAsync() ) ).ContinueWith( task =>
			{
				if( task.IsFaulted )
				{
					ResortsFrameworkMetrics.MainConnectionStatus.Set(0);
					log.Error( task.Exception, $"Unable to connect to {connectionTarget} System. Will Retry in 1 minute" );

					// Yields to other applications before the blocking one-minute sleep on this
					// continuation thread.
					SystemEvents.AllowOtherAppsToRun();
					Thread.Sleep( 60000 );
					// The pre-increment makes the first five failures only retry. For example, the
					// sixth consecutive failure against Main switches to Redundant and resets the
					// counter. Six failures against Redundant stop retrying entirely.
					if( ++ConnectionAttempts > 5 )
					{
						if( connectionTarget == MainSystemConnectionTarget.Main )
						{
							log.Error( "Main Connection Failed Switching to Redundant" );
							SigRRedundantConnect();
						}
						else
						{
							log.Fatal( new ApplicationException( "Unable to Connect to Main System" ),
								"Redundant Connection Failed, Please Bring Main or Redundant Back online and restart this program" );
							return;
						}
					}

					// After a switch, this call starts the freshly built redundant hubs, because
					// they are all Disconnected.
					SignalRConnect( onComplete );
				}
				else
				{
					// The metric records 0 for disconnected, 1 for main and 2 for redundant.
					ResortsFrameworkMetrics.MainConnectionStatus.Set(connectionTarget == MainSystemConnectionTarget.Main ? 1:2);
					ConnectionAttempts = 0;
					log.Information( $"Connected To {connectionTarget} System" );
					onComplete.Invoke();
				}
			} );
		}
		/// <summary>
		/// This field starts as Main, the enum default. Only SigRRedundantConnect changes it.
		/// </summary>
		private MainSystemConnectionTarget connectionTarget;
		
		/// <summary>
		/// Each old hub is disposed without awaiting, then replaced by a hub with the same path and
		/// self-restart handler but aimed at RedundantIp. Resetting the counter gives the redundant
		/// system its own five retries.
		/// </summary>
		private void SigRRedundantConnect()
		{
			SourceHub.DisposeAsync();
			SourceHub = new HubConnectionBuilder().WithUrl($"http://{RedundantIp.IpAddress}:{RedundantIp.Webport}/sources")
				.Build();
			SourceHub.Closed += async error =>
			{
				await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
				await SourceHub.StartAsync();
			};

			ConfigHub.DisposeAsync();
			ConfigHub = new HubConnectionBuilder().WithUrl($"http://{RedundantIp.IpAddress}:{RedundantIp.Webport}/config")
				.Build();
			ConfigHub.Closed += async error =>
			{
				await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
				await ConfigHub.StartAsync();
			};

			IpaddressesHub.DisposeAsync();
			IpaddressesHub = new HubConnectionBuilder()
				.WithUrl($"http://{RedundantIp.IpAddress}:{RedundantIp.Webport}/ipaddresses").Build();
			IpaddressesHub.Closed += async error =>
			{
				await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
				await IpaddressesHub.StartAsync();
			};

			ProgramsHub.DisposeAsync();
			ProgramsHub = new HubConnectionBuilder()
				.WithUrl($"http://{RedundantIp.IpAddress}:{RedundantIp.Webport}/program").Build();
			ProgramsHub.Closed += async error =>
			{
				await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
				await ProgramsHub.StartAsync();
			};

			connectionTarget = MainSystemConnectionTarget.Redundant;
			ConnectionAttempts = 0;
		}

		/// <summary>
		/// Any previous program is disposed before a new one is created, so only one
		/// ProgramHelpers.Program exists at a time.
		/// </summary>
		private void BuildProgram()
		{
			try
			{
				log.Information( "Building Program" );
				if (ProgramHelpers.Program != null) ProgramHelpers.Program.Dispose( );

				GetProgram();

				ProgramHelpers.CreateSystemProgram( SystemInformation, SystemEvents, LogCreator, SubIp, SourceFile, ProgramFile, MainIp );

				if (ProgramHelpers.Program != null)
				{
					ProgramHelpers.Program.ProcessorId = ProcessorId;
					ProgramHelpers.Program.UpdateMainSources += ProgramOnUpdateMainSources;
				}
				// The hubs serve only to fetch the program and sources. Once the build is done
				// they are released, and later source updates open a new SourceHub.
				ConfigHub.DisposeAsync();
				IpaddressesHub.DisposeAsync();
				ProgramsHub.DisposeAsync();
				SourceHub.DisposeAsync();
			}
			catch (TargetInvocationException e) when (++BuildAttempts <= 5)
			{
				// The filter counts every TargetInvocationException in this instance's lifetime,
				// so at most five retries occur, 5 seconds apart. A sixth exception, or any other
				// exception, is logged as fatal.
				log.Error( e, "Unable to build Program, will retry in 5 seconds" );
				Thread.Sleep( 5000 );
				BuildProgram();
			}
			catch (Exception e)
			{
				log.Fatal(e, "Unable to build Program");
			}
		}

		private void ReadProcessorId()
		{
			// The file name depends on the slot, so each application slot reads its own processor
			// identity.
			if (FileFunctions.FileExists($"/USER/ProcessorConfig-{ApplicationSlot}.json"))
			{
				var data = FileFunctions.ReadFile(
					$"/USER/ProcessorConfig-{ApplicationSlot}.json" );

				ProcessorId = JToken.Parse(data).Value<string>("Id");
			}
			else
			{
				log.Fatal("Unable to find program config file");
			}
		}

		private void GetProgram()
		{
			log.Debug("Getting Program");
			try
			{
				var data = ProgramsHub.InvokeAsync<string>( "GetProgram", ProcessorId ).Result;
				// The server signals failure with the literal string "Error" instead of JSON.
				if (data == "Error")
				{
					log.Fatal( "There was an Error getting system program" );
					return;
				}
				ProgramFile = JsonConvert.DeserializeObject<ProgramJson>( data );
				
				// A new token source is created for each program fetch. A system stop cancels it.
				CancelToken = new CancellationTokenSource();

				var sourceData =
					SourceHub.InvokeAsync<string>( "GetAllSourceConfigRaw" ).Result;
				SourceFile = JsonConvert.DeserializeObject<SourceMainConfig>( sourceData );
			}
			catch (Exception e)
			{
				log.Fatal(e, "Unable to get Program");
			}
		}

		/// <summary>
		/// Raised by the built program when it needs fresh source data. A temporary SourceHub is
		/// opened to whichever system is currently the target, queried, then disposed again.
		/// </summary>
		private void ProgramOnUpdateMainSources(object sender, EventArgs e)
		{
			var system = connectionTarget == MainSystemConnectionTarget.Main ? MainIp : RedundantIp;
			SourceHub.DisposeAsync();
			SourceHub = new HubConnectionBuilder().WithUrl($"http://{system.IpAddress}:{system.Webport}/sources")
				.Build();
			SourceHub.Closed += async error =>
			{
				await Task.Delay( new Random().Next( 0, 5 ) * 1000 );
				await SourceHub.StartAsync();
			};
			// Blocks until connected, because UpdateSources calls the hub synchronously.
			SourceHub.StartAsync().Wait();
			UpdateSources();
			SourceHub.DisposeAsync();
		}

		/// <summary>
		/// Replaces SourceFile and pushes it into the running program. ProgramHelpers.Program must
		/// already exist.
		/// </summary>
		private void UpdateSources()
		{
			var sourceData =
				SourceHub.InvokeAsync<string>( "GetAllSourceConfigRaw" ).Result;
			SourceFile = JsonConvert.DeserializeObject<SourceMainConfig>( sourceData );

			ProgramHelpers.Program.UpdateMainSourceConfig( SourceFile );
		}

		/// <summary>
		/// Returns true only when the license file exists, its key passes the SerialsManager format
		/// check, and the embedded info matches this device and slot. Every failing path logs the
		/// reason as fatal.
		/// </summary>
		private bool ValidateLicense()
		{
			if (System.IO.File.Exists($"/user/license-{ApplicationSlot}.txt")
			) //we have a license file, validate processor uid then license validate
			{
				var licenseKey =
					FileFunctions.ReadFile( $"/user/license-{ApplicationSlot}.txt" );

				//init
				var serialsManger = new SerialsManager(KeyStrength.L256);
				serialsManger.DeveloperName = "Jane Example";
				serialsManger.DeveloperSerial = "DEVELOPER-SERIAL-PLACEHOLDER";
				serialsManger.PublicKey = "PUBLIC-KEY-PLACEHOLDER";
				serialsManger.RegisterDeveloper(serialsManger.DeveloperName, serialsManger.DeveloperSerial);

				//validate format
				if (serialsManger.IsValid(licenseKey))
				{
					var uid = SystemInformation.MacAddress;
					// Colons are stripped, so the MAC matches the colon-free UID stored in the
					// license.
					uid = uid.Replace( ":", string.Empty );

					var info = serialsManger.GetInfo(licenseKey);

					//:SUB: the string for this program is 'uid' ':' SUB ':' application_slot
					var privateInfo = info.Split(':');

					// The UID compare ignores case. For example, info "A1B2C3D4E5F6:SUB:3" passes
					// on a device whose MAC is a1:b2:c3:d4:e5:f6 running in slot 3.
					if (string.Equals(privateInfo[0], uid, StringComparison.CurrentCultureIgnoreCase) &&
					    privateInfo[1] == "SUB") //right uid and sub type, compare slot
					{
						if (privateInfo[2] == ApplicationSlot.ToString())
						{
							log.Information( "License Valid" );
							return true;
						}
					}

					log.Fatal(
						"License Key mismatch either key is not valid for this processor or this program" );
					return false;
				}

				log.Fatal(
					"License Key is not valid please contact your dealer for a valid license key" );
				return false;
			}

			log.Fatal(
				"License Key not found, this system requires a license key, please update and restart program" );
			return false;
		}

		/// <summary>
		/// Waits one interval before each run of the action. The loop ends on cancellation or on
		/// the first exception the action throws.
		/// </summary>
		private async Task RunPeriodically(Action action, TimeSpan interval, CancellationToken token)
		{
			while (true)
			{
				try
				{
					await Task.Delay( interval, token );
					action();
				}
				catch (TaskCanceledException)
				{
					break;
				}
				catch (Exception)
				{
					break;
				}
			}
		}
	}
}
