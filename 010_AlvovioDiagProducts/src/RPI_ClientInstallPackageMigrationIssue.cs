/*
 * Counts collected client auto-upgrade config files whose first /AutoUpgrade/ClientPackage element
 * has ForceDeployment="1". Run calls ForceDeploymentConfiguration, which takes the file UIDs from
 * the "Config.xml files" script item and fetches and parses each file. It reports Warning with the
 * counts when any file matches and Ok when none do. It reports Unknown when the script item is
 * missing.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.XPath;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class RPI_ClientInstallPackageMigrationIssue : Reporter
    {
        public override String TitleForReporting
        {
            get { return "Is there a known client install package configuration which may impact an upgrade?"; }
        }
        public override String ShortName { get { return "EPConsole"; } }
        public override CategoryType Category { get { return CategoryType.UsageProblem; } }
        public override String Overview
        {
            get { return "EPConsole_RPI_ClientInstallPackageMigrationIssue_Overview_LT"; }
        }
        public override String Problem { get { return String.Empty; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName reporter = new ObjectName();
                return new List<RptKb>
                {
                    base.NewKb("EPConsole_RPI_ClientInstallPackageMigrationIssue_KBTitle_LT", 0, "EPConsole_RPI_ClientInstallPackageMigrationIssue_KBPurpose_LT", "TECH164677"),
                };
            }
        }

        public RPI_ClientInstallPackageMigrationIssue()
        {
            // Title keys exist for Ok and Warning plus the All entry; the Unknown row added below
            // has no key of its own here.
            this.RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Ok,            "EPConsole_RPI_ClientInstallPackageMigrationIssue_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning,       "EPConsole_RPI_ClientInstallPackageMigrationIssue_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.All,           "EPConsole_RPI_ClientInstallPackageMigrationIssue_Title_LT"),
            });
        }

        public override SdCmdTbl.Status Run()
        {
            this.ForceDeploymentConfiguration();
            return SdCmdTbl.Status.Done;
        }

        private void ForceDeploymentConfiguration()
        {
            ScriptItem configList = new ScriptItem();
            bool lookupConfigFiles = this.ScriptItemList.TryGetValue("Config.xml files", out configList);
            // count holds files with forced deployment. total holds files attempted, including
            // ones that fail to parse.
            int count = 0;
            int total = 0;
            try
            {
                if (lookupConfigFiles)
                {
                    List<long> configUIDs = (configList as ScTextFile).ItemUIDs;
                    foreach (long uid in configUIDs)
                    {
                        // Incremented before parsing, so unparsable files still count toward
                        // total. For example, three UIDs with one malformed and one with
                        // ForceDeployment="1" gives 1 of 3.
                        total++;
                        try
                        {
                        String file = TextFileCollector.GetFile(this.Db, uid, FormatType.Normal, TextFileTransform.Transform.ToUnix);
                        StringReader reader = new StringReader(file);
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // DTDs are ignored and no resolver is set, so parsing fetches no external
                        // DTDs or entities.
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        XPathDocument document = new XPathDocument(XmlReader.Create(reader, settings));
                        XPathNavigator nav = document.CreateNavigator();
                        string xpath = "/AutoUpgrade/ClientPackage";
                        XPathNodeIterator result = nav.Select(xpath);
                        // Only the first matching ClientPackage is examined; later ones in the
                        // same file are ignored.
                        result.MoveNext();
                        // The attribute is read only when the iterator's current node is named
                        // ClientPackage.
                        if (result.Current.Name.Equals("ClientPackage"))
                        {   
                            // GetAttribute returns an empty string when the attribute is absent,
                            // so only the exact value "1" counts.
                            String forceDeployment = result.Current.GetAttribute("ForceDeployment",String.Empty);
                            if (forceDeployment.Equals("1"))
                            {
                                count++;
                            }
                        }
                        }
                        catch (XmlException)
                        { }

                    }
                }
            }
            catch (Exception)
            { }

            // An exception other than XmlException, swallowed by the outer catch, stops the loop.
            // The counts gathered so far are kept and still decide between Ok and Warning.
            if (lookupConfigFiles)
            {
                if (count > 0)
                {
                    // The format arguments are count, then total.
                    this.AddTest(new RptTestSingleCol("ForceDeploymentConfiguration", SdRptTbl.StatusType.Warning, LtString.Format("EPConsole_RPI_ClientInstallPackageMigrationIssue_ForceDeploymentConfiguration_True_LT", count, total)));
                }
                else
                {
                    this.AddTest(new RptTestSingleCol("ForceDeploymentConfiguration", SdRptTbl.StatusType.Ok, "EPConsole_RPI_ClientInstallPackageMigrationIssue_ForceDeploymentConfiguration_False_LT"));
                }
            }
            else
            {
                this.AddTest(new RptTestSingleCol("ForceDeploymentConfiguration", SdRptTbl.StatusType.Unknown, "EPConsole_RPI_ClientInstallPackageMigrationIssue_ForceDeploymentConfiguration_NoData_LT"));
            }
        }
    }
}
