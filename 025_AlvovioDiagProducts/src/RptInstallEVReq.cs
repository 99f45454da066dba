using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Database.ProdScan;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reporter in the Pre_Install category. Run produces all of its tests, and the
    /// EVVersion-dependent branches in the checks only make sense after Run has set the version
    /// fields.
    /// </summary>
    public class RptInstallEVReq : Reporter
    {
        /// <summary>
        /// Set at the start of Run from EVVersionStr. Checks compare its integer value (for example
        /// "&gt;= 13" or "&gt;= EV12"), so they depend on the numeric order of the EVVersionType
        /// members.
        /// </summary>
        public EVVersionType EVVersion;
        /// <summary>
        /// Raw version text read in Run. Overview and Title format it, so before Run they show
        /// empty version text.
        /// </summary>
        private string EVVersionStr = string.Empty;
        /// <summary>
        /// Null until SetKbList runs inside Run, and RptKbList returns it as it is, so reading the
        /// list before Run gives null.
        /// </summary>
        private List<RptKb> _RptKb;
        
        #region Cluster API

        /// <summary>
        /// SetLastError is true, so after a failed call the Win32 error can be read with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(@"ClusAPI.dll", EntryPoint = "OpenCluster", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenCluster(String lpszClusterName);

       
        /// <summary>
        /// Retrieves the cluster name and version information.
        /// </summary>
        [DllImport(@"ClusAPI.dll", EntryPoint = "GetClusterInformation", CharSet = CharSet.Unicode)]
        public static extern uint GetClusterInformation(IntPtr  hCluster, System.Text.StringBuilder lpszClusterName, ref uint lpcchClusterName, CLUSTERVERSIONINFO lpClusterInfo);

        /// <summary>
        /// Declared as a class with sequential layout, so an instance is passed to native code by
        /// reference. The ByValTStr fields are laid out inline as fixed character buffers.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class CLUSTERVERSIONINFO
        {
            /// <summary>
            /// Must hold the marshalled size of the structure; the constructor fills it in so
            /// callers need not set it.
            /// </summary>
            public UInt32 dwVersionInfoSize;
            public UInt16 MajorVersion;
            public UInt16 MinorVersion;
            public UInt16 BuildNumber;
            /// <summary>
            /// Inline buffer of 64 characters; with CharSet.Unicode these are UTF-16 characters.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String szVendorId;
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String szCSDVersion;
            public UInt32 dwClusterHighestVersion;
            public UInt32 dwClusterLowestVersion;
            public UInt32 dwFlags;
            public UInt32 dwReserved;

            /// <summary>
            /// Every new instance is ready to pass to GetClusterInformation without further setup.
            /// </summary>
            public CLUSTERVERSIONINFO()
            {
                // Marshal.SizeOf measures the unmanaged layout, including both 64-character inline
                // buffers, not the managed object size.
                this.dwVersionInfoSize = (uint)Marshal.SizeOf(this);
            }
        }

        /// <summary>
        /// Passed as the Locale argument of GetLocaleInfo in ChkLanguage to read the system default
        /// locale; LOCALE_USER_DEFAULT below reads the user default.
        /// </summary>
        private const UInt32 LOCALE_SYSTEM_DEFAULT = 0x800;
        private const UInt32 LOCALE_USER_DEFAULT = 0x400;
        /// <summary>
        /// Returns the locale info (like the Locale Code, shortcut, Country Name etc)
        /// Values retrieved from the GetLocaleInfo() API
        /// </summary>
        [DllImportAttribute("kernel32.dll", EntryPoint = "GetLocaleInfo")]
        private static extern int GetLocaleInfo(UInt32 Locale, UInt32 LCType, [OutAttribute()] System.Text.StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Returns a 16-bit language identifier; ChkLanguage compares the system and user
        /// identifiers as integers.
        /// </summary>
        [DllImportAttribute("kernel32.dll", EntryPoint = "GetSystemDefaultLangID")]
        private static extern ushort GetSystemDefaultLangID();

        [DllImportAttribute("kernel32.dll", EntryPoint = "GetUserDefaultLangID")]
        private static extern ushort GetUserDefaultLangID();

        /// <summary>
        /// Set by ChkMachineDomain, which ChkOs calls. MSMQ, SQL, file server, file share,
        /// Exchange, Outlook, directory-upgrade and privilege checks format it as
        /// "DomainName\UserName".
        /// </summary>
        string UserName;
        /// <summary>
        /// Stays null when no USERDOMAIN row exists. string.Format then renders it as empty, so the
        /// account text starts with a backslash, for example "\jsmith".
        /// </summary>
        string DomainName;

        #endregion Cluster API

        #region Reporter

        /// <summary>
        /// Also used in Run as the scope of the "EVVersion" product variable lookup.
        /// </summary>
        public override string ShortName
        {
            get
            {
                return "EV";
            }
        }       

        public override CategoryType Category
        {
            get
            {
                return CategoryType.Pre_Install;
            }
        }        

        /// <summary>
        /// Built from EVVersionStr, so it carries the version only after Run has read it.
        /// </summary>
        public override string Overview
        {
            get
            {
                return LtString.Format("EV_SysReq_Overview_LT", EVVersionStr);
            }
        }

        public override string Problem
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Chooses the OK or the error title text from the reporter's Status, and passes 2 to
        /// SdVersion.TrimVersion for the version shown in either case.
        /// </summary>
        public override string Title
        {
            get
            {
                if (Status == SdRptTbl.StatusType.OK)
                    return LtString.Format("EV_TitleOK_LT", SdVersion.TrimVersion(EVVersionStr, 2));
                else
                    return LtString.Format("EV_TitleError_LT", SdVersion.TrimVersion(EVVersionStr, 2));
            }
        }

        /// <summary>
        /// Exposes the list built by SetKbList; it is not copied, so changes made through this
        /// property affect the reporter's list.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                return _RptKb;
            }
        }

        /// <summary>
        /// Adds one Info line pointing the reader to antivirus guidance. The line is wrapped with a
        /// single knowledge-base entry through EVUtils.AddTestEX.
        /// </summary>
        private void AntivirusTest()
        {
            TestsSingleCol antivirustests = new TestsSingleCol(true);
            antivirustests.AddTest(SdRptTbl.StatusType.Info, "AntiVirusTest_LT", TextCell.WrapType.NoWrappingAndPadding);
            
            List<RptKb> knowledgeBaseEntries = new List<RptKb> {new RptKb("EVCompChart11_LT", this.Source, 111, "", "http://support.example/docs/TECH48856")   };
            // AddTestEX receives the KB list, the test group and its current status, and returns a
            // TestResultEx whose Tests are checked before use.
            TestResultEx result = EVUtils.AddTestEX(knowledgeBaseEntries, antivirustests, antivirustests.Status, "AntiVirus Test");
          
            // The extended result is used only when it holds tests. Otherwise a plain TestResult
            // with the same group is added, so the line is always reported one way or the other.
            if (result.Tests.AreTestsPresent)
            {
                AddTest(result);
            }
            else
            {
                AddTest(new TestResult("AntivirusTest", antivirustests.Status, "AV_LT", antivirustests));
            }
        }

        /// <summary>
        /// Decides OS support from the collected SdSystem snapshot. The rules differ for EVVersion
        /// values of 13 and above, where only 64-bit systems pass. The verdict, the system name and
        /// any domain or theme lines all go into one test group.
        /// </summary>
        private void ChkOs()
        {            
            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            TestsSingleCol tests = new TestsSingleCol(true);
            TestResultEx result = null;
            List<RptKb> knowledgeBaseEntries = null;
            // Runs first so UserName and DomainName exist for later checks. Any NODOMAIN failure
            // it adds lands in this OS group and affects its status.
            ChkMachineDomain(tests);
            bool os_supported = false;
            bool is_64_compatible = false;
            string error_msg = "OsNotSupported10_LT";
           
            // At version 13 or above, all four conditions must hold: Win32NT, a non-Other platform
            // type, OsType at or after WinXP_32bit in enum order, and x64 architecture. Only then
            // does the theme service check run.
            if ((int)EVVersion >= 13)   //Offical Support for EV 11.0+ is only for 64 bit OS.
            {             
                if ((sys.Platform == PlatformID.Win32NT) && (sys.PlatformType != SdOs.OsPlatformType.Other)
                    && ((int)sys.OsType >= ((int)SdOs.OsType.WinXP_32bit)) && (sys.Architecture == SdOs.OsArchitecture.x64))
                {
                    os_supported = true;
                    //Check Theme Service           
                    ChkThemeService(tests);
                }
                else
                {
                    // Only the failing branch at version 13 or above sets this; it equals the
                    // initial value.
                    error_msg = "OsNotSupported10_LT";
                }
            }
            else
            {
                // Below version 13, the same x64 test only chooses between an Info line and a
                // Warning line below; it does not decide support.
                if ((sys.Platform == PlatformID.Win32NT) && (sys.PlatformType != SdOs.OsPlatformType.Other)
                    && ((int)sys.OsType >= ((int)SdOs.OsType.WinXP_32bit)) && (sys.Architecture == SdOs.OsArchitecture.x64))
                {
                    is_64_compatible = true;
                }

                // Below version 13, any Win32NT non-Other system passes when its OsType is at or
                // after Win2003_32bit. An NT system below Win2003_32bit stays unsupported and
                // keeps the initial "OsNotSupported10_LT" message. Only a non-NT or Other platform
                // gets "OsNotSupported9_LT".
                if ((sys.Platform == PlatformID.Win32NT) && (sys.PlatformType != SdOs.OsPlatformType.Other))
                {
                    if ((int)sys.OsType >= ((int)SdOs.OsType.Win2003_32bit))
                    {
                        os_supported = true;
                        // A supported 32-bit system is still accepted, but the Warning line lowers
                        // the group status.
                        if (is_64_compatible)
                        {
                            tests.AddTest(SdRptTbl.StatusType.Info, "OSCasablancaOK_LT", TextCell.WrapType.NoWrappingAndPadding);
                        }
                        else
                        {
                            tests.AddTest(SdRptTbl.StatusType.Warning, "OSCasablancaErr_LT", TextCell.WrapType.NoWrappingAndPadding);
                        }
                    }
                }
                else
                {
                    error_msg = "OsNotSupported9_LT";
                }
            }
            
            // The system name is listed for every outcome, before the supported or not-supported
            // verdict.
            tests.AddTest(SdRptTbl.StatusType.Info, sys.Name, TextCell.WrapType.NoWrappingAndPadding);

            if (os_supported)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, "OsSupported_LT", TextCell.WrapType.NoWrappingAndPadding);                
            }
            else
            {
                // The failure line uses NoWrapping, unlike the other lines, which use
                // NoWrappingAndPadding.
                tests.AddTest(SdRptTbl.StatusType.Fail, error_msg, TextCell.WrapType.NoWrapping);
            }
            
            knowledgeBaseEntries = new List<RptKb> { new RptKb("EVCompChart11_LT", new ObjectName("EV"), 222, "", "http://support.example/docs/TECH38537") };
            result = EVUtils.AddTestEX(knowledgeBaseEntries, tests, tests.Status, "OS_LT");

            // result can be null only if AddTestEX returns null. In that case, or when it holds no
            // tests, the plain OS_LT result is added instead.
            if (result!=null && result.Tests.AreTestsPresent)
            {
                AddTest(result);
            }
            else
            {
                AddTest(new TestResult("ChkOs", tests.Status, "OS_LT", tests));
            }            
        }

        /// <summary>
        /// Reads the process USERNAME variable of type Dos_Process_LT and the USERDOMAIN variable
        /// from the collected OsVar table. It adds a line only when the domain is missing.
        /// </summary>
        private void ChkMachineDomain(TestsSingleCol tests)
        {
            OsVar username = TableRow<OsVar, OsVarTbl>.Lookup(Db, new SqlWhere(@"Name_LTH='USERNAME' AND Type_LTHD='Dos_Process_LT'"));            
            OsVar userdomain = TableRow<OsVar, OsVarTbl>.Lookup(Db, new SqlWhere(@"Name_LTH='USERDOMAIN'"));

            // Set before the domain test so the NODOMAIN message can name the user.
            UserName = username.Value;

            // A missing USERDOMAIN row adds a Fail line and leaves DomainName unchanged.
            if (userdomain == null)
            {
                tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("NODOMAIN_LT", UserName), TextCell.WrapType.NoWrappingAndPadding);
                return;
            }
            else
            {
                DomainName = userdomain.Value;                
            }
        }

        /// <summary>
        /// Adds an Info line only when the Themes service status is anything other than RUNNING; a
        /// running service adds nothing to the group.
        /// </summary>
        private void ChkThemeService(TestsSingleCol tests)
        {
            //Theme Service

            ServiceTbl.ServiceStatus themeSatus = ServiceInfo.LookupServiceStatus(Db, "Themes");

            if (themeSatus != ServiceTbl.ServiceStatus.RUNNING)
            {
                tests.AddTest(SdRptTbl.StatusType.Info, "THEMESERVICE_LT", TextCell.WrapType.NoWrappingAndPadding);
            }            
        }

        /// <summary>
        /// Reports the virtualization platform detected through WMI queries. Only the first match
        /// counts, because VMWARE is tried before HYPERV in an if/else chain.
        /// </summary>
        private void ChkVirtualServer()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            TestResultEx result = null;
            List<RptKb> knowledgeBaseEntries = null;

            if (EVUtils.WMIQuery("VMWARE"))
            {
                tests.AddTest(SdRptTbl.StatusType.Info, "VMWARE_LT", TextCell.WrapType.NoWrappingAndPadding);                                             
                // Each platform gets its own knowledge-base entry; the reference numbers 222 and
                // 333 are passed as they stand.
                knowledgeBaseEntries = new List<RptKb> { new RptKb("EVCompChart11_LT", this.Source, 222, "", "http://support.example/docs/TECH180094") };
                result = EVUtils.AddTestEX(knowledgeBaseEntries, tests, tests.Status, "Virtual Server");
            }
            else if (EVUtils.WMIQuery("HYPERV"))
            {
               tests.AddTest(SdRptTbl.StatusType.Info, "HYPERVWARE_LT", TextCell.WrapType.NoWrappingAndPadding);                
               knowledgeBaseEntries = new List<RptKb> { new RptKb("EVCompChart11_LT", this.Source, 333, "", "http://support.example/docs/HOWTO75096") };
               result = EVUtils.AddTestEX(knowledgeBaseEntries, tests, tests.Status, "Virtual Server");
            }
            else
            {
                // No platform detected: result stays null, so the plain "VS_LT" result below is
                // used.
                tests.AddTest(SdRptTbl.StatusType.Info, "NOVIRTUAL_LT", TextCell.WrapType.NoWrappingAndPadding);                
            }

            if (result != null && result.Tests.AreTestsPresent)
            {
                AddTest(result);
            }
            else
            {
                AddTest(new TestResult("ChkVM", tests.Status, "VS_LT", tests));
            }            
        }

        /// <summary>
        /// Compares system and user language settings through kernel32 calls. It passes when the
        /// two language identifiers match or when the user language name starts with "ENGLISH"
        /// after trimming and upper-casing.
        /// </summary>
        private void ChkLanguage()
        {
            bool CheckPassed;

            string systemLanguage=string.Empty, userLanguage=string.Empty;
            TestsSingleCol tests = new TestsSingleCol(true);

            try
            {
                CheckPassed=false;

                // Both buffers hold 256 characters, and their Capacity is passed as cchData, so
                // GetLocaleInfo writes no more than that.
                StringBuilder sysrBuffer = new StringBuilder(256);
                StringBuilder userBuffer = new StringBuilder(256);

                // The returned count includes the terminating null; zero means the call failed and
                // leaves the language string empty.
                int CountChar = GetLocaleInfo(LOCALE_SYSTEM_DEFAULT , 2, sysrBuffer, sysrBuffer.Capacity);
                int userCountChar = GetLocaleInfo(LOCALE_USER_DEFAULT , 2, userBuffer, userBuffer.Capacity);
              
                int systemLanguageCode = GetSystemDefaultLangID();
                int userLanguageCode = GetUserDefaultLangID();

                if (CountChar > 0)
                {
                    // Dropping one character from the count removes the terminator. For example, a
                    // return of 8 keeps the first 7 characters.
                    systemLanguage = sysrBuffer.ToString().Substring(0, CountChar - 1);
                }
                if (userCountChar > 0)
                {
                    userLanguage = userBuffer.ToString().Substring(0, userCountChar - 1);
                }

                // This result is replaced by the user-language test below, which sets CheckPassed
                // in both of its branches, so the user language alone decides CheckPassed.
                if(!string.IsNullOrEmpty(systemLanguage) && systemLanguage.Trim().ToUpper().StartsWith("ENGLISH"))
                {
                    CheckPassed = true;
                }

                if(!string.IsNullOrEmpty(userLanguage) && userLanguage.Trim().ToUpper().StartsWith("ENGLISH"))
                {
                    CheckPassed = true;
                }
                else
                {
                    CheckPassed = false;
                }


                //If the language codes from the OS and the User are the same, or the user language is English then we are fine.
                if ((systemLanguageCode == userLanguageCode) || CheckPassed)
                {
                    // For example, equal system and user identifiers give OK even when neither
                    // language is English. Different identifiers with a user language that is not
                    // English give the Fail line naming both languages.
                    tests.AddTest(SdRptTbl.StatusType.OK, "LANGUAGE_LT", TextCell.WrapType.NoWrappingAndPadding);                    
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("NOLANGUAGE_LT", userLanguage, systemLanguage), TextCell.WrapType.NoWrappingAndPadding);
                }

                AddTest(new TestResult("ChkLang", tests.Status, "LS_LT", tests));
            }
            catch (Exception ex)
            {
                // On an exception the error is logged with whatever language text was read so far,
                // and no language test is added to the report.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught in language: " + ex.Message + " " + userLanguage + " " + systemLanguage).Write(Db);
            }
        }
        /// <summary>
        /// Compares the installed EV version against the version being installed. By default the
        /// latest is EV11 and the upgradable minimum is EV10, and EV9 and EV10 targets shift both
        /// down by one. Every branch reports OK status; only the message differs.
        /// </summary>
        private void ChkEVServerVersion()
        {
            try
            {
                EVVersionType _latestEVVersion = EVVersionType.EV11;
                EVVersionType _upgradedEVVersion = EVVersionType.EV10;
                string _trimEV_String = "11.0";
                if (EVVersion == EVVersionType.EV9)
                {
                    _latestEVVersion = EVVersionType.EV9;
                    _upgradedEVVersion = EVVersionType.EV8;
                    _trimEV_String = "9.0";
                }
                else if (EVVersion == EVVersionType.EV10)
                {
                    _latestEVVersion = EVVersionType.EV10;
                    _upgradedEVVersion = EVVersionType.EV9;
                    _trimEV_String = "10.0";
                }
                // Installed version of the EV product from the product scan, mapped to
                // EVVersionType for numeric comparison.
                string EVVersionInstalled = SdProd.GetVersion(Db, "EV");
                EVVersionType EVVtype = EVUtils.GetEVVersionType(EVVersionInstalled);
                TestsSingleCol test = new TestsSingleCol(true);
                // Example: target EV10 with EV9 installed fails the first test, 9 >= 10, and
                // passes the second, 9 >= 9, so it reports EVUPGRADE with "10.0".
                if ((int)EVVtype >= (int)_latestEVVersion)
                {
                    test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("EVLATESTOK_LT", SdVersion.TrimVersion(EVVersionInstalled, 1)), TextCell.WrapType.NoWrappingAndPadding);
                }
                else if ((int)EVVtype >= (int)_upgradedEVVersion)
                {
                    test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("EVUPGRADE_LT", SdVersion.TrimVersion(EVVersionInstalled, 1), _trimEV_String), TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("NOEVUPGRADE_LT", SdVersion.TrimVersion(EVVersionInstalled, 1), _trimEV_String), TextCell.WrapType.NoWrappingAndPadding);
                }
                AddTest(new TestResult("ChkEVVersion", test.Status, "EVSV_LT", test));
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception text, and no version test is added.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught in ChkEVServerVersion: " + ex.ToString()).Write(Db);
            }
        }

        /// <summary>
        /// Checks through SQL whether any vault stores are still unmigrated. The test is always
        /// added, because AddTest sits after the try/catch and every path adds a line first.
        /// </summary>
        private void ChkFSAMigration()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            
            try
            {
                bool fsaResult = true;
                // Connection obtained from EVUtils. A null or closed connection gives the same
                // warning as a failed query.
                CommonDb sqlDb = EVUtils.GetSqlDb(Db);
                if (sqlDb != null && sqlDb.IsConnectionOpen)
                {
                    // The USE statement switches to the EnterpriseVaultDirectory database for the
                    // rest of this batch, so the SELECT that follows runs there.
                    string query = @"USE EnterpriseVaultDirectory
                             SELECT COUNT(*) FROM sys.objects WHERE name=N'UnmigratedVaultStores' AND type='U';";


                    // The first query only tests whether the UnmigratedVaultStores table exists,
                    // so the row count is read only when the table is present.
                    System.Data.DataTable dt = Sql.ExecuteRows(sqlDb, query);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // When the table does not exist, fsaResult stays true and the check
                        // reports OK.
                        if (Convert.ToInt32(dt.Rows[0][0].ToString()) > 0)
                        {
                            query = string.Empty;

                            query = @"USE EnterpriseVaultDirectory
                             SELECT COUNT(*) FROM UnMigratedVaultStores;";

                            System.Data.DataTable dt2 = Sql.ExecuteRows(sqlDb, query);
                            // Any row in the table, for example a count of 1, sets fsaResult to
                            // false and reports FSAMIGRATIONNOTOK.
                            if (dt2 != null && dt2.Rows.Count>0 && Convert.ToInt32(dt2.Rows[0][0].ToString()) > 0)
                            {
                                fsaResult = false;
                            }
                        }

                        if (fsaResult)
                        {
                            tests.AddTest(SdRptTbl.StatusType.OK, "FSAMIGRATIONOK_LT", TextCell.WrapType.NoWrappingAndPadding);
                        }
                        else
                        {
                            tests.AddTest(SdRptTbl.StatusType.Fail, "FSAMIGRATIONNOTOK_LT", TextCell.WrapType.NoWrappingAndPadding);
                        }
                    }
                    else
                    {
                        tests.AddTest(SdRptTbl.StatusType.Warning, "NOFSAConnection_LT", TextCell.WrapType.NoWrappingAndPadding);
                    }                    
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Warning, "NOFSAConnection_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception ex)
            {
                // Logged as ErrorExpected, and the warning line is added so the report still has
                // an FSA entry.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ErrorExpected, "Exception in FSA" + ex.Message).Write(Db);
                tests.AddTest(SdRptTbl.StatusType.Warning, "NOFSAConnection_LT", TextCell.WrapType.NoWrappingAndPadding);
            }

            AddTest(new TestResult("ChkFSAMigration", tests.Status, "FSAMM_LT", tests));
        }

        /// <summary>
        /// Reports whether the current account is a local administrator, using the master variable
        /// IsUserLocalAdmin. The account is shown as "DomainName\UserName" in both the OK and the
        /// Fail message.
        /// </summary>
        private void CheckCurrentUserPrivileges()
        {
            bool isLocalAdmin = false;
            
            try
            {
                isLocalAdmin = Alvovio.Diag.Tables.SdVar.Get<bool>(this.Db, "IsUserLocalAdmin",SdVarTbl.VarType.Master);
                TestsSingleCol tests = new TestsSingleCol(true);
                if (isLocalAdmin)
                {
                    tests.AddTest(SdRptTbl.StatusType.OK,
                                        LtString.Format("USERADMIN_LT", string.Format("{0}\\{1}", DomainName, UserName)),
                                        TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail,
                                     LtString.Format("NOUSERADMIN_LT",string.Format("{0}\\{1}", DomainName, UserName)),
                                     TextCell.WrapType.NoWrappingAndPadding);
                }
                AddTest(new TestResult("ChkAdminUser", tests.Status, "VSA_LT",  tests));
            }
            catch (Exception ex)
            {
                // An exception is logged under Source and skips the test entirely.
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, ex.Message).Write(Db);
                return;
            }
        }

        /// <summary>
        /// Reports whether an EV license is present in the collected summary for the product EV.
        /// When none is found, installed versions below EV8 get a Warning; later versions get a
        /// Fail.
        /// </summary>
        private void ChkLicenses()
        {
            try
            {
                string currentVersion = SdProd.GetVersion(Db, "EV");

                EVVersionType curentVersionType = EVUtils.GetEVVersionType(currentVersion);

                TestsSingleCol tests = new TestsSingleCol(true);
                // An empty list leaves valid false, so the outcome then depends only on the
                // installed version.
                List<Alvovio.Diag.Tables.License> ls = Alvovio.Diag.Tables.License.LookupSummaryLicenseByProduct(Db, "EV");

                bool valid = false;
                foreach (License l in ls)
                {
                    // Only licenses whose Name starts with "EV" are examined; the loop stops at
                    // the first one that sets valid.
                    if (l.Name.StartsWith("EV"))
                    {
                        if (l.Status != LicStatus.Expired 
                            || l.Status != LicStatus.GracePeriod 
                            || l.Status != LicStatus.Valid)
                        {
                            valid = true;
                            break;
                        }

                    }
                }

                if (valid)
                {
                    tests.AddTest(SdRptTbl.StatusType.OK, "EVLicTestOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                else if (curentVersionType < EVVersionType.EV8)
                {
                    tests.AddTest(SdRptTbl.StatusType.Warning, "EVLicTestWrn_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, "EVLicTestFail_LT", TextCell.WrapType.NoWrappingAndPadding);
                }

                AddTest(new TestResult("ChkEVLicense", tests.Status, "LC_LT", tests));
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught in ChkLicenses: " + ex.ToString()).Write(Db);
                return;
            }
            
        }

        /// <summary>
        /// Checks that DCOM is enabled, then whether the active firewall profile affects it. If
        /// DCOM is disabled it adds only the NODCOM failure and returns before the firewall is
        /// examined.
        /// </summary>
        private void FirewallStatus()
        {
            try
            {                
                TestsSingleCol tests = new TestsSingleCol(true);
                bool dcomEnabled = true;
                
                // The native registry view is read first; the opposite view is consulted only when
                // the value is missing or absent there.
                StRegValue val = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", "EnableDCOM", SystemView.Native);
                
                if (val != null && val.Exists)
                {
                   // Only the exact string "N" counts as disabled; any other value, or no value in
                   // either view, leaves DCOM enabled.
                   if (val.Value.Equals("N"))
                   {
                       dcomEnabled = false;
                   }
                }
                else
                {
                    val = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Ole", "EnableDCOM", SystemView.Opposite);
                    if (val != null && val.Exists)
                    {
                        if (val.Value.Equals("N"))
                        {
                            dcomEnabled = false;
                        }
                    }
                }

                if (!dcomEnabled)
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, "NODCOM_LT", TextCell.WrapType.NoWrappingAndPadding);
                    AddTest(new TestResult("ChkDCOM", tests.Status, "DCOM", tests));
                    return;
                }


                // Firewall data comes from the collected scan. No data, or a profile with the
                // firewall off, reports DCOMEnabled as OK.
                WindowsFirewall1 fw = WindowsFirewall1.Lookup(Db);

                TestResultEx result = null;
                List<RptKb> knowledgeBaseEntries = null;
                if (fw != null)
                {
                    Fw1Profile profile = fw.GetCurrentProfile();
                    if (profile != null && profile.FirewallEnabled)
                    {
                        // With the firewall on, TCP port 135 listening across IPv4 and IPv6 gives
                        // Fail; otherwise a Warning is added. Each outcome carries its own
                        // knowledge-base entry.
                        if (fw.GetCurrentProfile().IsTcpPortOpen(135, "*", IpVersion.IPv4v6, null) == PortStatus.LISTENING)
                            {
                                tests.AddTest(SdRptTbl.StatusType.Fail, "DCOMPORT_LT", TextCell.WrapType.NoWrappingAndPadding);

                                knowledgeBaseEntries = new List<RptKb> {new RptKb("EVCompChart11_LT", this.Source, 555, "", "http://support.example/docs/TECH87314")};
                             }
                        else
                             {
                                tests.AddTest(SdRptTbl.StatusType.Warning, "DCOMWRN_LT", TextCell.WrapType.NoWrappingAndPadding);

                                knowledgeBaseEntries = new List<RptKb> { new RptKb("EVCompChart11_LT", this.Source, 444, "", "http://support.example/docs/TECH124260") };
                             }

                        result = EVUtils.AddTestEX(knowledgeBaseEntries, tests, tests.Status, "DCOM_LT");                        
                    }
                    else
                    {
                        tests.AddTest(SdRptTbl.StatusType.OK, "DCOMEnabled_LT", TextCell.WrapType.NoWrappingAndPadding);
                    }
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.OK, "DCOMEnabled_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                
                if (result != null && result.Tests.AreTestsPresent)
                {
                    AddTest(result);
                }
                else
                {
                    AddTest(new TestResult("ChkDCOM", tests.Status, "DCOM_LT", tests));
                }                
            }
            catch (Exception e)
            {
                // Any exception is logged and no DCOM test is added.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " +e.ToString()).Write(Db);
                return;
            }
        }       


        /// <summary>
        /// Delegates to RptMSMQ with the target version and "DomainName\UserName", and adds its
        /// results in the order returned.
        /// </summary>
        void ChkMSMQ()
        {
            RptMSMQ ms = new RptMSMQ(Db, EVVersion, string.Format("{0}\\{1}", DomainName, UserName));            
            foreach (TestResult result in ms.RunTests())
            {
                AddTest(result);
            }            
        }
        
        /// <summary>
        /// Delegates to RptSQLForEV with the same arguments and adds each result it returns.
        /// </summary>
        void ChkSQL()
        {
            RptSQLForEV sf = new RptSQLForEV(Db, EVVersion, string.Format("{0}\\{1}", DomainName, UserName));            
            foreach (TestResult result in sf.RunTests())
            {
                AddTest(result);
            }
            
        }

        /// <summary>
        /// Reports whether an Outlook profile exists. When Outlook is not installed it adds one
        /// Info line under the literal header "Outlook Profile" and returns before the profile
        /// check.
        /// </summary>
        void ChkOutlookProfile()
        {
            TestsSingleCol tests = new TestsSingleCol(true);

            if (!SdProd.IsInstalled(Db, "Outlook"))
            {
                tests.AddTest(SdRptTbl.StatusType.Info, "NoOutlookVer_LT", TextCell.WrapType.NoWrappingAndPadding);
                AddTest(new TestResult("ChkOutlook", tests.Status, "Outlook Profile", tests));
                return;
            }

            if (MsftOutlook.IsProfileAvailable(Db))
            {
                tests.AddTest(SdRptTbl.StatusType.OK, "OUTLOOKPROFILE_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            else
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, "NOOUTLOOKPROFILE_LT", TextCell.WrapType.NoWrappingAndPadding);
            }

            AddTest(new TestResult("ChkOutlook", tests.Status, "OP_LT", tests));
        }

        /// <summary>
        /// Adds the single result RptSharePoint returns; no user or version is passed.
        /// </summary>
        void ChkSP()
        {
            RptSharePoint sp = new RptSharePoint(Db);
            AddTest(sp.RunTest());
        }

        /// <summary>
        /// Adds every result from RptFileServer, which receives the "DomainName\UserName" account
        /// text.
        /// </summary>
        void ChkFileServer()
        {
            RptFileServer fs = new RptFileServer(Db, string.Format("{0}\\{1}", DomainName, UserName));            
            foreach (TestResult result in fs.RunTests())
            {
                AddTest(result);
            }            
        }

        /// <summary>
        /// RptFileShare yields one result, added as it is.
        /// </summary>
        void ChkFileShare()
        {               
            RptFileShare fs = new RptFileShare(Db, string.Format("{0}\\{1}", DomainName, UserName));
            AddTest(fs.RunTest());
        }

        /// <summary>
        /// Checks the browser version from the HKLM Version value in the native view. Version 7 or
        /// later is OK and lower is Fail; any failure reports Error.
        /// </summary>
        void ChkIEVersion()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            try
            {
                StRegValue verVal = StRegValue.LookupByPath(Db, @"HKLM\Software\Microsoft\Internet Explorer", "Version", SystemView.Native);
                // Only the first dot-separated part is parsed. For example, "8.0.7600.16385" gives
                // 8, which passes.
                string[] tokens = verVal.Value.Split('.');
                int major = int.Parse(tokens[0]);

                if (major >= 7)
                    tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("IEOk_LT", SdVersion.TrimVersion(verVal.Value, 1)), TextCell.WrapType.NoWrappingAndPadding);
                else
                    tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("IENotOk_LT", verVal.Value), TextCell.WrapType.NoWrappingAndPadding);
            }
            catch
            {
                // A missing value, a non-numeric first part or any other exception lands here and
                // reports IEVerUnknown with Error status.
                tests.AddTest(SdRptTbl.StatusType.Error, "IEVerUnknown_LT", TextCell.WrapType.NoWrapping);
            }

            AddTest(new TestResult("ChkIE", tests.Status, "IE_LT", tests));
        }

        /// <summary>
        /// Reports the newest .NET version found by GetDotNetVersion. Afterwards it always runs
        /// ChkASPNET and then ChkASP, passing them whether a version was found.
        /// </summary>
        void ChkDotNetVersion()
        {
            TestsSingleCol tests = new TestsSingleCol(true);

            bool ret = false;
            try
            {
                string dotnetVersion;
                string SP_version;

                ret = GetDotNetVersion(out dotnetVersion, out SP_version);

                if (ret)
                {
                    // The service pack text is empty when none was found, so the message can end
                    // with a space.
                    string value = string.Format("{0} {1}", dotnetVersion, SP_version);
                    tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("EVDOTNET_LT", value), TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, "EVNODOTNET_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception)
            {
                tests.AddTest(SdRptTbl.StatusType.Fail, "EVNODOTNET_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            
            AddTest(new TestResult("ChkDotNet", tests.Status, "DOTNETFRAMEWORK_LT", tests));
            ChkASPNET(ret);
            ChkASP(ret);            
        }
        

        /// <summary>
        /// Reports the ASP.NET versions registered on the machine. On Win2008_64bit it adds an OK
        /// line with empty version text and returns without reading the registry.
        /// </summary>
        void ChkASPNET(bool isDotNetSupported)
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (sys.OsType == SdOs.OsType.Win2008_64bit)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("ASPNET_LT", string.Empty), TextCell.WrapType.NoWrappingAndPadding);
                AddTest(new TestResult("chkASPNET", tests.Status, "ASPNETHEADER_LT", tests));
                return;
            }
            try
            {
                StRegKey key = StRegKey.LookupByPath(Db, new RegPath(Win.RegHive.LocalMachine, @"software\microsoft\asp.net"), SystemView.Native);

                if (key == null || !key.Exists)
                {
                    // Falls back to the opposite registry view only when the native view lacks the
                    // key.
                    key = StRegKey.LookupByPath(Db, new RegPath(Win.RegHive.LocalMachine, @"software\microsoft\asp.net"), SystemView.Opposite);
                }

                if (key == null || !key.Exists)
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, "ASPNETNOT_LT", TextCell.WrapType.NoWrappingAndPadding);
                    AddTest(new TestResult("chkASPNET", tests.Status, "ASPNETHEADER_LT", tests));
                    return;
                }
                bool supported = false;
                // Subkeys are read in the native view even when the key was found in the opposite
                // view.
                foreach (StRegKey subkey in key.GetSubkeys(SystemView.Native))
                {
                    StRegValue val = subkey.GetValue("AssemblyVersion");
                    if (val != null && val.Exists)
                    {
                        // Every subkey with an AssemblyVersion adds its own OK line. Any one at or
                        // above "2.0" sets supported; for example, "1.1.4322.0" and "2.0.50727.0"
                        // give two lines and supported true.
                        tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("ASPNET_LT", SdVersion.TrimVersion(val.Value, 1)), TextCell.WrapType.NoWrappingAndPadding);

                        //we just want to know whether v2.0 or later is present or not
                        SdVersion v = new SdVersion(SdVersion.Type.VersionDecimal, val.Value);
                        if (SdVersion.IsResultGreaterThanOrEqual(v.CompareTo("2.0")))
                        {
                            supported = true;
                        }
                    }
                }

                if (supported)
                {
                    tests.AddTest(SdRptTbl.StatusType.OK, "ASPNETOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, "ASPNETNotOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                AddTest(new TestResult("chkASP", tests.Status, "ASPNETHEADER_LT", tests));


            }
            catch (Exception ex)

            {
                // On an exception only the log entry is written, and no ASP.NET test appears.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ErrorExpected, ex.Message).Write(Db);
            }
        }

        /// <summary>
        /// Reports whether ASP is enabled in IIS. Win2008_64bit short-cuts to OK, and a missing IIS
        /// product gives Fail. Otherwise the IIS version picks the metabase or the configuration
        /// reader.
        /// </summary>
        void ChkASP(bool isDotNetSupported)
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if(sys.OsType==SdOs.OsType.Win2008_64bit)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("ASPOk_LT", string.Empty), TextCell.WrapType.NoWrappingAndPadding);
                AddTest(new TestResult("chkASP", tests.Status, "ASP_LT", tests));
                return;
            }
            try
            {
                if (!SdProd.IsInstalled(Db, "MsftIIS"))
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("ASPFail_LT", string.Empty), TextCell.WrapType.NoWrappingAndPadding);
                    AddTest(new TestResult("chkASP", tests.Status, "ASP_LT", tests));
                    return;
                }
                SdVersion v = new SdVersion(SdVersion.Type.VersionDecimal, SdProd.GetVersion(Db, "MsftIIS"));
                bool aspFound = false;
                // For example, IIS "6.0" compares LessThan "7.0" and uses ChkASPinIIS6; "7.5" uses
                // ChkASPinIIS7.
                if (v.CompareTo("7.0") == SdVersion.Result.LessThan)
                {
                    aspFound = ChkASPinIIS6();
                }
                else
                { 
                    aspFound = ChkASPinIIS7();
                }
                if (aspFound)
                {
                    tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("ASPOk_LT", string.Empty), TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Fail, LtString.Format("ASPFail_LT", string.Empty), TextCell.WrapType.NoWrappingAndPadding);
                }
                AddTest(new TestResult("chkASP", tests.Status, "ASP_LT", tests));
            }
            catch (Exception ex)
            {
                // Exceptions from either reader, such as a parse failure in ChkASPinIIS6, are
                // logged here, and no ASP test is added.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ErrorExpected, ex.Message).Write(Db);
            }
        }

        /// <summary>
        /// Scans every WebSvcExtRestrictionList property. Each value is split on ';' into entries
        /// and each entry on ','; it returns true on the first entry whose fourth field is exactly
        /// "ASP" and whose first field parses to 1.
        /// </summary>
        bool ChkASPinIIS6()
        {
            List<IISProperty> webExtProps = IISProperty.LookupByName(Db, "WebSvcExtRestrictionList");

            if (webExtProps != null && webExtProps.Count > 0)
            {
                foreach (IISProperty prop in webExtProps)
                {
                    string[] extensions = prop.Value.Split(';');
                    if (extensions == null || extensions.Length <= 0)
                        return false;
                    Diag.Framework.DebugLog.Current.WriteAlways(DebugLog.EntryType.Info, @"Got extensions");
                    foreach(string ext in extensions)
                    {
                        string [] tokens = ext.Split(',');
                        // Example: the entry "1,path,0,ASP,desc" has tokens[0] "1" and tokens[3]
                        // "ASP", so the method returns true. An ASP entry starting with "0" is
                        // skipped and scanning continues.
                        if (tokens != null && tokens.Length > 3 && tokens[3].CompareTo(@"ASP")==0)
                        {
                            // int.Parse throws on a non-numeric first field; the exception reaches
                            // the catch in ChkASP.
                            int status = int.Parse(tokens[0].Trim());
                            if (status == 1)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the isapiCgiRestriction collection at the APPHOST level. The first entry whose
        /// groupId is "ASP" decides the result through its "allowed" attribute; any exception
        /// yields false.
        /// </summary>
        bool ChkASPinIIS7()
        {
            try
            {
                Alvovio.Diag.Framework.WinApi.IIS7.AppHostAdminManager manager = new Alvovio.Diag.Framework.WinApi.IIS7.AppHostAdminManager();
                if (manager == null)
                    return false;

                Alvovio.Diag.Framework.WinApi.IIS7.IAppHostElement addCache = manager.GetAdminSection("system.webServer/security/isapiCgiRestriction", "MACHINE/WEBROOT/APPHOST");
                
                uint cnt = addCache.Collection.Count;
                for (uint i = 0; i < cnt; i++)
                {
                    Alvovio.Diag.Framework.WinApi.IIS7.IAppHostElement ele = addCache.Collection[i];

                    string path = ScIISLogs.GetIIS7Property(ele, "path");
                    string groupId = ScIISLogs.GetIIS7Property(ele, "groupId");

                    // Only the first ASP entry is examined: the method returns true or false from
                    // this block without reading later entries.
                    if (groupId.CompareTo(@"ASP") == 0)
                    {
                        //a match     
                        bool val = bool.Parse(ScIISLogs.GetIIS7Property(ele, "allowed"));
                        if (val)
                            return true;
                        
                        return false;
                    }

                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        
        /// <summary>
        /// Finds the most recent .NET Framework version under the NDP key in the native view. Each
        /// subkey's Version is read directly, or from its Setup or Full child. The last subkey in
        /// GetSubkeys order that yields an existing value wins, along with its SP value.
        /// </summary>
        bool GetDotNetVersion(out string dotnetVersion, out string SP)
        {

            StRegKey key = StRegKey.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP", SystemView.Native);
            
            if (key == null || !key.Exists)
            {
                // No NDP key: both out values are empty and the method returns false.
                dotnetVersion = string.Empty;
                SP = string.Empty;
                return false;
            }

           

            StRegValue Version=null;
            StRegValue SP_val=null;
            
            foreach (StRegKey subkey in key.GetSubkeys(SystemView.Native))
            {
                try
                {
                        StRegValue val = subkey.GetValue("Version");
                        StRegValue val2 = subkey.GetValue("SP");
                    if (val == null || !val.Exists)
                    {
                        //Lookup the value under Setup
                        StRegKey setupKey = StRegKey.LookupByPath(Db,@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\" + subkey.Name + "\\Setup", SystemView.Native);
                        if (setupKey == null || !setupKey.Exists) // .NET 4 keeps it under Full
                            setupKey = StRegKey.LookupByPath(Db,@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\" + subkey.Name + "\\Full", SystemView.Native);
                        
                        if (setupKey != null && setupKey.Exists)
                        {                            
                            val = setupKey.GetValue("Version");
                            // A version found under Setup or Full carries no SP, so any service
                            // pack from an earlier subkey is cleared along with the version it
                            // belonged to.
                            val2 = null;
                        }
                        
                    }

                    // Only a value that exists replaces an earlier one, so a subkey without a
                    // version keeps the earlier good value.
                    if (val != null && val.Exists)
                    {
                        
                        // Example: v2.0.50727 with Version "2.0.50727.4927" and SP "2", followed
                        // by v4 with only Full\Version "4.0.30319", ends with "4.0.30319" and
                        // empty SP text.
                        Version = val;
                        SP_val = val2;
                    }
                }
                catch (Exception )
                {
                }
            }

            if (SP_val != null && SP_val.Exists)
            {
                // The SP value is prefixed with "SP ", so a value of "2" becomes "SP 2".
                SP = "SP " + SP_val.Value;
            }
            else
            {
                SP = string.Empty;
            }

            if (Version != null && Version.Exists)
            {
                dotnetVersion = Version.Value;
                return true;
            }
            
            dotnetVersion = string.Empty;
            return false;
        }

        /// <summary>
        /// Lists every fixed drive with its total and free space, and adds a Warning for each whose
        /// AvailFreeSpaceI is below the threshold constant. Removable and network drives are
        /// skipped, and with none found an empty group is still added.
        /// </summary>
        void ChkDiskStorage()
        {    
            TestsSingleCol tests = new TestsSingleCol(true);
            ICollection<FsDrive> drives = TableRow<FsDrive, FsDriveTbl>.LookupList(Db);
            foreach (FsDrive drive in drives)
            {
                if (drive.DriveType == System.IO.DriveType.Fixed)
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, LtString.Format("EVDiskSpaceInfo_LT", drive.Name, drive.TotalSizeStr, drive.AvailFreeSpaceStr), TextCell.WrapType.NoWrappingAndPadding);
                    
                    if (drive.AvailFreeSpaceI < 1072693248)
                        tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("DiskSpaceWrn_LT", drive.Name), TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            AddTest(new TestResult("ChkDiskStorage", tests.Status, "DS_LT", tests));
        }

        /// <summary>
        /// Reports whether DisableLoopbackCheck is set in the native registry view. Every line it
        /// adds is Info, so this group never raises a warning or failure.
        /// </summary>
        void ChkDisableLoopback()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
          
            try
            {
                StRegValue val = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa", "DisableLoopbackCheck", SystemView.Native);
                // Only a DWORD of exactly 1 counts as set; a missing value, any other number or an
                // exception gives the NODISABLELOOPBACKCHECK line.
                if (val != null && val.DwordValue == 1)
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, "DISABLELOOPBACKCHECK_LT", TextCell.WrapType.NoWrappingAndPadding);

                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, "NODISABLELOOPBACKCHECK_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception )
            {
                tests.AddTest(SdRptTbl.StatusType.Info, "NODISABLELOOPBACKCHECK_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            AddTest(new TestResult("ChkDLBReg", tests.Status, "RGCDisableLoopbackCheck_LT", tests));
        }

        /// <summary>
        /// Same pattern as ChkDisableLoopback, for DisableStrictNameChecking under the LanmanServer
        /// parameters; only a DWORD of 1 counts as set.
        /// </summary>
        void ChkDisableStrictNameChecking()
        {
            TestsSingleCol tests = new TestsSingleCol(true);

            try
            {
                StRegValue val = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LanmanServer\Parameters", "DisableStrictNameChecking", SystemView.Native);
                if (val != null && val.DwordValue == 1)
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, "DISABLESTRICTNAMECHECKING_LT", TextCell.WrapType.NoWrappingAndPadding);

                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, "NODISABLESTRICTNAMECHECKING_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception )
            {
                tests.AddTest(SdRptTbl.StatusType.Info, "NODISABLESTRICTNAMECHECKING_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            AddTest(new TestResult("ChkDLBReg", tests.Status, "RGCDisableStrictNameChecking_LT", tests));
        }

        /// <summary>
        /// Lists processor models numbered from 1, capped at the collected package count, then
        /// checks the logical core count. Fewer than 4 cores adds two Warning lines; otherwise the
        /// count is reported as OK.
        /// </summary>
        void ChkProcessors()
        {
            TestsSingleCol test = new TestsSingleCol(true);
            int numLogicalCores = LogicalCpu.LookupCoreCount(Db);
            int numPackages = LogicalCpu.LookupPackageCount(Db);
            List<CpuModelInfo> modelInfos = CpuModelInfo.LookupAll(Db);
            int numProcessors = 1;
            foreach (CpuModelInfo info in modelInfos)
            {
                for (int i = 0; i < info.Count && numProcessors <= numPackages; i++)
                    test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("ProcessorInfo_LT", numProcessors++, info.Model), TextCell.WrapType.NoWrappingAndPadding);
            }
            // Subtracting 1 undoes the final post-increment, so the count equals the number of
            // model lines printed.
            test.AddTest(SdRptTbl.StatusType.Info, LtString.Format("ProcessroCount_LT", numProcessors-1), TextCell.WrapType.NoWrappingAndPadding);
            if (numLogicalCores < 4)
            {
                test.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("CoreCount_LT", numLogicalCores), TextCell.WrapType.NoWrappingAndPadding);
                test.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("CoreWrn_LT", numLogicalCores), TextCell.WrapType.NoWrappingAndPadding);
            }
            else
            {
                test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("CoreCount_LT", numLogicalCores), TextCell.WrapType.NoWrappingAndPadding);
            }
            AddTest(new TestResult("ChkProcessors", test.Status, "Processor_LT", test));
        }

        /// <summary>
        /// Lists physical and virtual memory, each divided by the same constant, then warns on low
        /// physical memory and on a small page file. The physical-memory limit depends on
        /// EVVersion.
        /// </summary>
        void ChkMemory()
        {
            TestsSingleCol test = new TestsSingleCol(true);
            Memory mem = DbVarClass<Memory>.Lookup(Db, App.Current.ExecutionDir);
            test.AddTest(SdRptTbl.StatusType.Info, LtString.Format("PhyMem_LT", mem.TotalPhys / 1047552), TextCell.WrapType.NoWrappingAndPadding);
            test.AddTest(SdRptTbl.StatusType.Info, LtString.Format("AvailPhyMem_LT", mem.AvailPhys / 1047552), TextCell.WrapType.NoWrappingAndPadding);
            test.AddTest(SdRptTbl.StatusType.Info, LtString.Format("VirMem_LT", mem.TotalVirtual / 1047552), TextCell.WrapType.NoWrappingAndPadding);
            test.AddTest(SdRptTbl.StatusType.Info, LtString.Format("AvailVirtMem_LT", mem.AvailVirtual / 1047552), TextCell.WrapType.NoWrappingAndPadding);

            ulong limit = 1; // limit * 1GB
            // At version 13 or above the limit multiplier is 8; otherwise it stays 1.
            if ((int)EVVersion >= 13)
                limit = 8; // limit * 1GB

            if (mem.TotalPhys < (1072693248UL * limit))
            {
                test.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("MemoryWrn_LT", limit), TextCell.WrapType.NoWrappingAndPadding);
            }
            // The product with 1.5 is a double, so the comparison is done in floating point.
            // Example: physical 4000 and page file 6000 gives 6000 <= 6000, so the warning is
            // added.
            if (mem.TotalPageFile <= mem.TotalPhys * 1.5)
            {
                // The message shows TotalPhys divided by 1 << 20, which is 1,048,576, using
                // integer division.
                test.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("MemPageWrn_LT", mem.TotalPhys / (1<<20)), TextCell.WrapType.NoWrappingAndPadding);
            }
            
            AddTest(new TestResult("ChkMemory", test.Status, "EVMemory_LT", test));
        }

        /// <summary>
        /// Checks for mmc.exe under System32 of the collected SystemRoot. A missing file, or any
        /// exception such as a missing SystemRoot row, gives Fail; otherwise the file version is
        /// shown.
        /// </summary>
        void ChkMMC()
        {
            TestsSingleCol test = new TestsSingleCol(true);
            try
            {
                OsVar sysroot = TableRow<OsVar, OsVarTbl>.Lookup(Db, new SqlWhere(@"Name_LTH='SystemRoot'"));

                string path = sysroot.Value + @"\System32\mmc.exe";
                FileInfo mmcExe = (FileInfo)FileInfo.LookupByPath(Db, path, SystemView.Native);
                if (mmcExe == null || !mmcExe.Exists)
                {
                    test.AddTest(SdRptTbl.StatusType.Fail, "MMCErr_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
                else
                {
                    test.AddTest(SdRptTbl.StatusType.OK, LtString.Format("MMC_LT", mmcExe.Version.Version), TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception)
            {
                test.AddTest(SdRptTbl.StatusType.Fail, "MMCErr_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            AddTest(new TestResult("ChkMMC", test.Status, "MMCV_LT", test));
        }

        /// <summary>
        /// Tries MMCVersionInfo first and returns its numbers on success. If it throws, fixed
        /// values are used instead: 1.2 on Win2008_64bit and 1.1 on any other OS type.
        /// </summary>
        void GetMMCVersion(out long Major, out long minor)
        {
            try
            {
                MMCVersionInfo oMMCVersion = new MMCVersionInfo();
                Major = 0;
                minor = 0;
                oMMCVersion.GetMMCVersion(ref Major, ref minor);
                return;
            }
            catch (Exception)
            {
            }

            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (sys.OsType == SdOs.OsType.Win2008_64bit)
            {
                Major = 1;
                minor = 2;
            }
            else
            {
                Major = 1;
                minor = 1;
            }
        }

        /// <summary>
        /// Reads the clussvc file version through WMI on localhost under a fixed folder path. Empty
        /// text means no cluster (Info); version 5.2 or above gives ClusterOk; lower gives
        /// ClusterNotOk, still with OK status.
        /// </summary>
        void ChkMSCS()
        {
            TestsSingleCol tests = new TestsSingleCol(true);
            try
            {
                string filePath = @"C:\Windows\Cluster";

                WMIRegHelper wm = new WMIRegHelper("localhost", false);
                string fileVersFromWmi = wm.GetRemoteFileInfo("localhost", filePath, "clussvc");
                if (!String.IsNullOrEmpty(fileVersFromWmi))
                {
                    SdVersion vers = new SdVersion(SdVersion.Type.VersionDecimal, fileVersFromWmi);
                    if (SdVersion.IsResultGreaterThanOrEqual(vers.CompareTo("5.2")))
                    {
                        tests.AddTest(SdRptTbl.StatusType.OK, "ClusterOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                    }
                    else if (SdVersion.IsResultGreaterThanOrEqual(vers.CompareTo("6")))
                    {
                        tests.AddTest(SdRptTbl.StatusType.OK, "ClusterOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                    }
                    else
                    {
                        tests.AddTest(SdRptTbl.StatusType.OK, "ClusterNotOk_LT", TextCell.WrapType.NoWrappingAndPadding);
                    }
                }
                else
                {
                    tests.AddTest(SdRptTbl.StatusType.Info, "NoCluster_LT", TextCell.WrapType.NoWrappingAndPadding);
                }
            }
            catch (Exception)
            {
                // Any WMI or version-parsing exception is reported the same way as no cluster
                // found.
                tests.AddTest(SdRptTbl.StatusType.Info, "NoCluster_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            AddTest(new TestResult("ChkMSCS", tests.Status, "MSCSHEADER_LT", tests));
        }

        /// <summary>
        /// An installed MsftPowerShell product reports OK with its version; a missing one adds a
        /// Warning.
        /// </summary>
        void ChkPowerShell()
        {
            bool powerShellInstalled = SdProd.IsInstalled(Db, "MsftPowerShell");

            TestsSingleCol tests = new TestsSingleCol(true);

            if (powerShellInstalled)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("POWERSHELL_LT", SdProd.GetVersion(Db, "MsftPowerShell")), TextCell.WrapType.NoWrappingAndPadding);
            }
            else
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, "NOPOWERSHELL_LT", TextCell.WrapType.NoWrappingAndPadding);
            }

            AddTest(new TestResult("ChkPS", tests.Status, "PowerShellHEADER_LT", tests));            
        }
        
        /// <summary>
        /// RptCentera.RunTests returns a result added as one entry.
        /// </summary>
        void ChkCentera()
        {
            RptCentera centeraRpt = new RptCentera(Db);
            AddTest(centeraRpt.RunTests());            
        }

        /// <summary>
        /// Passes EVVersion to RptDomino and adds each returned result in order.
        /// </summary>
        void ChkLotusDomino()
        {
            RptDomino dominoRpt = new RptDomino(Db, EVVersion);
            foreach (TestResult result in dominoRpt.RunTests())
            {
                AddTest(result);
            }
        }
        
        /// <summary>
        /// RptIIS receives the target version; its RunTests output is added as one entry.
        /// </summary>
        void ChkIIS()
        {           
            RptIIS iissrpt = new RptIIS(Db, EVVersion);
            AddTest(iissrpt.RunTests());
        }

        /// <summary>
        /// Runs RptIndexing only when the EVVersion value is 13 or above; otherwise it adds
        /// nothing.
        /// </summary>
        void ChkIndexRequirement()
        {
            if ((int)EVVersion >= 13)
            {
                RptIndexing idx = new RptIndexing(Db, EVVersion);
                AddTest(idx.RunTests());
            }
        }

        /// <summary>
        /// Adds every result from RptVCSForEV in the order returned.
        /// </summary>
        void ChkVCS()
        {
            RptVCSForEV vcs = new RptVCSForEV(Db);
            foreach (TestResult result in vcs.RunTests())
            {
                AddTest(result);
            }
        }

        /// <summary>
        /// Run calls this only when EV is already installed, and it also needs a version value of
        /// 13 or above, so both conditions must hold for the test to appear.
        /// </summary>
        void CheckDirectoryDBUpgrade()
        {

            //Block this test until EV has an upgrade option w/o uninstalling previous version.
            if ((int)EVVersion < 13)
                return;

            RptDirDBUpgrade dirDbTest = new RptDirDBUpgrade(Db, EVVersion, string.Format("{0}\\{1}", DomainName, UserName));
            AddTest(dirDbTest.RunTest());
        }
        
        /// <summary>
        /// RptExchange receives the version and the account text; RunTest returns a sequence whose
        /// results are all added.
        /// </summary>
        void ChkExchangeVersion()
        {
            RptExchange exch = new RptExchange(Db, EVVersion, string.Format("{0}\\{1}", DomainName, UserName));
            foreach (TestResult result in exch.RunTest())
            {
                AddTest(result);
            }            
        }

        /// <summary>
        /// The Outlook helper receives the same version and account text, and each result it
        /// returns is added.
        /// </summary>
        void ChkOutlookServicePack()
        {
            Outlook olk = new Outlook(Db, EVVersion, string.Format("{0}\\{1}", DomainName, UserName));            
            foreach (TestResult result in olk.RunTest())
            {
                AddTest(result);
            }            
        }

        /// <summary>
        /// Reports MDAC from the FullInstallVer registry value. Any existing value reports OK, with
        /// the text mapped by ChkMDACVersion, even when that mapping is empty.
        /// </summary>
        void ChkMDAC()
        {
            string testCategory = "ChkMDAC";
            try
            {
                StRegValue oFullInstallVer = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\DataAccess", "FullInstallVer", SystemView.Native);
                if (oFullInstallVer != null)
                {
                    // RptTestSingleCol builds the result from the category, status and message
                    // directly, without a TestsSingleCol group.
                    AddTest(new RptTestSingleCol(testCategory, SdRptTbl.StatusType.OK, LtString.Format("MDACVer_LT", ChkMDACVersion(oFullInstallVer.Value))));
                }
                else
                {
                    AddTest(new RptTestSingleCol(testCategory, SdRptTbl.StatusType.Fail, "NOMDACVer_LT"));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and no MDAC test is added.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(Db);
            }
        }

        /// <summary>
        /// Maps an MDAC version string to text from EVUtils.MDACAllowedVersion by prefix. The tests
        /// run in order and a later match overwrites an earlier one, so the longest listed prefix
        /// wins. With no match the result stays empty.
        /// </summary>
        string ChkMDACVersion(string regValue)
        {
            string size_mdac = string.Empty;
            if (regValue.StartsWith("2.6"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.6",out size_mdac);
                
            }
            if (regValue.StartsWith("2.61"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.61", out size_mdac);
            }

            if (regValue.StartsWith("2.62"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.62", out size_mdac);
            }

            if (regValue.StartsWith("2.7"))
            {              
                EVUtils.MDACAllowedVersion().TryGetValue("2.7", out size_mdac);
            }

            if (regValue.StartsWith("2.71"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.71", out size_mdac);
            }

            if(regValue.StartsWith("2.8"))
            {               
                EVUtils.MDACAllowedVersion().TryGetValue("2.8", out size_mdac);
            }

            // Example: "2.81.1117.0" matches "2.8" first and then "2.81", so the entry for "2.81"
            // is returned.
            if (regValue.StartsWith("2.81"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.81", out size_mdac);
            }

            if (regValue.StartsWith("2.82"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("2.82", out size_mdac);
            }

            if (regValue.StartsWith("6.1.7601.17514"))
            {
                EVUtils.MDACAllowedVersion().TryGetValue("6.1.7601.17514", out size_mdac);
            }
          
            return size_mdac;
        }

        /// <summary>
        /// Always adds one Warning line with no condition, so on EV12 or later this group is never
        /// OK.
        /// </summary>
        void ChkIMAPPort()
        {
            TestsSingleCol tests = new TestsSingleCol(true);

            tests.AddTest(SdRptTbl.StatusType.Warning, "IMAPPORT_LT", TextCell.WrapType.NoWrappingAndPadding);

            AddTest(new TestResult("ChkIMAPPort", tests.Status, "IMAPPorts_LT", tests));
        }
        /// <summary>
        /// Three independent parts share one group: the WAS and NetTcpActivator services both
        /// RUNNING, the WCF HTTPActivation registry key present, and an extra Warning on
        /// Win2012_64bit.
        /// </summary>
        void ChkWCFActivation()
        {

            TestsSingleCol tests = new TestsSingleCol(true); 

            bool activationServiceAvailable=false;
            ServiceTbl.ServiceStatus ws = ServiceInfo.LookupServiceStatus(Db, "WAS");
            ServiceTbl.ServiceStatus Activatorss = ServiceInfo.LookupServiceStatus(Db, "NetTcpActivator");
            
            // A stopped or unknown status for either service gives the Warning below.
            if (Activatorss == ServiceTbl.ServiceStatus.RUNNING && ws == ServiceTbl.ServiceStatus.RUNNING)
            {
                activationServiceAvailable = true;
            }

            if (activationServiceAvailable)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, LtString.Format("WCFACTIVATIONSERVICEOK_LT", "Net.Tcp Listener Adapter"), TextCell.WrapType.NoWrappingAndPadding);
            }
            else
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("WCFACTIVATIONSERVICEERROR_LT", "Net.Tcp Listener Adapter"), TextCell.WrapType.NoWrappingAndPadding);
            }

           

            // Only the key's existence is tested, in the native registry view; no values under it
            // are read.
            StRegKey key = StRegKey.LookupByPath
                                (Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0\Setup\Windows Communication Foundation\HTTPActivation", SystemView.Native);

            if (key != null && key.Exists)
            {
                tests.AddTest(SdRptTbl.StatusType.OK, "WCFHTTPACTIVATIONSERVICEOK_LT", TextCell.WrapType.NoWrappingAndPadding);
            }
            else
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, "WCFHTTPACTIVATIONSERVICEERROR_LT", TextCell.WrapType.NoWrappingAndPadding);
            }


            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (sys.OsType == SdOs.OsType.Win2012_64bit)
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, "EVWIN12_LT", TextCell.WrapType.NoWrappingAndPadding);
            }

            AddTest(new TestResult("ChkWCFActivation", tests.Status,"EVSR_LT",tests));
        }

        /// <summary>
        /// Always adds a single Warning line, like ChkIMAPPort.
        /// </summary>
        void ChkNetTcpListener()
        {
            TestsSingleCol tests = new TestsSingleCol(true);

            tests.AddTest(SdRptTbl.StatusType.Warning, "NETTCPLISTNER_LT", TextCell.WrapType.NoWrappingAndPadding);

            AddTest(new TestResult("ChkNetTcpListener", tests.Status, "TCPAS_LT", tests));
            
        }

        /// <summary>
        /// Warns when the FullProductVersion registry value shows the SMRM adapter is installed.
        /// Otherwise the group stays empty and is still passed through AddTestEX with its
        /// knowledge-base entry.
        /// </summary>
        void ChkSMRM()
        {
            TestResultEx result = null;
            List<RptKb> knowledgeBaseEntries = null;
            TestsSingleCol tests = new TestsSingleCol(true);

            // CollectValueOf is used here, where the other registry checks use LookupByPath.
            StRegValue Smrm = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Enterprise Vault Adapter for Secure Messaging and Rights Management", "FullProductVersion", SystemView.Native);
               

            if (Smrm != null && Smrm.Exists)
            {
                tests.AddTest(SdRptTbl.StatusType.Warning, "SMRMWARNING_LT", TextCell.WrapType.NoWrappingAndPadding);
            }

            knowledgeBaseEntries = new List<RptKb> { new RptKb("EVCompChart11_LT", this.Source, 888, "", "http://support.example/docs/DOC5214") };
            result = EVUtils.AddTestEX(knowledgeBaseEntries, tests, tests.Status, "Secure Messaging and Rights Management (SMRM)");

            if (result != null && result.Tests.AreTestsPresent)
            {
                AddTest(result);
            }
            else
            {
                // The fallback result has an empty test name, unlike the other checks.
                AddTest(new TestResult("", tests.Status, "SMRMHEADER_LT", tests));
            }
            
        }

        /// <summary>
        /// Rebuilds _RptKb for the target version. EV10 and EV11 get their own install and
        /// compatibility entries; any other value, including EV9 and EV12, gets the default pair
        /// numbered 90 and 91.
        /// </summary>
        void SetKbList()
        {
            _RptKb = new List<RptKb>();

            switch (this.EVVersion)
            {                 
                case EVVersionType.EV10:
                    _RptKb.Add(this.NewKb("EVInstal10_LT", 100, "", "http://support.example/business/support/index?page=content&id=DOC6590"));
                    _RptKb.Add(this.NewKb("EVCompChart10_LT", 101, "", "http://support.example/business/support/index?page=content&id=TECH38537"));
                    break;
                case EVVersionType.EV11:
                    _RptKb.Add(this.NewKb("EVInstal11_LT", 110, "", "http://support.example/docs/DOC7077"));
                    _RptKb.Add(this.NewKb("EVCompChart11_LT", 111, "", "http://support.example/business/support/index?page=content&id=TECH38537"));
                    break;
                default:
                    _RptKb.Add(this.NewKb("EVInstal09_LT", 90, "", "http://support.example/business/support/index?page=content&id=DOC5643"));
                    _RptKb.Add(this.NewKb("EVCompChart09_LT", 91, "", "http://support.example/business/support/index?page=content&id=TECH38537"));
                    break;
            }            
        }

        /// <summary>
        /// Wraps a header text in a new one-element Header list.
        /// </summary>
        private List<Header> AddReportHeader(string headerText)
        {
            List<Header> hdrs = new List<Header>
                                {
                                    new Header(headerText)                                    
                                };
            return hdrs;
        }
     

        #endregion Reporter

        /// <summary>
        /// Runs every check in a fixed order and returns OK when all of them complete. Most checks
        /// catch their own exceptions; an exception escaping one that does not, such as ChkOs or
        /// ChkMemory, skips the remaining checks, is logged, and makes the result Failed.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // Error remains only if control leaves without reaching either assignment below.
            SdCmdTbl.Status status = SdCmdTbl.Status.Error;
           
            try
            {
                // Both values must be set before SetKbList and the checks, which branch on
                // EVVersion.
                EVVersionStr = SdProdVar.Get<string>(Db, "EVVersion", ShortName);
                EVVersion = EVUtils.GetEVVersionType(EVVersionStr);

                //Build This Kb list based on EVVersion.
                SetKbList();
                   
                AntivirusTest();

                // Must precede the checks that use "DomainName\UserName", since ChkMachineDomain
                // is called inside it.
                ChkOs();                

                ChkVirtualServer();

                ChkLanguage();

                // Version, FSA migration, directory-upgrade and license checks need an installed
                // EV and are skipped when it is absent.
                if (SdProd.IsInstalled(Db, "EV"))
                {
                    ChkEVServerVersion();
                    ChkFSAMigration();
                    CheckDirectoryDBUpgrade();
                    ChkLicenses();
                }

                CheckCurrentUserPrivileges();

                FirewallStatus();                

                ChkMSMQ();

                ChkSQL();

                ChkExchangeVersion();

                ChkOutlookServicePack();

                
                ChkOutlookProfile();

                ChkSP();

                ChkFileServer();

                ChkFileShare();
                
                ChkCentera();

                ChkIIS();
             
                ChkIEVersion();

                ChkDotNetVersion();

                ChkDiskStorage();

                ChkVCS();
                
                ChkLotusDomino();               

                ChkDisableLoopback();

                ChkDisableStrictNameChecking();

                ChkProcessors();
                
                ChkMemory();

                ChkMMC();

                ChkMSCS();

                ChkPowerShell();

                // Compares the numeric enum values, so EV12 and every later member run these four
                // checks.
                if ((int)EVVersion >= (int)EVVersionType.EV12)
                {
                    ChkIMAPPort();
                    ChkWCFActivation();
                    ChkNetTcpListener();
                    ChkSMRM();
                }

                ChkIndexRequirement();
              
                // Reached only when no exception escaped any check.
                status = SdCmdTbl.Status.OK;

            }
            catch (Exception ex)
            {
                status = SdCmdTbl.Status.Failed;
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ErrorExpected, ex.Message).Write(Db);
            }

            return status;

        }  
    }
}
