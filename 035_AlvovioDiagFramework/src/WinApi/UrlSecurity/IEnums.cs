/*
 * Enums for URL security calls: credential-use policy codes, URL action codes, zone numbers, and
 * where zone settings are read from in the registry. The alias members reuse existing values, so
 * two names share one number and ToString may show either name.
 */
namespace Alvovio.Diag.Framework.WinApi.UrlSecurity
{
    using System;

    public enum CredentailUse : UInt32
    {
        SilentLogon = 0x00000000,
        MustPromptUser = 0x00010000,
        ConditionalPrompt = 0x00020000,
        AnonymousOnly = 0x00030000,
        // the names the EV trusted sites collector gives the logon settings
        UrlPolicyAllow = SilentLogon, UrlPolicyDisallow = MustPromptUser, UrlPolicyAutologonOnlyinIntranetZone = ConditionalPrompt, UrlPolicyAutologonWithNoUserName = AnonymousOnly,
    }
    public enum UrlAction : int
    {
        ActiveXScriptletRun = 0x00001209,
        DownloadUnsignedActiveX = 0x00001004,
        CredentialsUse = 0x00001A00
    }
    public enum UrlZone : uint
    {
        LocalMachine = 0,
        Intranet = 1,
        Trusted = 2,
        Internet = 3,
        Untrusted = 4,
        /// <summary>
        /// PredefinedMax, UserMin and UserMax are range bounds rather than zones; user-defined zone
        /// numbers fall between 1000 and 10000.
        /// </summary>
        PredefinedMax = 999,
        UserMin = 1000,
        UserMax = 10000,
        // the EV trusted sites collector's name
        UrlzoneIntranet = Intranet,
    }
    public enum UrlZoneReg : int
    {
        Default = 0,
        LocalMachineKey = 1,
        CurrentUserKey = 2
    }
}
