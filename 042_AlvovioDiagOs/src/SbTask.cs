/*
 * Task status codes, task setting flags and well-known group SIDs. The status values 0–4 and the
 * 101–105 block are separate ranges in one enum. StTaskFlags splits into version-1 bits from 0x1
 * to 0x2000 and version-2 bits from 0x1000000 up.
 */
using System;

namespace Alvovio.Diag.Os
{
    public enum StTaskStatus : int
    {
        Unknown = 0,
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4,
        Stopped = 101,
        NotRunYet = 102,
        NoMoreRuns = 103,
        NoValidTriggers = 104,
        NotScheduled = 105
    }

    [Flags]
    public enum StTaskFlags : uint
    {
        None                            = 0,
        /// <summary>
        /// 16375 is 0x3FF7, the OR of the thirteen version-1 flags below (0x7 | 0xF0 | 0xF00 |
        /// 0x3000), so it holds none of the version-2 bits.
        /// </summary>
        AllVersion1Flags                = 16375,
        Interactive                     = 0x1,
        DeleteWhenDone                  = 0x2,
        Disabled                        = 0x4,
        RunOnlyIfIdle                   = 0x10,
        StopOnIdleEnd                   = 0x20,
        DisallowStartIfOnBatteries      = 0x40,
        StopIfGoingOnBatteries          = 0x80,
        RunOnlyIfDocked                 = 0x100,
        Hidden                          = 0x200,
        RunOnlyIfNetworkAvailable       = 0x400,
        RestartOnIdle                   = 0x800,
        WakeToRun                       = 0x1000,
        RunOnlyIfLoggedOn               = 0x2000,
        //Version 2 Flags
        AllowDemandStart                = 0x1000000,
        AllowHardTerminate              = 0x2000000,
        StartWhenAvailable              = 0x4000000,
        DisallowStartOnRemoteAppSession = 0x10000000,
        UseUnifiedSchedulingEngine      = 0x20000000
    }

    public static class WellKnownSIDs
    {
        public static class Group
        {
            public const string BuiltinAdministrators = "S-1-5-32-544";
            public const string BuiltinUsers = "S-1-5-32-545";
        }
    }
}
