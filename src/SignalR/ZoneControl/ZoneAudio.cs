/*
 * Exposes per-zone audio control over SignalR: volume in percent or dB, mute, source routing, and
 * read-back queries, all against zone objects looked up by id in the shared Program.Zones
 * dictionary. Each setter changes the zone first, then pushes the zone's read-back state to every
 * other connected client ("VolumeChanged", "MuteChanged" or "RouterChanged"), and returns the
 * result to the caller in a CwsResponse. Per-zone work is wrapped in try/catch, so failures come
 * back as a response with Status "Error" and the exception message. Each getter has a single-zone
 * and a dictionary form sharing one private method.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using RenravioInterfaces;
using ElsaRen.Helpers;
using ElsaRen.Program.AudioComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElsaRen.SignalR.ZoneControl
{
	using static ElsaRen.Helpers.ProgramHelpers;

	public class ZoneAudio : HubWithMetrics
	{
		protected override string GetMetricLabel()
		{
			return "zone_audio";
		}
		/// <summary>
		/// SignalR creates a hub instance for each invocation, so this initializer runs once per
		/// hub method call.
		/// </summary>
		private readonly Serilog.Core.Logger log = Program.LogCreator.GenerateLogger("API-ZoneAudio");

		/// <summary>
		/// Level and ramp go to the zone unchecked. An unknown zone returns Status "Failure", not
		/// "Error" as the mute and route methods do, along with the list of known zone ids.
		/// </summary>
		public async Task<CwsResponse> SetVolumePercent(string zoneId, int level, int ramp)
		{
			try
			{
				if (!Program.Zones.ContainsKey(zoneId))
				{
					var message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneId}");
					return new CwsResponse
					{
						Status = "Failure",
						Message = message
					};
				}

				// The indexer cannot miss here because ContainsKey was checked just above, unless
				// another thread removes the zone in between.
				var zone = Program.Zones[zoneId];
				var status = zone.SetVolumePercent(level, ramp);
				// Others skips the caller, who gets the same values in the response below. Both
				// units are read back from the zone after the set, so they show what the zone
				// holds rather than the requested level. If this send throws, the catch reports
				// Error even though the zone has already changed.
				await Clients.Others.SendAsync("VolumeChanged", zoneId, zone.GetVolumePercent(), zone.GetVolumeDb());
				return new CwsResponse
				{
					Status = "Success",
					Message = new List<object>
					{
						new { Status = status },
						new { Level = zone.GetVolumePercent() },
						new { Level_Db = zone.GetVolumeDb() },
					}
				};
			}
			catch (Exception e)
			{
				log.Error(e, $"Unable to update zone volume {zoneId}, {level}, {ramp}");
				return new CwsResponse
				{
					Status = "Error",
					Message = new List<object>
					{
						new {Error = e.Message}
					}
				};
			}
		}
		/// <summary>
		/// Same flow as SetVolumePercent, but the level is in dB. The reply and the broadcast still
		/// carry both percent and dB.
		/// </summary>
		public async Task<CwsResponse> SetVolumeDb(string zoneId, int level, int ramp)
		{
			try
			{
				if (!Program.Zones.ContainsKey(zoneId))
				{
					var message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneId}");
					return new CwsResponse
					{
						Status = "Failure",
						Message = message
					};
				}

				var zone = Program.Zones[zoneId];
				var status = zone.SetVolumeDb(level, ramp);
				await Clients.Others.SendAsync("VolumeChanged", zoneId, zone.GetVolumePercent(), zone.GetVolumeDb());
				return new CwsResponse
				{
					Status = "Success",
					Message = new List<object>
					{
						new { Status = status },
						new { Level = zone.GetVolumePercent() },
						new { Level_Db = zone.GetVolumeDb() },
					}
				};
			}
			catch (Exception e)
			{
				log.Error(e, $"Unable to update zone volume {zoneId}, {level}, {ramp}");
				return new CwsResponse
				{
					Status = "Error",
					Message = new List<object>
					{
						new {Error = e.Message}
					}
				};
			}
		}

		/// <summary>
		/// Single-zone form of the volume query; any error becomes a response and is never thrown.
		/// </summary>
		public CwsResponse GetVolume(string zoneid)
		{
			return GetVolumeLogic(zoneid);
		}

		/// <summary>
		/// Each id maps to its own response, so an unknown id yields an error entry while the
		/// others still succeed. ToDictionary sits outside any try, so a repeated id or a null list
		/// throws from the hub call instead.
		/// </summary>
		public Dictionary<string, CwsResponse> GetVolumeDict(IEnumerable<string> zones)
		{
			return zones.ToDictionary(zone => zone, GetVolumeLogic);
		}

		private CwsResponse GetVolumeLogic(string zoneid)
		{
			// Starts as "Error" so the not-found return below reports failure without setting it
			// again.
			var status = "Error";
			List<object> message;

			try
			{
				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}

				var zone = Program.Zones[zoneid];

				status = "Success";
				message = new List<object>
				{
					new { Level = zone.GetVolumePercent() },
					new { Level_Db = zone.GetVolumeDb() },
				};

				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
					new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Get Volume {zoneid}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}

		/// <summary>
		/// The reply holds only the command status from SetMuteState, while the broadcast carries
		/// the state read back from the zone.
		/// </summary>
		public async Task<CwsResponse> SetMute(string zoneid, bool state)
		{
			List<object> message;
			var status = "Error";
			try
			{
				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}
				var zone = Program.Zones[zoneid];
				var cmdStatus = zone.SetMuteState(state);

				await Clients.Others.SendAsync("MuteChanged", zoneid, zone.GetMuteState());
				status = "Success";
				return new CwsResponse
				{
					Status = status,
					Message = new List<object>
					{
						new {Status=cmdStatus},
					}
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
						new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Set Mute {zoneid}, {state}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}

		public CwsResponse GetMute(string zoneid)
		{
			return GetMuteLogic(zoneid);
		}

		/// <summary>
		/// Same rules as GetVolumeDict: a duplicate id throws, an unknown id gives an error entry.
		/// </summary>
		public Dictionary<string, CwsResponse> GetMuteDict(IEnumerable<string> zones)
		{
			return zones.ToDictionary(zone => zone, GetMuteLogic);
		}

		private CwsResponse GetMuteLogic(string zoneid)
		{
			var status = "Error";
			List<object> message;

			try
			{

				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}
				var zone = Program.Zones[zoneid];

				status = "Success";
				// The mute state is returned under the key Route_5002, the same key the route
				// setters use for the route, so clients tell them apart by which method they
				// called.
				message = new List<object>
				{
					new { Route_5002 = zone.GetMuteState() },
				};

				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
					new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Get Mute {zoneid}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}

		/// <summary>
		/// Routes a zone to one of its configured sources, matched by exact Id string against
		/// zone.AvailableSources.
		/// </summary>
		public async Task<CwsResponse> SetAudioRoute(string zoneid, string sourceid)
		{
			var status = "Error";
			List<object> message;
			try
			{
				// The all-zero id means "no source". It goes to SetAudioRouteOff before the zone
				// check, which that method repeats. The match is exact, so the same value written
				// with braces goes through the normal source lookup.
				if (sourceid == "00000000-0000-0000-0000-000000000000")
				{
					return await SetAudioRouteOff(zoneid);
				}

				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}

				var zone = Program.Zones[zoneid];
				status = "Success";
				var source = zone.AvailableSources.FirstOrDefault(src => src.Id == sourceid);

				if (source == null)
				{
					message = new List<object>
					{
							new {Error = "Available Source not found"},
							new { Available_Sources = zone.AvailableSources.ToList() }
					};
					log.Error($"Unable to find available source with ID {sourceid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}

				// The route is applied before the notifications below, so a later "No available
				// Routers" reply comes after the zone has already been switched.
				var cmdStatus = zone.SetARoute(source.Input, source.Stereo);

				// A stereo source notifies once per router output, each with the same route value.
				// A null or false Stereo notifies only one router.
				if (source.Stereo.HasValue && (bool)source.Stereo)
				{
					foreach (var ar in zone.AudioRouter.Values)
					{
						await Clients.Others.SendAsync("RouterChanged", zoneid, ar.Output, zone.GetARoute());
					}
				}
				else
				{
					// Takes whichever router the dictionary enumerates first.
					var audioRouter = zone.AudioRouter.Values.FirstOrDefault();

					if (audioRouter == null)
					{
						message = new List<object>
						{
							new {Error = "No available Routers"}
						};
						log.Error($"Unable to find available router in zone {zoneid}");
						return new CwsResponse
						{
							Status = status,
							Message = message
						};
					}

					await Clients.Others.SendAsync("RouterChanged", zoneid, audioRouter.Output, zone.GetARoute());
				}

				return new CwsResponse
				{
					Status = status,
					Message = new List<object>
					{
						new {Status = cmdStatus},
						new {Route_5002 = zone.GetARoute()}
					}
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
					new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Audio Route {zoneid}, {sourceid}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}

		/// <summary>
		/// Clears the zone's route by sending input 0 with stereo off.
		/// </summary>
		public async Task<CwsResponse> SetAudioRouteOff(string zoneid)
		{
			List<object> message;
			var status = "Error";

			try
			{
				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}

				var zone = Program.Zones[zoneid];

				var cmdStatus = zone.SetARoute(0, false);
				IRouter Aroute = null;
				// Picks the first router in enumeration order, like FirstOrDefault. Only that
				// output is notified, with the all-zero id rather than GetARoute's value. With no
				// routers, nothing is broadcast and the call still reports Success.
				foreach (var a in zone.AudioRouter.Values)
				{
					Aroute = a;
					break;
				}
				if (Aroute != null)
				{
					await Clients.Others.SendAsync("RouterChanged", zoneid, Aroute.Output, "00000000-0000-0000-0000-000000000000");
				}
				status = "Success";
				return new CwsResponse
				{
					Status = status,
					Message = new List<object>
					{
						new {Status=cmdStatus},
						new {Route_5002=zone.GetARoute()}

					}
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
					new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Audio Route Off {zoneid}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}


		public CwsResponse GetAvailableSources(string zoneid)
		{
			return GetAvailableSourcesLogic(zoneid);
		}

		public Dictionary<string, CwsResponse> GetAvailableSourcesDict(IEnumerable<string> zones)
		{
			return zones.ToDictionary(zone => zone, GetAvailableSourcesLogic);
		}

		/// <summary>
		/// There is no ContainsKey check, so an unknown zone raises KeyNotFoundException. The catch
		/// returns it as Error with that message but without the Available_Zones list the other
		/// methods add.
		/// </summary>
		private CwsResponse GetAvailableSourcesLogic(string zoneid)
		{
			try
			{
				// The message is a flat list of source ids boxed as objects, not the named-field
				// entries used elsewhere.
				var sources = Program.Zones[zoneid].AvailableSources.Select(config => config.Id).Cast<object>().ToList();


				return new CwsResponse
				{
					Status = "Success",
					Message = sources
				};
			}
			catch (Exception e)
			{
				log.Error(e, $"Unable to Get Available sources for zone {zoneid}");
				var status = "Error";
				var message = new List<object>
				{
						new {Error = e.Message}
				};
				return new CwsResponse()
				{
					Status = status,
					Message = message
				};
			}
		}

		public CwsResponse GetAudioRoute(string zoneid)
		{
			return GetAudioRouteLogic(zoneid);
		}

		/// <summary>
		/// Same rules as the other dictionary forms: a duplicate id throws, an unknown id gives an
		/// error entry.
		/// </summary>
		public Dictionary<string, CwsResponse> GetAudioRouteDict(IEnumerable<string> zones)
		{
			return zones.ToDictionary(zone => zone, GetAudioRouteLogic);
		}

		private CwsResponse GetAudioRouteLogic(string zoneid)
		{
			var status = "Error";
			List<object> message;

			try
			{

				if (!Program.Zones.ContainsKey(zoneid))
				{
					message = new List<object>
					{
							new {Error = "Room not found"},
							new { Available_Zones = Program.Zones.Keys.ToList() }
					};
					log.Error($"Unable to find room with ID {zoneid}");
					return new CwsResponse
					{
						Status = status,
						Message = message
					};
				}
				var zone = Program.Zones[zoneid];

				status = "Success";
				// The route is reported here under Shared_Audio_Route, while SetAudioRoute and
				// SetAudioRouteOff return the same GetARoute value as Route_5002.
				message = new List<object>
				{
					new { Shared_Audio_Route = zone.GetARoute()},
				};

				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
			catch (Exception e)
			{
				status = "Error";
				message = new List<object>
				{
					new {Error = e.Message}
				};

				log.Error(e, $"Error with zone Get Audio Route {zoneid}");
				return new CwsResponse
				{
					Status = status,
					Message = message
				};
			}
		}

	}
}
