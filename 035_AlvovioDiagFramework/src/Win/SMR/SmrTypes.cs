using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Alvovio.Diag.Framework.Win.SMR
{
    // Numbers the native engine (SMRDll.dll) gives or takes. Known: the HRESULTs S_Ok, S_False and
    // E_NoInterface, and ProxyType's WinHTTP access types. Nothing in the code gives the others: the
    // remaining SmrReturnCode values and SmrStatusCode, SmrAction, SmrReason, ProgramDisposition,
    // ItemType, RecommendedAction, SideEffectType, RootkitDetectionMode and NetworkResiliencyEffort
    // are numbered in the order the code names them, to be set from the engine's own header.
    /// <summary>
    /// Result of an engine call, an HRESULT: success codes are zero or positive, failures negative.
    /// </summary>
    public enum SmrReturnCode : int
    {
        S_Ok = 0,
        S_False = 1,
        S_Updated = 2,
        S_RebootRequired = 3,
        S_SomeUnsuccessful = 4,
        E_NoInterface = unchecked((int)0x80004002),
        E_DownloadError = unchecked((int)0x80040201),
    }

    public static class SmrReturnCodeExtension
    {
        /// <summary>Throw an SmrException carrying the code if it is a failure; return it otherwise.</summary>
        public static SmrReturnCode Check(this SmrReturnCode code)
        {
            if ((int)code < 0)
                throw new SmrException("SMR call failed: " + code, (int)code);
            return code;
        }
    }

    /// <summary>A failed engine call; Code is its HRESULT (SmrScanBase waits on while it is a timeout).</summary>
    public class SmrException : COMException
    {
        public SmrException(string message, int code) : base(message, code) { }

        public int Code { get { return ErrorCode; } }
    }

    public static class SmrLibExtension
    {
        /// <summary>Length in bytes of a hash made with the algorithm.</summary>
        public static int HashSize(this HashAlgorithm algorithm)
        {
            return algorithm == HashAlgorithm.MD5 ? 16 : 32;
        }

        public static int HashSize(this DigestAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case DigestAlgorithm.MD5: return 16;
                case DigestAlgorithm.SHA1: return 20;
                case DigestAlgorithm.SHA256: return 32;
                default: return 4; // CRC32, x65599
            }
        }
    }

    /// <summary>Progress reported by the engine through the progress callback.</summary>
    public enum SmrStatusCode : int
    {
        mSTART = 0,
        mSCAN_FILE,
        mGATHER,
        mDETAIL,
        M_DELETA_OPEN,
        M_DELETA_SAVE,
        mREP_BAD_RESPOND,
        mREP_CREATE_FILE_FAIL,
        Passed,
        Aborting,
        GatheringLoadPoints,
        ExaminingLoadPoint,
        LoadPointError,
        EvaluatingFile,
        EvaluatingInfectedFile,
        CantRepairVirusOrSpyware,
        PreparingRootkitScan,
        FinishedPreparingRootkitScan,
        ProcessingData,
        RepInfoNotAvailable,
        RepServerNotAvailable,
        SubmittingData,
        FinishedSubmittingData,
        SubmittingItem,
        FinishedSubmittingItem,
        RemovingItem,
        FinishedRemovingItem,
        CannotRemoveItem,
        CannotSaveItem,
        RestoreItemStart,
        RestoreItemComplete,
        CannotRestoreItem,
    }

    /// <summary>What the engine is to do with a program.</summary>
    public enum SmrAction : int
    {
        None = 0,
        NONE = None,
        Remove,
        SaveUndoInfo,
        Undo,
        Restore,
        RESTORE = Restore,
        Uninstall,
    }

    /// <summary>Why the engine judged a program as it did; stored by name in the session database.</summary>
    public enum SmrReason : int
    {
        ReasonUnsure = 0,
        ReasonExternal,
        ReasonSigned,
        ReasonNotSuspicious,
        ReasonName,
        ReasonHidden,
        ReasonContent,
        ReasonReputation,
        AddedBySmr,
        AppRep,
        SmrReasonUnsure = ReasonUnsure,
        SmrReasonExternal = ReasonExternal,
        SmrReasonSigned = ReasonSigned,
        SmrReasonNotSuspicious = ReasonNotSuspicious,
        SmrReasonName = ReasonName,
        SmrReasonHidden = ReasonHidden,
        SmrReasonContent = ReasonContent,
        SmrReasonReputation = ReasonReputation,
    }

    /// <summary>The engine's verdict on a program.</summary>
    public enum ProgramDisposition : int
    {
        Good = 0,
        GoodSmr,
        Bad,
        Not_Known_Good,
        Not_Known_Bad,
        NotSuspiciousButCanRemove,
        UnwantedSmr,
        UnwantedSmrCannotRemove,
        CantRemove,
        NonRemovable,
        AvsCheck,
        AvcCallFamily,
    }

    /// <summary>Kind of an item held in an engine collection.</summary>
    public enum ItemType : int
    {
        None = 0,
        Bool,
        Int,
        Long,
        Interface,
    }

    public enum RecommendedAction : int
    {
        None = 0,
        Remove,
    }

    public enum SideEffectType : int
    {
        BootCode = 0,
        BootKey,
        BootValue,
    }

    public enum RootkitDetectionMode : int
    {
        Enabled = 1,
        RootkitDetectionModeDetect = Enabled,
        RootkitDetectionModeRemove,
        UseRootkitResults,
    }

    public enum NetworkResiliencyEffort : int
    {
        Normal = 0,
    }

    /// <summary>Proxy access types, with the values of the WinHTTP access-type constants.</summary>
    public enum ProxyType : uint
    {
        Explicit = 3,  // WINHTTP_ACCESS_TYPE_NAMED_PROXY
        AutoDetect = 4, // WINHTTP_ACCESS_TYPE_AUTOMATIC_PROXY
    }

    /// <summary>WINHTTP_PROXY_INFO</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WinHttpProxyInfo
    {
        public uint dwAccessType;
        public string lpszProxy;
        public string lpszProxyBypass;
    }
}
