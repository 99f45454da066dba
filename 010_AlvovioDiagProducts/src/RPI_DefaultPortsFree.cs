/*
 * Reports whether the manager's default ports are held by the processes expected to own them. Run
 * calls PortsFree, which reads every listening row from the collected network table. For each row
 * it picks a port table by the installed manager release, or the combined table when the manager
 * is not installed. A row whose local port is in that table adds an Info row if the manager is
 * installed and the expected process owns it, a Warning if the manager is not installed but the
 * expected process still owns it, and an Error if some other process owns it. An Okay row is added
 * only when no Warning or Error was added.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    public class RPI_DefaultPortsFree : Reporter
    {
        /// <summary>
        /// Struct for port checking.
        /// </summary>
        public struct PortStruct
        {
            /// <summary>
            /// Protocol name as text; PortsFree matches a listening row on portNumber and portApp
            /// only, so this field plays no part in the comparison.
            /// </summary>
            public String portType;
            public int portNumber;
            /// <summary>
            /// Process name expected to own the port, compared with Equals against the lower-cased
            /// process name, so values here must stay lower case to ever match.
            /// </summary>
            public String portApp;
            public String portAppName;

            public PortStruct(String pType, int pNumber, String pApp, String pAppName)
            {
                portType = pType;
                portNumber = pNumber;
                portApp = pApp;
                portAppName = pAppName;
            }
        }

        /// <summary>
        /// Title text to use when generating report output.
        /// </summary>
        public override string TitleForReporting
        {
            get
            {
                return "Are the Alvovio Endpoint Protection Manager default ports free?";
            }
        }

        public override string ShortName
        {
            get
            {
                return "EPConsole";
            }
        }

        public override CategoryType Category
        {
            get
            {
                return CategoryType.PPlan;
            }
        }

        public override string Overview
        {
            get
            {
                return "EPConsole_RPI_DefaultPortsFree_Overview_LT";
            }
        }
        public override string Problem
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Builds a fresh single-entry list on every read, tying the knowledge-base entry to this
        /// report through an ObjectName keyed by ShortName.
        /// </summary>
        public override List<RptKb> RptKbList 
        {
            get 
            {
                ObjectName name = new ObjectName(this, ShortName);
                return new List<RptKb>(new RptKb[] { new RptKb("EPConsole_RPI_DefaultPortsFree_KBTitle_LT", name, 0, "EPConsole_RPI_DefaultPortsFree_KBPurpose_LT", "https://support.vendor.example/en_US/article.HOWTO81103.html") });
            } 
        }

        /// <summary>
        /// Port tables per manager release, chosen by the switch in PortsFree; each entry pairs a
        /// port with the process expected to listen on it.
        /// </summary>
        PortStruct[] DefaultPorts11_120 = new[] {
            new PortStruct("tcp", 8005, "semsvc", ""),
            new PortStruct("tcp", 8443, "semsvc", ""),
            new PortStruct("tcp", 9090, "semsvc", ""),            
            new PortStruct("tcp", 2638, "dbsrv9", ""),
            new PortStruct("udp", 1812, "w3wp", "Radius")       
        };
        PortStruct[] DefaultPorts121 = new[] {
            new PortStruct("tcp", 8014, "httpd", ""),
            new PortStruct("tcp", 8445, "httpd", ""),
            new PortStruct("tcp", 8443, "semsvc", ""),
            new PortStruct("tcp", 9090, "semsvc", ""),
            new PortStruct("tcp", 8765, "semsvc", ""),
            new PortStruct("tcp", 2638, "dbsrv11", "%s Embedded Database"),
            new PortStruct("udp", 1812, "httpd", ""),
            new PortStruct("tcp", 8045, "semsvc", "")
        };
        PortStruct[] DefaultPorts1212000 = new[] {
            new PortStruct("tcp", 8014, "httpd", ""),
            new PortStruct("tcp", 8445, "httpd", ""),
            new PortStruct("tcp", 8443, "semsvc", ""),
            new PortStruct("tcp", 9090, "semsvc", ""),
            new PortStruct("tcp", 8765, "semsvc", ""),
            new PortStruct("tcp", 2638, "dbsrv12", "%s Embedded Database"),
            new PortStruct("udp", 1812, "httpd", ""),
            new PortStruct("tcp", 8045, "semsvc", "")
        };
        PortStruct[] DefaultPorts1215000 = new[] {
            new PortStruct("tcp", 8014, "httpd", ""),
            new PortStruct("tcp", 8445, "httpd", ""),
            new PortStruct("tcp", 8443, "semsvc", ""),
            new PortStruct("tcp", 9090, "semsvc", ""),
            new PortStruct("tcp", 8765, "semsvc", ""),
            new PortStruct("tcp", 2638, "dbsrv16", "%s Embedded Database"),
            new PortStruct("udp", 1812, "httpd", ""),
            new PortStruct("tcp", 8045, "semsvc", "")
        };
        /// <summary>
        /// Union of the release tables, used when the manager is not installed or its release falls
        /// to the switch default. Port 2638 appears four times and 1812 twice, one entry per
        /// possible owner, so a listener matching any of them counts as expected.
        /// </summary>
        PortStruct[] DefaultPortsAll = new[] {
            new PortStruct("tcp", 8005, "semsvc", ""),
            new PortStruct("tcp", 8014, "httpd", ""),
            new PortStruct("tcp", 8045, "semsvc", ""),
            new PortStruct("tcp", 8443, "semsvc", ""),
            new PortStruct("tcp", 8445, "httpd", ""),
            new PortStruct("tcp", 8765, "semsvc", ""),
            new PortStruct("tcp", 9090, "semsvc", ""),
            new PortStruct("tcp", 2638, "dbsrv9", ""),
            new PortStruct("tcp", 2638, "dbsrv11", "%s Embedded Database"),
            new PortStruct("tcp", 2638, "dbsrv12", "%s Embedded Database"),
            new PortStruct("tcp", 2638, "dbsrv16", "%s Embedded Database"),
            new PortStruct("udp", 1812, "w3wp", "Radius"),
            new PortStruct("udp", 1812, "httpd", "")
        };

        public RPI_DefaultPortsFree()
        {
            // Maps each report status to its title key; NotRun gets the plain title.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.Okay, "EPConsole_RPI_DefaultPortsFree_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "EPConsole_RPI_DefaultPortsFree_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "EPConsole_RPI_DefaultPortsFree_TitleError_LT"),
                new RptTitle(SdRptTbl.StatusType.NotRun, "EPConsole_RPI_DefaultPortsFree_Title_LT")
            });
        }

        public override SdCmdTbl.Status Run()
        {
            PortsFree();
            // Always reports output collected; findings travel only in the rows PortsFree adds,
            // and PortsFree catches its own exceptions.
            return SdCmdTbl.Status.OKOutputCollected;
        }
        /// <summary>
        /// Check to ensure that the expected ports are listening for the console and that the expected process is in control
        /// </summary>
        private void PortsFree()
        {
            // Set when any Warning or Error row is added; decides whether the closing Okay row is
            // written.
            bool retVal = false;

            // Any exception, for example from a database lookup, ends the check at the empty
            // catch, leaving whatever rows were already added and no Okay row.
            try
            {
                SqlWhere where = new SqlWhere().And(NetworkRowTbl.StateI, SqlWhere.Operator.Eq, 2); //LISTENING
                List<NetworkRow> networkRows =
                        new List<NetworkRow>(NetworkRow.LookupList(Db, where));

                bool isScan;
                PortStruct[] pArray;
                
                foreach (NetworkRow network in networkRows)
                {
                    // assume not installed, check if it is
                    isScan = false;
                    // default list, will be overwritten if a known release is installed
                    pArray = DefaultPortsAll;

                    // The product status is re-read for every network row. A release not named in
                    // the switch keeps DefaultPortsAll, yet matches are still reported as Info
                    // because isScan is true.
                    if (SdProd.GetStatus(Db, "EPConsole") == ProductStatus.Installed)
                    {
                        isScan = true;
                        switch (EPConsole.Local.MajorRelease)
                        {
                            case EPConsole.MajorRelease.SEP_11_0:
                            case EPConsole.MajorRelease.SEP_12_0:
                                pArray = DefaultPorts11_120;
                                break;
                            case EPConsole.MajorRelease.SEP_12_1:
                                pArray = DefaultPorts121;
                                break;
                            case EPConsole.MajorRelease.SEP_12_1_2:
                                pArray = DefaultPorts1212000;
                                break;
                            case EPConsole.MajorRelease.SEP_12_1_5:
                            case EPConsole.MajorRelease.SEP_12_1_6:
                                pArray = DefaultPorts1215000;
                                break;
                            case EPConsole.MajorRelease.SEP_14:
                                pArray = DefaultPorts1215000;
                                break;
                            default:
                                break;
                        }
                    }

                    // When a port appears in the table more than once, each entry is compared
                    // separately. An Error is added only when no entry for that port names the
                    // owning process.
                    foreach (PortStruct defaultPort in pArray)
                    {
                        if (defaultPort.portNumber == network.LocalPort)
                        {
                            // PID 0 maps to Unknown_LT, which equals no portApp, so such a row
                            // always falls through to the Error test. Otherwise the looked-up name
                            // is lower-cased to match the lower-case portApp literals.
                            string pName = network.ProcessId == 0 ? "Unknown_LT" : Process.LookupNameByPID(Db, network.ProcessId).ToLower();
                            if (pName.Equals(defaultPort.portApp))
                            {
                                if (isScan)
                                {
                                    AddTest(new RptTestSingleCol(
                                        "PortsFree",
                                        SdRptTbl.StatusType.Info,
                                        LtString.Format("EPConsole_RPI_DefaultPortsFree_PortsFree_Information_LT",
                                        network.LocalPort.ToString(),
                                        network.ProcessId.ToString(),
                                        pName)));
                                }
                                else
                                {
                                    // A manager process holds the port even though the manager is
                                    // not installed, so this is reported as a Warning rather than
                                    // Info.
                                    AddTest(new RptTestSingleCol(
                                        "PortsFree",
                                        SdRptTbl.StatusType.Warning,
                                        LtString.Format("EPConsole_RPI_DefaultPortsFree_PortsFree_Warning_LT",
                                        network.LocalPort.ToString(),
                                        network.ProcessId.ToString(),
                                        pName)));
                                    retVal = true;
                                }
                            }
                            else if (!Array.Exists(pArray, p => p.portNumber == defaultPort.portNumber && pName.Equals(p.portApp)))
                            {
                                // Example: with DefaultPortsAll, if foo listens on 2638, the loop
                                // meets four 2638 entries and none names foo, so four Error rows
                                // are added. If dbsrv12 listens there instead, its own entry adds
                                // Info or Warning and the other three entries pass the Exists test
                                // silently.
                                AddTest(new RptTestSingleCol(
                                    "PortsFree",
                                    SdRptTbl.StatusType.Error,
                                    LtString.Format("EPConsole_RPI_DefaultPortsFree_PortsFree_Error_LT",
                                    network.LocalPort.ToString(),
                                    network.ProcessId.ToString(),
                                    pName)));
                                retVal = true;
                            }
                        }
                    }
                }

                // Reached with false when every matched row was Info, when no listening port is in
                // the table, or when the network list is empty.
                if (retVal == false)
                {
                    AddTest(new RptTestSingleCol(
                        "PortsFree",
                        SdRptTbl.StatusType.Okay,
                        "EPConsole_RPI_DefaultPortsFree_PortsFree_Okay_LT"));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
