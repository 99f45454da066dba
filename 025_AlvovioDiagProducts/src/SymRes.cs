using System;
using System.Linq;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The names the EV scans give their progress text, their view paths and the flow documents
    /// of their views: each name is the language key (NAME_LT) or the embedded resource it stands for.
    /// </summary>
    public static class SymRes
    {
        public static class StAlvovioEVTasks
        {
            public const string ScFSAScan = "ScFSAScan";
            public const string ScIMAPScan = "ScIMAPScan";
            public const string ScIndexingScan = "ScIndexingScan";
            public const string ScPSTScan = "ScPSTScan";
            public const string ScSPScan = "ScSPScan";

            public static string Get(string name) { return name + "_LT"; }
        }

        public static class Logs
        {
            public const string ScMSMQScan = "ScMSMQScan";

            public static string Get(string name) { return name + "_LT"; }
        }

        /// <summary>A view path under DataByApplication_LT, one language key a level.</summary>
        public static class DataByApplication
        {
            public const string Alvovio = "Alvovio";
            public const string EVAlvovio = "EV";
            public const string FSAArchiving = "FSAArchiving";
            public const string FSATargets = "FSATargets";
            public const string SPArchiving = "SPArchiving";
            public const string SPTargets = "SPTargets";

            public static string Get(params string[] names)
            {
                return string.Join("\\", new[] { "DataByApplication" }.Concat(names).Select(n => n + "_LT").ToArray());
            }
        }

        /// <summary>The flow documents of the views, embedded as Alvovio.Diag.Products.ViewDocs.NAME.xaml.</summary>
        public static class DbDailViews
        {
            public static class Docs
            {
                public const string DominoMbxPolicy = "DominoMbxPolicy";
                public const string ExchMbxPolicy = "ExchMbxPolicy";
            }

            public static string Get(string name) { return "Alvovio.Diag.Products.ViewDocs." + name + ".xaml"; }
        }
    }
}
