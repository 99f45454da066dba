/*
 * Runs MSMQ prerequisite checks on a server, using registry data held in a Db, and collects one
 * TestResult per check in a list that RunTests returns. The directory-service check also compares
 * each MSMQ storage path with the system drive. Before building the registry path, it uses
 * ObtainFQDNCluster to choose between the clustered and the standalone MSMQ key. The permission
 * check tries to create and delete a private queue, and the memory check reads two registry
 * values. The Clustername field is shared state: ObtainFQDNCluster writes it and
 * ObtainClusteredPathKey reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using System.Management;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Messaging;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// ResultList is created once per instance and is never cleared, so calling RunTests twice
    /// returns the same list with every result added again.
    /// </summary>
    public class RptMSMQ
    {
        private Db Database;
        private List<TestResult> ResultList;
        private EVVersionType EVVersion;
        private string User;
        /// <summary>
        /// Starts empty and is filled only when ObtainFQDNCluster finds a cluster network name;
        /// ObtainClusteredPathKey builds its path from this field.
        /// </summary>
        private string Clustername = string.Empty;

        public RptMSMQ(Db db, EVVersionType EVVer, string user)
        {
            Database = db;
            EVVersion = EVVer;
            ResultList = new List<TestResult>();
            User = user;
        }

        /// <summary>
        /// Runs all tests and returns a list of test results.
        /// </summary>
        public List<TestResult> RunTests()
        {
            // Results are appended in call order: directory service, then permissions, then
            // memory. The memory check adds nothing for Ev90 or later, so the list then holds two
            // entries.
            ChkMSMQAD();
            CheckMSMQPermission();
            CheckMSMQMemory();
            
            return ResultList;
        }



        private void ChkMSMQAD()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            // The system drive value is read only inside the try below, so a failure there is
            // logged rather than thrown.
            OsVar var = TableRow<OsVar, OsVarTbl>.Lookup(Database, new SqlWhere("Name_LTH='SystemDrive'"));
            try
            {
                bool installed = false;
                 // IsDsEnabled returns true when MSMQ is absent as well, so installed must be
                 // tested first; otherwise a missing MSMQ would be reported as an AD failure.
                 bool stateAD= IsDsEnabled(out installed);

                 if (!installed)
                 {
                     tests.AddTest(SdRptTbl.StatusType.Warning, "MSMQFail_LT");
                 }
                else if (stateAD)
                {
                    tests.AddTest(SdRptTbl.StatusType.Failure, "MSMQADFail_LT");
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Pass, "MSMQADPass_LT");
                }

                string MSMQStorageKey;
                // For example, a cluster name " node1 " is trimmed, giving
                // HKLM\Software\Microsoft\MSMQ\Clustered QMs\MSMQ$node1-MSMQ\Parameters; with no
                // cluster name, the standalone Parameters key is used.
                if (ObtainFQDNCluster(out Clustername))
                {
                    MSMQStorageKey = string.Format("HKLM\\Software\\Microsoft\\MSMQ\\Clustered QMs\\{0}\\Parameters", @"MSMQ$" + Clustername.Trim() + "-MSMQ");

                }
                else
                {

                    MSMQStorageKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters";
                }
                // check in Registry for MSMQ and Drive C
                GetStoragePath(tests, MSMQStorageKey, "StoreJournalPath", var.Value);
                // Each call adds at most one test, and a value missing from the registry adds
                // none.
                GetStoragePath(tests, MSMQStorageKey, "StoreLogPath", var.Value);
                GetStoragePath(tests, MSMQStorageKey, "StorePersistentPath", var.Value);
                GetStoragePath(tests, MSMQStorageKey, "StoreReliablePath", var.Value);
                GetStoragePath(tests, MSMQStorageKey, "StoreXactLogPath", var.Value);
                

            }
            catch (Exception e)
            {
                // The exception is only logged as Info; the result below is still added, holding
                // whatever tests were added before the failure.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Exception Caught: " + e.ToString()).Write(Database);
            }

            ResultList.Add(new TestResult("ChkMSMQAD", tests.Status, "MSMQHEADERConfiguration_LT", tests));
        }

        private void CheckMSMQMemory()
        {
            // Returning here adds no TestResult at all, rather than one with a skipped status.
            if (EVVersion >= EVVersionType.Ev90)
            {
                //Ignore the check for EV9.0
                return;
            }

            TestsSingleCol tests = new TestsSingleCol(true);

            try
            {
                //verify pagedPoolSize
                StRegValue pagedPoolValue = StRegValue.LookupByPath(Database, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management", "PagedPoolSize", SystemView.Native);
                //verify Memory Allocation
                StRegValue MemoryAllocValue = StRegValue.LookupByPath(Database, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters", "KernelMemThreshold", SystemView.Native);

                //Failure for PagedPoolSize
                if (pagedPoolValue != null && pagedPoolValue.Exists)
                {
                    // Any nonzero PagedPoolSize passes. A value of zero, or a missing value, is a
                    // failure with the same message.
                    if (pagedPoolValue.IntValue !=0)
                    {
                        tests.AddTest(SdRptTbl.StatusType.Pass, LtString.Format("PAGEDPOOLSIZE_LT", -1));
                    }
                    else
                    {
                        tests.AddTest(SdRptTbl.StatusType.Failure, "NOPAGEDPOOLSIZE_LT");
                    }
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Failure, "NOPAGEDPOOLSIZE_LT");
                }

                //Failure for MSMQ memory consumption
                if (MemoryAllocValue != null && MemoryAllocValue.Exists)
                {
                    // Mirrors the PagedPoolSize rule: a nonzero KernelMemThreshold passes, while
                    // zero or absent fails.
                    if (MemoryAllocValue.IntValue != 0)
                    {
                        tests.AddTest(SdRptTbl.StatusType.Pass, "MSMQMEMORY_LT");
                    }
                    else
                    {
                        tests.AddTest(SdRptTbl.StatusType.Failure, "NOMSMQMEMORY_LT");
                    }
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Failure, "NOMSMQMEMORY_LT");
                }
            }
            catch (Exception)
            { }
           
            // Exceptions above are swallowed silently, so this result may hold fewer than two
            // tests.
            ResultList.Add(new TestResult("ChkMSMQMemory", tests.Status, "MSMQHEADERMemory_LT", tests));
        }



         private void CheckMSMQPermission()
        {
            // Stays Pass unless queue creation throws a MessageQueueException; any other exception
            // skips the status change.
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass;
            TestsSingleCol tests = new TestsSingleCol(true);

            try
            {
                try
                {
                    // Creating a private queue is how the user's right to create queues is probed.
                    // AccessDenied (Warning) and QueueExists (Failure) change the status. Any
                    // other queue error also sets Warning, as nothing was verified.
                    MessageQueue.Create(@".\Private$\EnterpriseVaultPreReqChecker");
                }
                catch (MessageQueueException MSMQex)
                {
                    // AccessDenied maps to Warning, QueueExists to Failure, and every other queue
                    // error to Warning.
                    if (MSMQex.MessageQueueErrorCode == MessageQueueErrorCode.AccessDenied)
                    {
                        status = SdRptTbl.StatusType.Warning;
                    }
                    else if (MSMQex.MessageQueueErrorCode == MessageQueueErrorCode.QueueExists)
                    {
                        status = SdRptTbl.StatusType.Failure;
                    }
                    else
                    {
                        status = SdRptTbl.StatusType.Warning;
                    }
                }

                // Delete runs after a successful create and also after a handled queue error, so
                // after QueueExists it removes the queue that already existed. A failing delete
                // lands in the outer catch and leaves the status unchanged.
                MessageQueue.Delete(@".\Private$\EnterpriseVaultPreReqChecker");
            }
            catch (Exception)
            {
            }

            // Warning and Failure show the same message key with different statuses, and both
            // include the user name.
            switch (status)
            {
                case SdRptTbl.StatusType.Warning:
                    tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("MSMQPermWrn_LT", User));
                    break;
                case SdRptTbl.StatusType.Failure:
                    tests.AddTest(SdRptTbl.StatusType.Failure, LtString.Format("MSMQPermWrn_LT", User));
                    break;
                default:
                    tests.AddTest(SdRptTbl.StatusType.Pass, LtString.Format("MSMQPermOk_LT", User));
                    break;
            }

            ResultList.Add(new TestResult("ChkMSMQPerm", tests.Status, "MSMQHEADERPermissions_LT", tests));
        }


        /// <summary>
        /// boolState=true means the AD is enabled. So Error.
        /// </summary>
        private bool IsDsEnabled(out bool installed)
        {

            installed = false;
            // Defaults to true, so every path that cannot confirm workgroup mode reports the
            // directory service as enabled.
            bool boolState = true;

            try
            {
                //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters\Workgroup 
                // -->[DWORD] 0 : ADEnabled  1 : local QM mode (MSMQ working in Workgroup local mode)

                StRegKey msmqKey = StRegKey.LookupByPath(Database, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters", SystemView.Native);
                // The key is missing, so MSMQ is treated as not installed; the caller checks
                // installed before using the returned true.
                if (msmqKey == null || !msmqKey.Exists)
                {
                    return boolState;
                }
                else
                {
                    installed = true;
                }

                StRegValue adValue = msmqKey.GetValue("Workgroup");
                // Only a Workgroup DWORD of exactly 1 means local workgroup mode and returns
                // false. A value of 0, any other value or a missing value falls through to true.
                if (adValue != null && adValue.Exists && adValue.DwordValue == 1)
                {
                    return false;
                }

            }
            catch (Exception)
            {
            }


            return boolState;
        }

        /// <summary>
        /// Adds a Failure when the stored path begins with the system drive string and a Pass
        /// otherwise. An exception during lookup adds a Pass "not found" entry, while a value that
        /// is simply absent adds nothing.
        /// </summary>
        private void GetStoragePath(Alvovio.Diag.Framework.TestsSingleCol tests, string StorageKeyPath, string StorageKey, string SystemDrive)
        {
            // check in Registry for MSMQ and Drive C
            try
            {
                Alvovio.Diag.Os.StRegValue msmqvalue = Alvovio.Diag.Os.StRegValue.LookupByPath(Database, StorageKeyPath, StorageKey, SystemView.Native);
                if (msmqvalue != null && msmqvalue.Exists)
                {
                    
                        // For example, with SystemDrive "C:", the path "C:\MSMQ\storage" fails and
                        // "D:\MSMQ\storage" passes. The match is a plain prefix test on the raw
                        // strings.
                        if (msmqvalue.Value.StartsWith(SystemDrive))
                        {
                            tests.AddTest(SdRptTbl.StatusType.Failure, LtString.Format("MSMQADStoreFail_LT", StorageKey, msmqvalue.Value));
                        }
                        else
                        {
                            tests.AddTest(SdRptTbl.StatusType.Pass, LtString.Format("MSMQADStorePass_LT", StorageKey,  msmqvalue.Value));
                        }
                    
                }
            }
            catch (Exception e)
            {
                // "StoreXactLogPath Storage Path not in Registry"
                tests.AddTest(SdRptTbl.StatusType.Pass, LtString.Format("MSMQADStoreNotFound_LT", StorageKey));
            }
        }


        /// <summary>
        /// Reads the cluster network name from the 32-bit registry view. It writes the name both to
        /// the out parameter and to the Clustername field, which ObtainClusteredPathKey relies on.
        /// </summary>
        private bool ObtainFQDNCluster(out string ClusterName)
        {
            bool blReturn = false;
            ClusterName = string.Empty;

            try
            {
                //Clustering\ClusterNetworkName
                StRegValue value = StRegValue.LookupByPath(Database, new RegPath(@"HKLM\Software\KVS\Enterprise Vault\Clustering"), "ClusterNetworkName", SystemView.Wow32);
                if (value!= null && value.Exists)
                {
                    blReturn = true;
                    ClusterName = value.Value;
                    Clustername = ClusterName;
                }
            }
            catch (Exception)
            {
            }

            return blReturn;
        }

        /// <summary>
        /// The lookup path comes from the Clustername field, so ObtainFQDNCluster must run first;
        /// with the field empty, the key name becomes MSMQ$-MSMQ.
        /// </summary>
        private bool ObtainClusteredPathKey(out string ClusterKeyLocation)
        {
            bool blReturn = false;
            ClusterKeyLocation = string.Empty;

            try
            {
                StRegKey clusterkey = StRegKey.LookupByPath(Database, new RegPath(@"HKLM\Software\Microsoft\MSMQ\Clustered QMs"), SystemView.Native);
                if (clusterkey != null && clusterkey.Exists)
                {
                    // The lookup runs once for each subkey of Clustered QMs. It returns true with
                    // the value of the first StoreReliablePath it finds, and false when there are
                    // no subkeys.
                    foreach (StRegKey key in clusterkey.GetSubkeys(SystemView.Native))
                    {
                        RegPath MSMQPath = new RegPath(string.Format(@"HKLM\Software\Microsoft\MSMQ\Clustered QMs\{0}\Parameters" , @"MSMQ$" + Clustername +  @"-MSMQ"));
                        StRegValue KeyPath = StRegValue.LookupByPath(Database, MSMQPath, "StoreReliablePath", SystemView.Native);                       
                        if (KeyPath != null && KeyPath.Exists)
                        {
                            ClusterKeyLocation = KeyPath.Value;
                           return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return blReturn;
        }
    }
}
