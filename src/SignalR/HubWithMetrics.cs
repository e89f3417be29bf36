/*
 * Base hub that counts live connections per hub, with the subclass's label as the series.
 */
using Microsoft.AspNetCore.SignalR;
using System;
using System.Threading.Tasks;

namespace ElsaRen.SignalR
{
	public abstract class  HubWithMetrics : Hub
	{
		protected abstract string GetMetricLabel();

		public override Task OnConnectedAsync()
		{
			ResortsFrameworkMetrics.SignalRConnectedClients.WithLabels( GetMetricLabel()).Inc();
			return base.OnConnectedAsync();
		}

		public override Task OnDisconnectedAsync(Exception exception)
		{
			// Each connect is paired with this decrement.
			ResortsFrameworkMetrics.SignalRConnectedClients.WithLabels( GetMetricLabel()).Dec();
			return base.OnDisconnectedAsync( exception );
		}
	}
}
