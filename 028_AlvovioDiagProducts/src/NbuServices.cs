/*
 * Holds fixed catalogs of service names in two forms: plain NbuService lists grouped as master
 * basic, master optional and media, and ScService lists that add per-service settings to the same
 * names. Every property builds and returns a new list on each read, so there is no shared state
 * and a caller can change what it gets without affecting later reads. ForThisSystem picks one
 * ScService list from what MasterServer and MediaServer report as installed, and RHC_NbuServices
 * passes that list to its RptServices base. Each ScService list repeats the names of an NbuService
 * group in the same order, so keeping the two in step means editing both.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Newtonsoft.Json.Linq;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// All members are static properties and the class has no fields, so every read rebuilds its
    /// list from the string literals below.
    /// </summary>
    class NbuServices
    {
        /// <summary>
        /// Joins the three groups in the order master basic, master optional, media, giving 23 + 12
        /// + 7 = 42 entries. All seven media names are also in the master basic group, so each of
        /// those seven names occurs twice in the result, and anything that counts or keys by name
        /// sees them two times.
        /// </summary>
        internal static List<NbuService> AllNbu
        {
            get
            {
                // A fresh list, so appending the groups here never alters what the group
                // properties return later.
                List<NbuService> nbuServices = new List<NbuService>();
                // Each AddRange reads a property that builds its own new list, so every read of
                // AllNbu runs all three group getters.
                nbuServices.AddRange(NbuMasterBasic);
                nbuServices.AddRange(NbuMasterOptional);
                // Appended last, so the repeated media names come after their first copies from
                // the basic group.
                nbuServices.AddRange(NbuMedia);

                return nbuServices;
            }
        }

        /// <summary>
        /// The 23 names for the master server's basic set, in the order that
        /// Nbu75BasicForThisSystem repeats line for line.
        /// </summary>
        internal static List<NbuService> NbuMasterBasic
        {
            get
            {
                // Built on each read; the literals are the only source of these names, and
                // ForThisSystem does not read this list.
                List<NbuService> nbuServices = new List<NbuService>();
                nbuServices.Add(new NbuService("NetBackup Agent Request Server"));
                nbuServices.Add(new NbuService("NetBackup Audit Manager"));
                nbuServices.Add(new NbuService("NetBackup Client Service"));
                nbuServices.Add(new NbuService("NetBackup CloudStore Service Container"));
                nbuServices.Add(new NbuService("NetBackup Compatibility Service"));
                nbuServices.Add(new NbuService("NetBackup Database Manager"));
                nbuServices.Add(new NbuService("NetBackup Enterprise Media Manager"));
                nbuServices.Add(new NbuService("NetBackup Event Manager"));
                nbuServices.Add(new NbuService("NetBackup Indexing Manager"));
                nbuServices.Add(new NbuService("NetBackup Job Manager"));
                nbuServices.Add(new NbuService("NetBackup Legacy Client Service"));
                nbuServices.Add(new NbuService("NetBackup Legacy Network Service"));
                nbuServices.Add(new NbuService("NetBackup Policy Execution Manager"));
                // Passed exactly as spelled, including case and underscores, like every other name
                // here, so a lookup by these strings depends on this spelling.
                nbuServices.Add(new NbuService("SQLANYs_VERITAS_NB"));
                nbuServices.Add(new NbuService("NetBackup Remote Manager and Monitor Service"));
                nbuServices.Add(new NbuService("NetBackup Request Daemon"));
                nbuServices.Add(new NbuService("NetBackup Resource Broker"));
                nbuServices.Add(new NbuService("NetBackup Service Layer"));
                nbuServices.Add(new NbuService("NetBackup Service Monitor"));
                nbuServices.Add(new NbuService("NetBackup Storage Lifecycle Manager"));
                nbuServices.Add(new NbuService("NetBackup Vault Manager"));
                nbuServices.Add(new NbuService("NetBackup Volume Manager"));
                // Last entry of the basic group; Nbu75MasterAllForThisSystem also places this name
                // at position 23, just before the optional names start.
                nbuServices.Add(new NbuService("VRTSpbx"));
                return nbuServices;
            }
        }

        /// <summary>
        /// Twelve further master-side names. None of them is in NbuMasterBasic or NbuMedia, so this
        /// group adds no duplicates to AllNbu. Nbu75MasterAllForThisSystem appends the same names,
        /// in this order, after the basic ones.
        /// </summary>
        internal static List<NbuService> NbuMasterOptional
        {
            get
            {
                // Same order as positions 24 to 35 of Nbu75MasterAllForThisSystem, from nbatd
                // through the SAN Client entry.
                List<NbuService> nbuServices = new List<NbuService>();
                nbuServices.Add(new NbuService("nbatd"));
                nbuServices.Add(new NbuService("nbazd"));
                nbuServices.Add(new NbuService("BMR Boot Service"));
                nbuServices.Add(new NbuService("BMR Master Service"));
                nbuServices.Add(new NbuService("NetBackup BMR MTFTP Service"));
                nbuServices.Add(new NbuService("NetBackup BMR PXE Service"));
                nbuServices.Add(new NbuService("spoold"));
                nbuServices.Add(new NbuService("spad"));
                nbuServices.Add(new NbuService("NetBackup Device Manager"));
                nbuServices.Add(new NbuService("NetBackup Key Management Service"));
                nbuServices.Add(new NbuService("NetBackup Proxy Service"));
                nbuServices.Add(new NbuService("NetBackup SAN Client Fibre Transport Service"));
                return nbuServices;
            }
        }

        /// <summary>
        /// Seven names, each also in NbuMasterBasic. The order here differs from that group: Legacy
        /// Client Service comes after Volume Manager instead of before Service Layer.
        /// Nbu75MediaForThisSystem follows this media order.
        /// </summary>
        internal static List<NbuService> NbuMedia
        {
            get
            {
                // Built fresh per read, like the other groups, so AllNbu gets its own copies of
                // these seven entries.
                List<NbuService> nbuServices = new List<NbuService>();
                nbuServices.Add(new NbuService("NetBackup Client Service"));
                nbuServices.Add(new NbuService("NetBackup Compatibility Service"));
                nbuServices.Add(new NbuService("NetBackup Service Layer"));
                nbuServices.Add(new NbuService("NetBackup Service Monitor"));
                nbuServices.Add(new NbuService("NetBackup Volume Manager"));
                nbuServices.Add(new NbuService("NetBackup Legacy Client Service"));
                nbuServices.Add(new NbuService("VRTSpbx"));
                return nbuServices;
            }
        }

        /// <summary>
        /// Chooses the expected-service list from the installed role, checking master before media
        /// and then falling back. Examples: master basic Installed gives the 23 entries of
        /// Nbu75BasicForThisSystem, even when the media product is also Installed; only media
        /// Installed gives 7 entries; neither Installed gives all 35 master entries.
        /// </summary>
        internal static List<ScService> ForThisSystem
        {
            get
            {
                // Only the exact value ProductStatus.Installed counts. Any other status moves on
                // to the media check, and then to the fallback.
                if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
                    return Nbu75BasicForThisSystem;

                else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
                    return Nbu75MediaForThisSystem;

                // Reached when neither basic product reports Installed. The widest list is
                // returned, basic plus optional names, not an empty one, so the report still has
                // services to check.
                return Nbu75MasterAllForThisSystem;
            }
        }

        /// <summary>
        /// ScService form of NbuMasterBasic, with the same 23 names in the same order. Every entry
        /// gets identical arguments after the name, so the entries differ only by name.
        /// </summary>
        private static List<ScService> Nbu75BasicForThisSystem
        {
            get
            {
                // A new list per read, so a report holding one result never sees entries added to
                // another.
                List<ScService> nbuServices = new List<ScService>();
                // One array per getter call, holding the single group id 0. The same array
                // reference is passed to every ScService in this list.
                int[] groupIds = { 0 };
                // Apart from the name, each argument on this line (Automatic start mode, groupIds,
                // false, true, optional true, condition null) is the same on every line of all
                // three ScService lists, so changing one service's settings means editing only its
                // own line.
                nbuServices.Add(new ScService("NetBackup Agent Request Server"                , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Audit Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Client Service"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup CloudStore Service Container"        , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Compatibility Service"               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Database Manager"                    , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Enterprise Media Manager"            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Event Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Indexing Manager"                    , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Job Manager"                         , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Legacy Client Service"               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Legacy Network Service"              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Policy Execution Manager"            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                // The same literal as in NbuMasterBasic; the two spellings have to stay identical
                // for the paired lists to name the same service.
                nbuServices.Add(new ScService("SQLANYs_VERITAS_NB"                            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Remote Manager and Monitor Service"  , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Request Daemon"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Resource Broker"                     , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Layer"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Monitor"                     , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Storage Lifecycle Manager"           , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Vault Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Volume Manager"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("VRTSpbx"                                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                // Returns 23 entries, the count a master-only host gets from ForThisSystem.
                return nbuServices;
            }
        }

        /// <summary>
        /// Fallback of ForThisSystem when neither role reports Installed: the 23 lines of
        /// Nbu75BasicForThisSystem followed by the 12 names of NbuMasterOptional, 35 entries in
        /// all, each with the same settings.
        /// </summary>
        private static List<ScService> Nbu75MasterAllForThisSystem
        {
            get
            {
                List<ScService> nbuServices = new List<ScService>();
                // As in the other ScService getters, a single array with group id 0 is shared by
                // all 35 entries built in this call.
                int[] groupIds = { 0 };
                // Lines from here through VRTSpbx repeat Nbu75BasicForThisSystem exactly. A change
                // to a basic entry has to be made in both getters.
                nbuServices.Add(new ScService("NetBackup Agent Request Server"                , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Audit Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Client Service"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup CloudStore Service Container"        , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Compatibility Service"               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Database Manager"                    , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Enterprise Media Manager"            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Event Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Indexing Manager"                    , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Job Manager"                         , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Legacy Client Service"               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Legacy Network Service"              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Policy Execution Manager"            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("SQLANYs_VERITAS_NB"                            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Remote Manager and Monitor Service"  , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Request Daemon"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Resource Broker"                     , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Layer"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Monitor"                     , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Storage Lifecycle Manager"           , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Vault Manager"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Volume Manager"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("VRTSpbx"                                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                // From here on, the entries match NbuMasterOptional in order. They still use
                // Automatic start mode and optional true, the same as the basic part above.
                nbuServices.Add(new ScService("nbatd"                                         , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("nbazd"                                         , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("BMR Boot Service"                              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("BMR Master Service"                            , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup BMR MTFTP Service"                   , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup BMR PXE Service"                     , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("spoold"                                        , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("spad"                                          , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Device Manager"                      , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Key Management Service"              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Proxy Service"                       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup SAN Client Fibre Transport Service"  , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                // Returns 35 entries, 23 basic plus 12 optional.
                return nbuServices;
            }
        }

        /// <summary>
        /// ScService form of NbuMedia, with the same seven names in the same order. ForThisSystem
        /// returns it when the media basic product is Installed and the master basic product is
        /// not.
        /// </summary>
        private static List<ScService> Nbu75MediaForThisSystem
        {
            get
            {
                List<ScService> nbuServices = new List<ScService>();
                // Its own array with group id 0, shared only by the seven entries built in this
                // call.
                int[] groupIds = { 0 };
                nbuServices.Add(new ScService("NetBackup Client Service"              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Compatibility Service"       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Layer"               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Service Monitor"             , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Volume Manager"              , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("NetBackup Legacy Client Service"       , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                nbuServices.Add(new ScService("VRTSpbx"                               , ScService.StartMode.Automatic   , groupIds   , false, true, /*optional*/ true, /*condition*/ null));
                // Returns 7 entries. Each name here is also in both master ScService lists.
                return nbuServices;
            }
        }
    }
}
