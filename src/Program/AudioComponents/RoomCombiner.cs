/*
 * Exposes a QSC room combiner as IAudioRoomCombine, passing wall reads and writes straight through
 * to the component. When a wall changes, it pushes the change to every client of the RoomCombine
 * SignalR hub, tagged with this combiner's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Microsoft.AspNetCore.SignalR;
using QSCDriver.Component;
using ElsaRen.Helpers;
using ElsaRen.SignalR.RoomCombine;
using RenravioInterfaces;

namespace ElsaRen.Program.AudioComponents
{
    public class RoomCombiner : QscCombiner, IAudioRoomCombine
    {
        public RoomCombiner(RoomCombinerComponent cbnr) : base(cbnr)
        {
            cbnr.WallChanged += CbnrOnWallChanged;
        }

        public int MaxWalls => RoomCombiner.MaxWalls;

        public bool GetWallStatus(int wall) => RoomCombiner.GetWallStatus(wall);

        public string GetWallConfigStatus(int wall) => RoomCombiner.GetWallConfig(wall);

        /// <summary>
        /// Walls are numbered from 1, so with MaxWalls of 3 the keys are 1, 2 and 3.
        /// </summary>
        public Dictionary<int, string> GetAllWallConfigStatus() => Enumerable.Range(1, MaxWalls).ToDictionary(w => w, GetWallConfigStatus);

        public void SetWall(int wall, bool state) => RoomCombiner.SetWall(wall, state);

        public void SetWallConfig(int wall, string config) => RoomCombiner.SetWallConfig(wall, config);

        public void GetStatus() => RoomCombiner.Poll();

        private void CbnrOnWallChanged(object sender, QSCDriver.Helpers.GenericEventArgs e)
        {
            ProgramHelpers.RunInHubContext<RoomCombine>(context =>
            {
                // SValue must split on dots into at least three parts, or indexing throws: part 1
                // is the wall number, and part 2 selects the message. For parts a, 2, open,
                // clients get WallStatusChanged with Id, "2" and the status of wall 2.
                var value  = e.SValue.Split('.');
                
                // The two checks are independent, so a part containing both "config" and "open"
                // sends both messages.
                if (value[2].Contains("config")) context.Clients.All.SendAsync("WallConfigChanged", Id, value[1]);

                if (value[2].Contains("open")) context.Clients.All.SendAsync("WallStatusChanged", Id, value[1], RoomCombiner.GetWallStatus(Convert.ToInt32(value[1])));

            });
        }
    }
}
