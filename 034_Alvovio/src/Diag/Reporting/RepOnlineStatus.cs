using System;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// online / offline status of reputation scan.
    /// </summary>
    /// <remarks>
    /// string is lowercased and prepended with 'RepSts' for writing also; this should be the localize string used 
    /// in XML file; the tag should not be localized. Ie, It's "RepSts" + Enum.ToString().ToLower()
    /// </remarks>
    public enum RepOnlineStatus
    {
        Online,
        Offline,
        OnlineUpdate,
        // SmrScanLP: whether the reputation service answered.
        Checked = Online,
        NotChecked = Offline,
    }

}
