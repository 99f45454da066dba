using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    /// <summary>
    /// Typed list wrapper for licensing records.
    /// </summary>
    public class LicensingStatusList : IJsonList<LicensingStatus>
    {
        public List<LicensingStatus> List { get; set; }
    }
}
