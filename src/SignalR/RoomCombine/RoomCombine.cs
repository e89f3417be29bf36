/*
 * Exposes room-combine wall control as SignalR hub methods, each of which looks up a combine by id
 * through ProgramHelpers.Program.GetRoomCombine and then reads or changes a wall's open state or
 * its config string. Every method catches all exceptions, logs them with the combine id and
 * arguments, and returns an Error CwsResponse carrying the exception message and stack trace, so a
 * failure never reaches the caller as a hub exception. Successful calls return a Success
 * CwsResponse whose Message is a list of anonymous objects holding the requested values. SetWall
 * and SetAllWallConfig notify the other connected clients, SetWallConfig notifies every client
 * including the caller, and the clear methods send no notification.
 */
using Microsoft.AspNetCore.SignalR;
using RenravioInterfaces;
using ElsaRen.Helpers;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElsaRen.SignalR.RoomCombine
{
    /// <summary>
    /// GetMetricLabel at the end of the class supplies the label that HubWithMetrics uses.
    /// </summary>
    public class RoomCombine : HubWithMetrics
    {
        /// <summary>
        /// The logger is built in a field initializer, so each hub instance that is constructed
        /// gets its own logger.
        /// </summary>
        private readonly Logger log = ProgramHelpers.Program.LogCreator.GenerateLogger("API-RoomCombineControl");

        public CwsResponse SyncStatus(string combineid)
        {
            try
            {
                var cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                var wallStatus = new Dictionary<int, bool>();
                var wallConfigStatus = new Dictionary<int, string>();

                // Walls are numbered from 1 up to and including MaxWalls, so with MaxWalls 3 the
                // loop reads walls 1, 2 and 3. If MaxWalls is 0 or less, both dictionaries stay
                // empty and Success is still returned.
                for (int i = 1; i <= cbn.MaxWalls; i++)
                {
                    wallStatus.Add(i, cbn.GetWallStatus(i));
                    wallConfigStatus.Add(i, cbn.GetWallConfigStatus(i));
                }         

                    // The two dictionaries go out as separate list entries, so clients read
                    // WallStatus from the first element and WallConfigStatus from the second.
                    return new CwsResponse()
                    {
                        Status = "Success",
                        Message = new List<object>() { new { WallStatus = wallStatus }, new { WallConfigStatus = wallConfigStatus } }
                    };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to sync room combine status {0}",combineid));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }            
        }

        public async Task<CwsResponse> SetAllWallConfig(string combineid, Dictionary<int,string> config)
        {
            try
            {
                var cbn = ProgramHelpers.Program.GetRoomCombine(combineid);

                // Walls are set in the config dictionary's enumeration order. If one SetWallConfig
                // throws, the walls set before it stay changed, and the error path skips both
                // GetStatus and the broadcast.
                foreach (var wall in config)
                {
                    cbn.SetWallConfig(wall.Key, wall.Value);                   
                }

                // GetStatus runs once after all walls are set and before the broadcast; its return
                // value is not used.
                cbn.GetStatus();
                // Clients.Others leaves out the calling connection, which learns of success only
                // from the returned response, whose Message list is empty.
                await Clients.Others.SendAsync("WallConfigAllChanged", combineid, cbn.GetAllWallConfigStatus());
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to sync room combine status {0}", combineid));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }

        public CwsResponse GetWallConfig(string combineid, int wall)
        {
            try
            {
                var cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                // Reads the config string of the one wall asked for; the wall number goes to the
                // combine unchecked.
                var wallConfigStatus = cbn.GetWallConfigStatus(wall);

                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallConfigStatus = wallConfigStatus } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to get wall config {0}, {1}", combineid, wall));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }
        
        public CwsResponse GetWallStatus(string combineid, int wall)
        {
            try
            {
                var cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                var wallStatus = cbn.GetWallStatus(wall);
                
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallStatus = wallStatus } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to get wall status {0}, {1}", combineid, wall));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }

        public async Task<CwsResponse> SetWall(string combineid, int wall, bool state)
        {
            try
            {
                // Unlike the other methods, this one types the combine as IAudioRoomCombine, the
                // interface that provides SetWall, GetWallStatus and GetStatus.
                IAudioRoomCombine cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                cbn.SetWall(wall, state);
                // The broadcast sends the wall's status as read right after SetWall, before
                // GetStatus runs, so listeners get the state from before that call.
                await Clients.Others.SendAsync("WallChanged", combineid, wall, cbn.GetWallStatus(wall));
                cbn.GetStatus();
                // The status in the response is read again after GetStatus, so it can differ from
                // the value that was broadcast.
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallStatus = cbn.GetWallStatus(wall) } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to set wall status {0}, {1}, {2}", combineid, wall, state));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }

        public async Task<CwsResponse> SetWallConfig(string combineid, int wall, string config)
        {
            try
            {
                IAudioRoomCombine cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                cbn.SetWallConfig(wall, config);
                // Clients.All also includes the caller, so the caller gets a WallConfigChanged
                // event as well as the returned response.
                await Clients.All.SendAsync("WallConfigChanged", combineid, wall, cbn.GetWallConfigStatus(wall));
                cbn.GetStatus();
                // The value returned under the WallStatus key is the wall's config status, read
                // after GetStatus.
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallStatus = cbn.GetWallConfigStatus(wall) } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to set wall config status {0}, {1}, {2}", combineid, wall, config));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }

        public CwsResponse ClearWallConfig(string combineid, int wall)
        {
            try
            {
                var cbn = ProgramHelpers.Program.GetRoomCombine(combineid);              
                // A wall's config is cleared by setting it to an empty string; this method does
                // not call GetStatus and sends no broadcast.
                cbn.SetWallConfig(wall, string.Empty);
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallStatus = cbn.GetWallConfigStatus(wall) } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                log.Error(ex, string.Format("Unable to clear wall config status {0}, {1}", combineid, wall));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }

        public CwsResponse ClearAllWallConfig(string combineid)
        {
            try
            {
                IAudioRoomCombine cbn = ProgramHelpers.Program.GetRoomCombine(combineid);
                var newconfig = new Dictionary<int, string>();
                // Each wall from 1 to MaxWalls is cleared and its config is read back right away,
                // so the returned map shows what the combine reports after each clear rather than
                // assuming it is empty.
                for (int i = 1; i <= cbn.MaxWalls; i++)
                {
                    cbn.SetWallConfig(i, string.Empty);
                    newconfig.Add(i, cbn.GetWallConfigStatus(i));
                }
                return new CwsResponse()
                {
                    Status = "Success",
                    Message = new List<object>() { new { WallConfigStatus = newconfig } }
                };
            }
            catch (Exception ex)
            {
                var status = "Error";
                var message = new List<object>() { new { ExceptionMessage = ex.Message }, new { ExceptionStack = ex.StackTrace } };
                // One log message covers a failure on any wall, and walls cleared before the
                // failing one stay cleared.
                log.Error(ex, string.Format("Unable to call wall config {0}", combineid));

                return new CwsResponse()
                {
                    Status = status,
                    Message = message
                };
            }
        }


        protected override string GetMetricLabel()
        {
            // The metric label is a fixed string for this hub.
            return "room_combine";
        }
    }
}
