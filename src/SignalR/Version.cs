/*
 * Hub that reports the running assembly version and a JSON snapshot of the program state, counted
 * under the "version" label.
 */
using Newtonsoft.Json;
using ElsaRen.Helpers;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.SignalR;
using Prometheus;

namespace ElsaRen.SignalR
{
	public class Version : HubWithMetrics
	{
		protected override string GetMetricLabel()
		{
			return "version";
		}

		/// <summary>
		/// Wraps the same version string as GetVersionString in a success response.
		/// </summary>
		public CwsResponse GetVersion()
		{
			return new CwsResponse
			{
				Status = "Success",
				Message = new List<object> { Assembly.GetExecutingAssembly().GetName().Version.ToString() }
			};
		}

		public string GetVersionString()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// The state is serialized to a JSON string here, so clients receive it as a string inside
		/// Message and must parse it again.
		/// </summary>
		public CwsResponse SyncState()
		{
			return new CwsResponse
			{
				Status = "Success",
				Message = new List<object> { JsonConvert.SerializeObject( ProgramHelpers.Program ) }
			};
		}
	}
}
