using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collector that copies the remaining directory tables; it reuses the progress text of
    /// ScVaultStoreScan.
    /// </summary>
    [Serializable]
    public class ScVaultStoreExtendedScan : Collector
    {
        /// <summary>
        /// Gets a user friendly message of the operation being performed.
        /// </summary>
        public override string ProgressOperation
        {
            get { return "ScVaultStoreScan_LT"; }
        }

        /// <summary>
        /// Runs this collector.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // Validate DB connection.
            CommonDb commonDb = EVUtils.GetSqlDb(Db);
            // With no SQL connection no table is collected.
            if (commonDb == null) return SdCmdTbl.Status.Error;

            // Collect tables.
            SqlTableCollector sqlTableCollector = new SqlTableCollector(commonDb, Db, ForProduct);

            // Accelerator Entry
            sqlTableCollector.CollectTable("dbo.AcceleratorEntry");

            // Admin Job Entry
            sqlTableCollector.CollectTable("dbo.AdminJobEntry");

            // HSM Type Entry
            sqlTableCollector.CollectTable("dbo.HSMTypeEntry");

            // Locations
            sqlTableCollector.CollectTable("dbo.Locations");

            // Message Class Entry
            sqlTableCollector.CollectTable("dbo.MessageClassEntry");

            // Monitoring
            sqlTableCollector.CollectTable("dbo.Monitoring");

            // Monitoring History
            sqlTableCollector.CollectTable("dbo.MonitoringHistory");

            // MQ Upgrade
            sqlTableCollector.CollectTable("dbo.MQUpgrade");

            // Notification Entry
            sqlTableCollector.CollectTable("dbo.NotificationEntry");

            // Quo Policy Settings Entry
            sqlTableCollector.CollectTable("dbo.QuoPolicySettingsEntry");

            // Rc Policy Settings Entry
            sqlTableCollector.CollectTable("dbo.RcPolicySettingsEntry");

            // Retention Category Entry
            sqlTableCollector.CollectTable("dbo.RetentionCategoryEntry");

            // Ru Policy Rules Entry
            sqlTableCollector.CollectTable("dbo.RuPolicyRulesEntry");

            // Setting Section
            sqlTableCollector.CollectTable("dbo.SettingSection");

            // SubTask
            sqlTableCollector.CollectTable("dbo.SubTask");

            // Task Controller Service Entry
            sqlTableCollector.CollectTable("dbo.TaskControllerServiceEntry");

            // UserData Table
            sqlTableCollector.CollectTable("dbo.UserData");

            // Ld Ru Policy Entry
            sqlTableCollector.CollectTable("dbo.ldRuPolicyEntry");

            // Ld Sc Policy Setting Entry
            sqlTableCollector.CollectTable("dbo.ldScPolicySettingEntry");

            // Message Class Link
            sqlTableCollector.CollectTable("dbo.MessageClassLink");

            // Policy Target Group
            sqlTableCollector.CollectTable("dbo.PolicyTargetGroup");

            // Policy Target Member
            sqlTableCollector.CollectTable("dbo.PolicyTargetMember");

            // Archive View
            sqlTableCollector.CollectTable("dbo.ArchiveView");

            // Monitoring Settings
            sqlTableCollector.CollectTable("dbo.MonitoringSettings");

            // Report Server URL Settings
            sqlTableCollector.CollectTable("dbo.ReportServerURLSettings");

            // Report Settings
            sqlTableCollector.CollectTable("dbo.ReportSettings");

            // SIS Boundary
            sqlTableCollector.CollectTable("dbo.SISBoundary");

            // Telemetry Configuration
            sqlTableCollector.CollectTable("dbo.TelemetryConfiguration");

            // VaultStore Group
            sqlTableCollector.CollectTable("dbo.VaultStoreGroup");

            // Fingerprint Catalogue Database
            sqlTableCollector.CollectTable("dbo.FingerprintCatalogueDatabase");

            // Ok means every CollectTable call returned without an exception.
            return SdCmdTbl.Status.Ok;
        }
    }
}
