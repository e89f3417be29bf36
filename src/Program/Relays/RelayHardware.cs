/*
 * Builds the relay hardware as one card cage with three relay cards, all registered with the
 * control system. It then exposes card 1's relays to the program as RelayController objects keyed
 * by relay ID.
 */
using System;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DM;
using Crestron.SimplSharpPro.GeneralIO;
using Crestron.SimplSharpPro.ThreeSeriesCards;
using ElsaRen.Helpers;
using System.Collections.Generic;

namespace ElsaRen.Program.Relays;

public class RelayHardware
{
    public RelayHardware(CrestronControlSystem cs)
    {
        this.Cs = cs;
        this.CardChassis = new Dictionary<string, CenCi33>();
    }

    public Dictionary<string, CenCi33> CardChassis { get; set; }

    private CrestronControlSystem Cs { get; }

    public void Setup()
    {
        // The hexadecimal string "03" parses to 3, the ID given to the cage.
        CenCi33 cagenumber3 = new CenCi33(Convert.ToUInt16("03", 16), this.Cs);
        C3ry16 relayCard1 = new C3ry16(1, cagenumber3);
        C3ry16 relayCard2 = new C3ry16(2, cagenumber3);
        C3ry16 relayCard3 = new C3ry16(3, cagenumber3);

        // The cards are registered before the cage that holds them.
        relayCard1.Register();
        relayCard2.Register();
        relayCard3.Register();
        cagenumber3.Register();

        // Only card 1 is wrapped in controllers, each added under its relay's number.
        foreach (Relay mr in relayCard1.RelayPorts.Values)
        {
            RelayController relayController = new RelayController(mr.ID.ToString(), mr);
            ProgramHelpers.Program.Relays.Add(mr.ID.ToString(), relayController);
        }
    }
}
