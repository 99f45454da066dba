/*
 * Groups operating-system enums inside SdOs, which has no other members, so other code names them
 * as SdOs.OsType and the like.
 */
namespace Alvovio.Diag.Framework
{
    public class SdOs
    {
        #region enums

        public enum OsArchitecture
        {
            /// <summary>
            /// Each value equals its bit width, so casting to int gives 32 or 64.
            /// </summary>
            Win32 = 32,
            Win64 = 64
        }

        public enum OsPlatformType
        {
            Workstation,
            Server
        }

        public enum OsType
        {
            /// <summary>
            /// Unknown is zero and the default; values rise in declared order up to 18, and OsX
            /// sits apart at 100.
            /// </summary>
            Unknown,
            Win95,
            Win98,
            Win98SE,
            WinMe,
            NT351,
            NT40,
            NT2000,
            WinXP,
            Win2003,
            Win2003R2,
            WinVista,
            Win2008,
            Win7,
            Win2008R2,
            Win8Client,
            Win2012,
            Win81,
            Win2012R2,
            OsX = 100
        }

        public enum EditionType
        {
            Business,
            Core,
            DataCenter,
            Embedded,
            Enterprise,
            Home,
            HomeBasic,
            HomePremium,
            Professional,
            Standard,
            Starter,
            Storage,
            Ultimate,
            Web
        }

        #endregion
    }
}
