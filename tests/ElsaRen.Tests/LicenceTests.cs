/*
 * Starts SystemConfig twice on a host with application number 97, once with no licence file at
 * /user/license-97.txt and once with a key that is not valid. It checks the logged reason each
 * time and that ProgramHelpers.Program was not replaced.
 */
using System;
using System.IO;
using ElsaRen.Helpers;
using RenravioInterfaces;
using Xunit;

namespace ElsaRen.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Plays both host roles; ApplicationNumber 97 picks the licence file name, and
        /// AllowOtherAppsToRun raises SystemStoping.
        /// </summary>
        private class Host : ISystemEvents, ISystemInformation
        {
            public event EventHandler SystemStoping;
            public uint ApplicationNumber => 97;
            public string IpAddressLocation => "/nonexistent/IpAddresses.json";
            public string MacAddress => "00:10:7f:00:00:01";
            public void AllowOtherAppsToRun() => SystemStoping?.Invoke(this, EventArgs.Empty);
        }

        [Fact]
        public void SystemConfigStopsWithoutAValidLicence()
        {
            // Disposing any program left by an earlier test and deleting the file makes the first
            // start meet the missing-licence case.
            ProgramHelpers.Program?.Dispose();
            var before = ProgramHelpers.Program;
            const string licence = "/user/license-97.txt";
            File.Delete(licence);

            var logs = new TestSystem.Logs();
            new SystemConfig(new Host(), new Host(), logs);
            Assert.Contains(logs.Messages, m => m.StartsWith("License Key not found"));

            Directory.CreateDirectory("/user");
            File.WriteAllText(licence, "ABCD-EFGH-IJKL");
            try
            {
                logs = new TestSystem.Logs();
                new SystemConfig(new Host(), new Host(), logs);
                Assert.Contains(logs.Messages, m => m.StartsWith("License Key is not valid"));
            }
            finally
            {
                File.Delete(licence);
            }

            // Neither failed start set a new program.
            Assert.Same(before, ProgramHelpers.Program);
        }
    }
}
