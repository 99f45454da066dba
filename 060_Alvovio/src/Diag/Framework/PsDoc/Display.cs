using System;

namespace Alvovio.Diag.Framework.PsDoc
{
    /// <summary>
    /// Where an element is shown: the flow document in the program's pages, the Word document, or
    /// the BCS Premiere Word document. A context passed to IsWordDoc names the document being made;
    /// a merge page reloads its document as Detectors (the DLP detectors).
    /// </summary>
    [Flags]
    public enum Display
    {
        None = 0,
        FlowDocument = 0x1,
        Page = FlowDocument,
        WordDoc = 0x2,
        DxDiag = WordDoc,
        BCSPremierePage = 0x4,
        Detectors = BCSPremierePage,
        Word = WordDoc | BCSPremierePage,
        Appendix = WordDoc | BCSPremierePage,
        All = FlowDocument | WordDoc | BCSPremierePage,
        DEFAULT = All,
        // Syvenor's ping report: no report, only the ping
        SendNothing = None
    }
}

namespace Alvovio.Diag.Framework
{
    using Alvovio.Diag.Framework.PsDoc;

    public static class DisplayExtensions
    {
        public static bool IsFlowDoc(this Display display)
        {
            return (display & Display.FlowDocument) != 0;
        }

        public static bool IsWordDoc(this Display display)
        {
            return (display & Display.Word) != 0;
        }

        /// <summary>
        /// True when the element is shown in the Word document made for the context.
        /// </summary>
        public static bool IsWordDoc(this Display display, Display context)
        {
            return (display & context & Display.Word) != 0;
        }

        public static bool IsWordDocBCSPremiere(this Display display)
        {
            return (display & Display.BCSPremierePage) != 0;
        }

        /// <summary>
        /// The proactive-service type named in the score ping.
        /// </summary>
        public static string ToCanonicalString(this Display context)
        {
            if (context.IsWordDocBCSPremiere()) return "BcsPremier";
            if (context.IsWordDoc()) return "WordDoc";
            return "ProtectionOverview";
        }
    }
}
