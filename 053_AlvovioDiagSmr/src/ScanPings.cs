using System;
using System.Collections.Generic;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Ping sent when a threat scan starts, with the scan's settings; the constructor sends it.
    /// </summary>
    public class PingStart : Ping
    {
        public PingStart(object type, string scanGuid, params KeyValuePair<string, object>[] settings)
        {
            Module = "Scan_Start";
            ParameterList.Add(new Parameter("Type", type.ToString()));
            ParameterList.Add(new Parameter("Scan_Id", scanGuid));
            foreach (var setting in settings)
                ParameterList.Add(new Parameter(setting.Key, Convert.ToString(setting.Value)));
            Send();
        }
    }

    /// <summary>
    /// Ping sent when a threat scan ends; Error carries the status name. The constructor sends it.
    /// </summary>
    public class PingStop : Ping
    {
        public enum StatusType
        {
            None,
            Cancelled,
            Failed,
        }

        public PingStop(string activity, string scanGuid, StatusType status, double seconds)
        {
            Module = "Scan_Stop";
            Error = status.ToString();
            ParameterList.Add(new Parameter("Activity", activity));
            ParameterList.Add(new Parameter("Scan_Id", scanGuid));
            ParameterList.Add(new Parameter("Seconds", seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            Send();
        }
    }
}
