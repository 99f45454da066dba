using System.Collections.Generic;
using System.Globalization;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A telemetry ping of this run (product, version, machine and session from PingSingleton).
    /// Send posts it in the background; a ping that fails is kept by EnttTelemetry for a retry.
    /// </summary>
    public class Ping : IPing
    {
        public Ping()
        {
            ParameterList = new List<Parameter>();
            ReplaceFirstOccurrence = true;
        }

        public string Language { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; } }
        public string MachineId { get { return PingSingleton.Current.MachineId; } }
        public string SessionId { get { return PingSingleton.Current.SessionId; } }
        public string Version { get { return PingSingleton.Current.Version; } }
        public string Product { get { return PingSingleton.Current.Product; } }

        /// <summary>
        /// Number of pings this session has sent; the session database keeps it across a reboot.
        /// </summary>
        public static int PingSeq { get; set; }

        public string Error { get; set; }
        public string Module { get; set; }
        public List<Parameter> ParameterList { get; set; }
        public bool ReplaceFirstOccurrence { get; set; }

        /// <summary>
        /// Posts over https instead of http.
        /// </summary>
        public bool UseHttps { get; set; }

        public virtual void Send()
        {
            Create(this).postTelemetry(UseHttps);
        }

        /// <summary>
        /// The telemetry request a ping's fields make (Send posts it; a knowledge-link click asks it
        /// for its address).
        /// </summary>
        public static EnttTelemetry Create(IPing ping)
        {
            var telemetry = new EnttTelemetry(ping.Product, ping.Version, ping.Error, ping.Module, null, ping.Language);
            telemetry.addExtendedParameter("machine_id", ping.MachineId);
            telemetry.addExtendedParameter("session_id", ping.SessionId);
            telemetry.addExtendedParameter("ping_seq", (++PingSeq).ToString());
            foreach (Parameter parameter in ping.ParameterList)
                telemetry.addExtendedParameter(parameter.Name, parameter.Value, ping.ReplaceFirstOccurrence);
            return telemetry;
        }
    }
}
