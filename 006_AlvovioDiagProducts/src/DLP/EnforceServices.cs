/*
 * Builds the list of Enforce server service entries that the reporters and collectors check. The
 * List getter picks the list by platform. On a Linux file system it returns the five Linux
 * entries. Otherwise it copies the Windows base entries and, when the Enforce product version
 * recorded in the user database is 11 or later, appends one extra entry. On Windows, every read of
 * List opens the database for that version lookup.
 */
using Alvovio.Diag.Os;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.DLP
{
    class EnforceServices
    {
        /// <summary>
        /// The Linux branch returns the shared static list itself, so every caller gets the same
        /// instance. The Windows branch copies _BaseServices first, so adding the version-11 entry
        /// never changes the base field.
        /// </summary>
        internal List<ScService> List {
            get {
                if (Alvovio.Help.DataCollector.FileSys.FileUtils.IsLinuxFileSystem) {
                    return _LinuxServices;
                }
                var BaseServices = new List<ScService>(_BaseServices);
                if(IsVersion11Plus()) {
                    BaseServices.AddRange(_11PlusServices);
                }
                return BaseServices;
            }
        }
        /// <summary>
        /// Reads the version stored for the "Enforce" product and compares it with "11", both as
        /// product-type SdVersion values. A CompareTo result of zero or more counts as 11 or later.
        /// The database handle is disposed before the comparison runs.
        /// </summary>
        bool IsVersion11Plus()
        {
            SdVersion enforceVersion;
            using (var db = Help.Globals.UserSdb.Current.Sdb.OpenDb()) {
                enforceVersion = new SdVersion(SdVersion.Type.Product, SdProd.GetVersion(db, "Enforce"));
            }

            return enforceVersion.CompareTo(new SdVersion(SdVersion.Type.Product, "11")) >= 0;
        }

        readonly List<ScService> _BaseServices = new List<ScService>() {
            new ScService("OracleJobSchedulerPROTECT", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("OracleServicePROTECT", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("EvsalorIncidentPersister", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("EvsalorManager", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("EvsalorNotifier", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("EvsalorUpdate", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("EvsalorMonitorController", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
        };
        /// <summary>
        /// Appended after the base entries, so it comes last in the Windows list, and only when
        /// IsVersion11Plus is true.
        /// </summary>
        readonly List<ScService> _11PlusServices = new List<ScService>() {
            new ScService("OracleVssWriterPROTECT", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
        };


        /// <summary>
        /// Static, unlike the Windows lists, and handed out without copying. These service names
        /// contain spaces, unlike the Windows names.
        /// </summary>
        static readonly List<ScService> _LinuxServices = new List<ScService>() {
            new ScService("Evsalor Incident Persister", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("Evsalor Manager", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("Evsalor Monitor Controller", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("Evsalor Notifier", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
            new ScService("Evsalor Update", ScService.StartMode.Automatic, RptServices.StatusOk, true, true, true, null),
        };
    }
}
