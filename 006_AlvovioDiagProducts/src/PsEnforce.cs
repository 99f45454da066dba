/*
 * Runs the DLP proactive service. It checks the Oracle credential, runs the SQL statements from
 * the embedded XML configuration, stores each result in the local database with a grid view, and
 * records a Word report template before writing the proactive service data. Run and OnRunSql each
 * open and end their own transaction on the local database. Failures are reported silently and
 * turned into a status rather than thrown, and the proactive service data is written on the
 * failure path as well.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using Alvovio.Diag.Framework.PsDoc;
namespace Alvovio.Diag.Products
{
	public class PsEnforce : ProactiveCollector
	{
		public override List<PsElement> PsElements { get { return PsElementsEnforce.PsElements; } }
        protected override string Product { get { return "DLP"; } }

        const string _WordDocFile = "Alvovio.Diag.Products.ProactiveService.Enforce.DLP_Assurance_Report.docx";
        internal const string PsXmlFile = "Alvovio.Diag.Products.ProactiveService.Enforce.BCS_DLPPAS_conf.xml";
        protected override string XmlFile { get { return PsXmlFile; } }
        protected override string UiTabTitle { get { return null; } }
        protected override string FlowDocName { get { return "EnforcePsFlowDoc"; } }
 
		public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
		{
            // The credential is checked before any transaction is opened, so an invalid credential
            // returns CredentialInvalid with nothing written.
            if (!IsCredValid())
            {
                return global::Alvovio.Diag.Tables.SdCmdTbl.Status.CredentialInvalid;
            }
            Sql.TransactionBegin(Db);
			try
			{                

				RunSql();
                // The template is collected from the embedded resource with executables allowed.
                // Its uid is stored on ProactiveService before Write, so it is saved with the
                // rest.
                ProactiveService.WordDocTemplateUid = new CollectResourceFile(this) { AllowExecutables = true }.Collect(_WordDocFile);
                this.ProactiveService.Write(Db);
                return global::Alvovio.Diag.Tables.SdCmdTbl.Status.Done;                
			}
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.SereSilent, Db);
                DebugLog.Write(DebugLog.EntryType.Normal, String.Format("Proactive service run failed.  Exception reported to Alvovio: {0}", e));
                // Written again on failure, so whatever was gathered before the exception is still
                // saved while the status reports ErrorExecuting.
                this.ProactiveService.Write(Db);
                return global::Alvovio.Diag.Tables.SdCmdTbl.Status.ErrorExecuting;
            }
            finally
            {
                Sql.TransactionEnd(Db);
            }
		}

        
        /// <summary>
        /// True only when a DLP Oracle credential is found and its status is Ok. IsPsReportRun
        /// gates the reporters on this same test.
        /// </summary>
        internal static bool IsCredValid()
        {
            DlpOracleCredential dcred;
            if (!DlpOracleCredential.TryFind(out dcred))
            {
                return false;
            }

            return dcred.Status == global::Alvovio.Diag.DatabaseCredential.StatusType.Ok;
        }



        /// <summary>
        /// Implemented for assurance and notification to run all the sql statements in the xml specified
        /// </summary>
        protected override void OnRunSql(Framework.PsSqlXml psSqlXml)
        {
            Sql.TransactionBegin(Db);


            try
            {
                Alvovio.Help.Database.DbOracle oracle;
                // If no Oracle connection is available, the failure is logged, RunStatus becomes
                // CredentialInvalid and the method returns early. The finally block still ends the
                // transaction.
                var result = Utils.TryGetDbOracle(out oracle);

                if (result.Status != Help.Database.Result.StatusType.Ok)
                {
                    Log(new CmdLogEntry(new ObjectName(this), global::Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Error, result.Message));
                    RunStatus = global::Alvovio.Diag.Tables.SdCmdTbl.Status.CredentialInvalid;
                    DebugLog.Write(DebugLog.EntryType.Verbose, String.Format("Job failed: Status: {0}, Message: {1}", result.Status, result.Message));
                    return;
                }
                // The statement's Name is reused as the local table name, the grid view query and
                // the last part of the view path. For example, a statement named Incidents is
                // shown from "Select * from Incidents" under ...\ProactiveService_LT\Incidents.
                var dt = oracle.ExecuteRows(psSqlXml.Sql);
                dt.TableName = psSqlXml.Name;
                dt.Insert(Db);
                new ScGridView(GridViewSql(psSqlXml.Name), new ObjectName(this), ViewPath(psSqlXml.Name)).Write(Db);
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.SereSilent, Db);
                // The exception is reported and recorded in RunStatus rather than rethrown.
                RunStatus = global::Alvovio.Diag.Tables.SdCmdTbl.Status.ErrorExecuting;
                DebugLog.Write(DebugLog.EntryType.Normal, String.Format("Proactive service cmd failed.  Exception reported to Alvovio: {0}", e));
            }
            finally
            {
                Sql.TransactionEnd(Db);
            }

        }

        private Sql GridViewSql(string tableName)
        {
            return new Sql(Db ) { SelectStr = string.Format("Select * from {0}", tableName) };
        }

        private string ViewPath( string tableName)
        {
            return string.Format(@"DataByApplication_LT\Alvovio_LT\EnforceView_LT\ProactiveService_LT\{0}", tableName);
        }

        protected override bool TryGetVersion(out string version)
        {

            DbOracle oracle;
            var result = Utils.TryGetDbOracle(out oracle);
            if (result.Status != Help.Database.Result.StatusType.Ok)
            {
                Log(new CmdLogEntry(new ObjectName(), global::Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Error,
                                    "Error getting Oracle version for Proactive Service"));
                version = string.Empty;
                return false;
            }
            // Reads the version from the row marked as current. On a connection failure, the
            // version is set to empty and false is returned.
            version = oracle.ExecuteScalar("SELECT ev.version FROM enforceversion ev WHERE ev.iscurrentversion = 'Y'");
            return true;
        }

        /// <summary>
        /// Creates dummy document for testing changesets.
        /// </summary>
        private global::Alvovio.Diag.Framework.PsDoc.Document CreateTestDocument()
        {
            return null;
        }
	}
}
