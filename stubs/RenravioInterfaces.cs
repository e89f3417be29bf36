// Stand-in for RenravioInterfaces, the interfaces of the program loader that hosts this plug-in
// (system events, system information, logger factory) and the room-combine contract.
using System;
using System.Collections.Generic;
using Serilog.Core;

namespace RenravioInterfaces
{
    public interface ISystemEvents
    {
        event EventHandler SystemStoping;
        void AllowOtherAppsToRun();
    }

    public interface ISystemInformation
    {
        uint ApplicationNumber { get; }
        string IpAddressLocation { get; }
        string MacAddress { get; }
    }

    public interface ILogger
    {
        Logger GenerateLogger(string name);
    }

    public interface IAudioRoomCombine
    {
        int MaxWalls { get; }
        bool GetWallStatus(int wall);
        string GetWallConfigStatus(int wall);
        Dictionary<int, string> GetAllWallConfigStatus();
        void SetWall(int wall, bool state);
        void SetWallConfig(int wall, string config);
        void GetStatus();
    }
}
