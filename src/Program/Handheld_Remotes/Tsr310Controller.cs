/*
 * Drives a TSR-310 handheld remote through SmartObjectController. The constructor builds the
 * remote from a hexadecimal IP ID and hands it to the base as Panel. It then hooks panel and
 * smart-object signal changes to the base handlers, loads the smart-object definitions and
 * registers the device.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.UI;
using ElsaRen.ConfigFile;
using ElsaRen.Helpers;

namespace ElsaRen.Program.Handheld_Remotes
{
    public class Tsr310Controller : SmartObjectController
    {
        private Tsr310 Remote { get; set; }

        private static Serilog.Core.Logger Log { get; set; }
        /// <summary>
        /// Log is assigned in the call to the base constructor, so the base gets it on every
        /// instance.
        /// </summary>
        public Tsr310Controller(IpAddressData mainip, string ipid)
            : base(Log = CrestronSink.GenerateLogger.NewLogger("310Controller", ProgramHelpers.SeqUrl, ProgramHelpers.ProcessorId), mainip)
        {
            // The IP ID is read as hexadecimal, so "1A" becomes 26.
            Remote = new Tsr310(Convert.ToUInt32(ipid, 16), ProgramHelpers.Program.Cs);
            Panel = Remote;
            Remote.SigChange += PanelSigChange;
            Remote.LoadSmartObjects(@"/user/TW-TSR310.sdg");
            // This runs after LoadSmartObjects so that the objects it loaded receive the handler,
            // and before Register.
            foreach (var SmartObject in Remote.SmartObjects) SmartObject.Value.SigChange += PanelSmartObjectSigChange;
            Remote.Register();
        }
    }
}
