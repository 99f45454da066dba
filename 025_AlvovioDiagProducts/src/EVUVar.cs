using System;
using System.DirectoryServices;
using System.Web;

using Alvovio.Diag.Os;
using Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    internal struct DomServerInfo
    {
        /// <summary>
        /// Kept together as one set of values for one connection; Password is stored here as plain
        /// text.
        /// </summary>
        public string Server;
        public string User;
        public string Password;
    };

    public enum EVVersionType
    {
        /// <summary>
        /// Entries go in release order, so code that compares values with &lt; or &gt; depends on
        /// this order; new versions must be added at the end.
        /// </summary>
        Unknown,
        EV8,
        EV8_SP1,
        EV8_SP2,
        EV8_SP3,
        EV8_SP4,
        EV8_SP5,
        EV9,
        EV9_SP1,
        EV9_SP2,
        EV9_SP3,
        EV9_SP4,
        EV9_SP5,
        EV10,
        EV10_SP1,
        EV10_SP2,
        EV10_SP3,
        EV10_SP4,
        EV10_SP5,
        EV11,
        // releases after EV11, in release order
        EV12, EV13,
        // names the reports compare with (v7: the releases before EV8, which read as Unknown)
        v7 = Unknown, ExVault80 = EV8, EV90 = EV9, Ev90 = EV9, Version10 = EV10, EV10_0 = EV10, v12 = EV12, EV12_0 = EV12,
        EV_9_0 = EV9, // the Exchange targets document (018) checks EV 9 and later with it
    };

    /// <summary>
    /// Types can be combined, for example ExchangeArch | FSAArch = 3; each new member needs the
    /// next free power of two.
    /// </summary>
    [Flags]
    public enum EVArchiveType
    {
        ExchangeArch = 1,
        FSAArch = 2,
        LotusArch = 4,
        SharePointArch = 8,
        PSTFileArch = 16,
        Indexing = 32,
        IMAP = 64,
        // the names the EV support page (018) sets its default areas with
        Exch = ExchangeArch, FSA = FSAArch, Lotus = LotusArch, SharePoint = SharePointArch, PST = PSTFileArch
    };

    /// <summary>The product variables the EV product and its collectors share.</summary>
    public static class EVAgent
    {
        /// <summary>The EVArchiveType flags of the archiving the server does.</summary>
        public const string EVARCHIVETYPE = "EVArchiveType";
    }

    /// <summary>The product short name the Domino policy collectors file their values under.</summary>
    public static class GlobalNames
    {
        public const string EV = Products.EV.ProductShortName;
    }

    internal enum TimePeriodUnits
    {
        Days,
        Weeks,
        Months,
        Years
    }
}
