using System;
using ElsaRen.ConfigFile;
using ElsaRen.Program;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using RenravioInterfaces;

namespace ElsaRen.Helpers
{
    /// <summary>
    /// Holds the running program; SystemConfig disposes the old one before it creates the next.
    /// </summary>
    public static class ProgramHelpers
    {
        public static SystemProgram Program { get; private set; }

        public static string SeqUrl { get; set; }

        public static string ProcessorId => Program?.ProcessorId;

        public static void CreateSystemProgram(ISystemInformation systemInformation, ISystemEvents systemEvents,
            ILogger logCreator, IpAddressData subIp, SourceMainConfig sources, ProgramJson program, IpAddressData mainIp)
        {
            Program = new SystemProgram(logCreator, subIp, sources, program.Program);
            Program.Start(mainIp);
        }

        /// <summary>
        /// Runs the action with the hub context of the running web host; does nothing while no host
        /// runs.
        /// </summary>
        public static void RunInHubContext<T>(Action<IHubContext<T>> action) where T : Hub
        {
            var services = Program?.Services;
            if (services != null)
            {
                action(services.GetRequiredService<IHubContext<T>>());
            }
        }
    }
}
