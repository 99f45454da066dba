/*
 * Base for collectors that run a product's proactive-service checks. Derived classes supply the
 * product name, an embedded XML resource listing SQL jobs, a version probe and the per-job SQL
 * runner. This class builds the shared ProactiveService and opens a per-product debug log. RunSql
 * then walks the jobs with progress reporting and finally archives a one-row home CSV and the
 * debug log. The constructor must have run before RunSql, so that DebugLog and ProactiveService
 * exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    public abstract class ProactiveCollector : Collector
    {
        protected ProactiveService ProactiveService { get; private set; }
        protected DebugLog DebugLog { get; private set; }

        /// <summary>
        /// The base constructor reads this and copies it into ProactiveService, so the override
        /// must return its value before the derived constructor body has run; the same holds for
        /// Product, UiTabTitle and FlowDocName.
        /// </summary>
        public abstract List<PsElement> PsElements { get; }

        protected abstract string Product { get; }
        protected abstract string XmlFile { get; }
        protected abstract string UiTabTitle { get; }
        protected abstract string FlowDocName { get; }

        /// <summary>
        /// Returning false makes RunSql stop right after the log header, before any progress, job,
        /// CSV or log archiving.
        /// </summary>
        protected abstract bool TryGetVersion(out string version);
        /// <summary>
        /// Called once for each job whose IsRunable accepts the version returned by TryGetVersion.
        /// </summary>
        protected abstract void OnRunSql(PsSqlXml psSqlXml);

        protected ProactiveCollector()
            : this(ProactiveServiceStyles.Create())
        {
            Init();
        }

        protected ProactiveCollector(PsStyles psStyles)
        {
            // The same ObjectName instance is stored as SourceCollector, and its string form as
            // SourceClassName.
            var objectName = new ObjectName(this);
            ProactiveService = new ProactiveService
            {
                Product = Product,
                PsElements = PsElements,
                UiTabTitle = UiTabTitle,
                FlowDocName = FlowDocName,
                SourceCollector = objectName,
                SourceClassName = objectName.ToString()
            };
            Init();
        }

        private void Init()
        {
            // The log name depends on Product, e.g. Product "X" gives ProactiveSvc_X.log in the
            // private temp folder, so collectors for different products keep separate logs.
            var debugLogFileName = Path.Combine(BrileRoProperties.Current.PrivateTempDir.Path, string.Format("ProactiveSvc_{0}.log", Product));
            DebugLog = new DebugLog();
            DebugLog.Initialize(debugLogFileName, true, true);
        }

        /// <summary>
        /// Loads the job list from the XML resource of the assembly whose code called RunSql, so it
        /// must be called from the derived collector's assembly. It then gets the version and, for
        /// each job, logs it, advances progress, records a PsSql in ProactiveService and runs the
        /// job if the version allows.
        /// </summary>
        protected void RunSql()
        {
            // Write Log - Debug - Header
            WriteDebugLogHeader();

            // Retrieves 'sql.xml' and converts into 'List<PsSqlXml>'
            var psSqlXmlList = GetPsSqlXmlFromXmlFile(
                                    System.Reflection.Assembly.GetCallingAssembly(), // collector.dll
                                    XmlFile, // sdpscollector.xml
                                    string.Empty);

            string version;
            if (!TryGetVersion(out version)) return;

            // Progress is sized to the job count, so each IncrementProgress in the loop moves one
            // step; with an empty list the loop does nothing, but the CSV and the log are still
            // archived.
            ResetProgress(ProgressModeType.Percentage, "PSCollecting_LT", psSqlXmlList.Count, 1);

            // Write Log - Debug - Total Job Count
            DebugLog.Write(DebugLog.EntryType.Normal, string.Format("Total number of Jobs found - {0}", psSqlXmlList.Count));

            var jobCnt = 0;
            foreach (var psSqlXml in psSqlXmlList)
            {
                // Write Log - Debug - Job Entry start
                WriteDoubleLines();
                // Post-increment numbers jobs from zero: the third job logs as "Starting Job ID: 2
                // - " followed by its description.
                WriteJobInfo(psSqlXml, jobCnt++, "Starting Job ID:");

                // Progress update
                IncrementProgress(psSqlXml.Description);

                // Prepare PsSql for PsReport with PsElements and StoredProc
                ProactiveService.PsSqls.Add(new PsSql(psSqlXml));

                // Each XML job has already added one PsSql above, including jobs filtered out
                // here, in file order.
                if (psSqlXml.IsRunable(version)) // Version Result filtering
                {
                    OnRunSql(psSqlXml);
                }
            }
            // The CSV is archived and the completion line written before the log is archived, so
            // the archived log holds its final entry.
            CollectSdTempFile(WriteHomeCsv());
            WriteDebugLogCompletion();

            // Send DebugLog container
            CollectSdTempFile(DebugLog.FileName);
        }

        private void WriteDoubleLines()
        {
            DebugLog.Write(DebugLog.EntryType.Normal, "============================================================================================");
        }

        private void WriteDebugLogHeader()
        {
            DebugLog.Write(DebugLog.EntryType.Normal, string.Format("{0} - {1}", UserSdb.Current.Sdb.Settings.Title, UserSdb.Current.Sdb.Settings.Version));
            DebugLog.Write(DebugLog.EntryType.Normal, string.Format("Starting Proactive Service Scan for product: {0}", Product));
            WriteDoubleLines();
        }

        private void WriteDebugLogCompletion()
        {
            WriteDoubleLines();
            DebugLog.Write(DebugLog.EntryType.Normal, string.Format("Completed Proactive Service Scan for product: {0}", Product));
        }

        private void WriteJobInfo(PsSqlXml psSqlXml, int jobCnt, string message)
        {
            DebugLog.Write(
                DebugLog.EntryType.Normal,
                string.Format(message + " {0} - {1}", jobCnt, psSqlXml.Description));
        }


        /// <summary>
        /// Any exception from the resource lookup is swallowed and, like a null stream, yields an
        /// empty list instead of stopping the scan.
        /// </summary>
        protected List<PsSqlXml> GetPsSqlXmlFromXmlFile(Assembly assembly, string xmlFile, string cmdLine)
        {
            Stream stream = null;
            try
            {
                stream = SdResource.GetStream(assembly, xmlFile);
            }
            catch (System.Exception)
            {
                // ignore: reports removed cause no .xml
            }

            if (stream == null)
            {
                return new List<PsSqlXml>();
            }

            return PsSqlXml.Create(stream);
        }

        private string WriteHomeCsv()
        {
            var timeZone = string.Empty;
            // The time zone comes from the Sd.TimeZone database variable and is empty when unset;
            // the connection is closed before the file is written.
            using (var db = UserSdb.Current.OpenDb())
            {
                timeZone = DbVar.Get(db, "Sd.TimeZone", string.Empty);
            }
            {
                var filepath = Path.Combine(BrileRoProperties.Current.PrivateTempDir.Path, string.Format("{0}_home.csv", Product));
                // Overwrites any earlier {Product}_home.csv in UTF-8; the returned path is handed
                // to CollectSdTempFile.
                using (var stream = new StreamWriter(filepath, false, Encoding.UTF8))
                {
                    var writer = new CSVWriter(stream, true) { AreAllFieldsQuoted = false };
                    writer.WriteRow(new[]
                                    {
                                        "Application",
                                        "Date",
                                        "Time",
                                        "GUID",
                                        "Encryption",
                                        "Production",
                                        "Version",
                                        "TimeZone"
                                    });
                    // Uses local time; the time has no zero padding, so 9:05:07 is written as
                    // 9:5:7, while the day keeps two digits through dd-MMM-yyyy.
                    writer.WriteRow(new[]
                                    {
                                        Product,
                                        System.DateTime.Now.ToString("dd-MMM-yyyy"),
                                        System.DateTime.Now.ToString("H:m:s"),
                                        UserSdb.Current.Sdb.Settings.SessionId,
                                        "No",
                                        "Yes",
                                        string.Empty,
                                        timeZone
                                    });
                }
                return filepath;
            }
        }

        private void CollectSdTempFile(string tempFile)
        {
            var collector = SdFactory.CreateArgs<ICollectSdTempFile>(TranslationContext.Run, this);
            // When the factory yields no ICollectSdTempFile, the file is left in the temp folder
            // without being archived.
            if (collector == null) return;

            collector.Archive(tempFile);
        }
    }
}
