using System;
using System.Text.RegularExpressions;
using Alvovio.Diag.Database;
using static Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// The system's OS values as a ping reports them; ServicePackI is the first number in
    /// ServicePack, 0 without one.
    /// </summary>
    public class SdSystemReporting : ISdSystem
    {
        public PlatformID Platform { get; set; }
        public string ServicePack { get; set; }
        public int ServicePackI
        {
            get
            {
                var match = Regex.Match(ServicePack ?? "", @"\d+");
                return match.Success ? int.Parse(match.Value) : 0;
            }
        }
        public OsPlatformType PlatformType { get; set; }
        public OsType OsType { get; set; }
        public string Name { get; set; }
        public OsArchitecture Architecture { get; set; }
    }
}
