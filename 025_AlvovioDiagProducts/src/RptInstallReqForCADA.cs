/*
 * Builds an install-requirements report: the constructor sets inherited thresholds and the list of
 * supported OS versions, and Run calls the base run and then a fixed sequence of checks. Each
 * check reads registry values, file versions or product tables through Db and adds single-column
 * test rows, each with a status and a text key. Most checks catch their own exceptions and write
 * them to the command log instead of adding a row, so one failing probe does not stop the others.
 * ChkDotNetVersion always goes on to ChkASPNET, and CheckOutlook goes on to the two Outlook
 * mail-option checks unless no Outlook client is found.
 */
using System;
using System.Collections.Generic;

using ChkTest = Alvovio.Diag.Framework.TestsSingleCol;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using ChkTestRow = Alvovio.Diag.Framework.RptTestSingleCol;
using StRegValue = Alvovio.Diag.Os.StRegValue;
using StRegKey = Alvovio.Diag.Os.StRegKey;
using StringName = Alvovio.Diag.Framework.ObjectName;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;

    namespace Alvovio.Diag.Products {

    public class RptInstallReqForCADA : RptSystemRequirements
    {
        /// <summary>
        /// Windows 7 is accepted only with the x64 architecture, while Server 2008 R2 sets no
        /// architecture; the constructor appends these entries to the inherited SupportedOs list.
        /// </summary>
        private List<SupportedOsType> _SupportedOs = new List<SupportedOsType>() {
            new SupportedOsType(SdOs.OsType.Windows7){ Architecture = SupportedOsType.OsArchitecture.x64 },
            new SupportedOsType(SdOs.OsType.WinServer2008R2) };

        public RptInstallReqForCADA()
        {
            // The disk values are in MB: 40 * 1024 = 40960 MB (40 GB) required and 80 * 1024 =
            // 81920 MB (80 GB) recommended on the system drive, plus 1024 MB for
            // DiskSpaceMBRequired.
            DiskSpaceSystemMBRequired = 40 * 1024;
            DiskSpaceSystemMBRecommended = 80 * 1024;
            DiskSpaceMBRequired = 1024;

            RamMB64bitRequired = 4096;
            RamMB64bitRecommended = 8192;

            IEMajorVersionRequired = 7;
            IEMajorVersionRecommended = 7;

            // AddRange appends, so any OS entries already in the inherited list stay supported
            // alongside these two.
            SupportedOs.AddRange(_SupportedOs);

            NumCpusRequired = 4;
            NumCpusRecommended = 8;

            CpuSpeedMHzRequired = 2000;

            AcceptNewerDotNetVersions = true;
        }

        /// <summary>
        /// Report the IE compatibility checking note
        /// </summary>
        private void ChkIECompatibilityChecking()
        {
            // The row reads no data and is always added with Unknown status, so it shows as a note
            // rather than a pass or fail.
            string name = "ChkIECompatibilityChecking";
            string dbgDa = "DAIECOMPATIBILITY_LT";
            this.AddTest(new RptTestSingleCol(name, StatusType.Unknown, dbgDa));
        }

        /// <summary>
        /// Check if the Wiindows Installer is installed and is a minimum of 3.1
        /// </summary>
        private void ChkWinInstaller()
        {
            // Reads InstallerLocation through the 32-bit registry view. If the value is missing or
            // empty, no row is added at all.
            StRegValue msiinstallerloc = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer", "InstallerLocation", SystemView.x86);

            string sTestName = "WinInstaller";
            try
            {
                if (msiinstallerloc != null && msiinstallerloc.Exists && !string.IsNullOrEmpty(msiinstallerloc.Value))
                {
                    // Surrounding double quotes are trimmed so the value can be used as a path.
                    string loc = msiinstallerloc.Value.Trim(new char[] { '\"' });

                    // When the location holds no ".exe", it is treated as a folder and msiexec.exe
                    // is appended directly, with no separator inserted. For example, a value of
                    // C:\Windows\system32\ becomes C:\Windows\system32\msiexec.exe.
                    if (!loc.Contains(".exe"))
                        loc += @"msiexec.exe";

                    FileInfo _msiInstall = (FileInfo)FileInfo.CollectByPath(Db, loc, SystemView.x86);

                    if (_msiInstall != null && _msiInstall.Exists)
                    {
                        // Keeps the first three characters of the product version and compares
                        // them as a number. For example, "4.5.6001.22159" becomes "4.5", and 4.5 >
                        // 3.1 passes. Because the test is strictly greater, a "3.1..." version
                        // fails. A version string shorter than three characters makes Remove
                        // throw, and the catch below handles it.
                        if (Convert.ToDouble(_msiInstall.Version.ProductVersion.Remove(3)) > 3.1)
                        {
                            this.AddTest(new RptTestSingleCol(sTestName, StatusType.Pass, LtString.Format("DAWinInstallerVer_LT", _msiInstall.Version.ProductVersion)));
                        }
                        else
                        {
                            this.AddTest(new RptTestSingleCol(sTestName, StatusType.Fail, LtString.Format("DAWinInstallerVer_LT", _msiInstall.Version.ProductVersion)));
                        }
                    }
                    else
                    {
                        this.AddTest(new RptTestSingleCol(sTestName, StatusType.Fail, "DAWinInstallerNotInstalled_LT"));
                    }

                }



            }
            catch (Exception e)
            {
                // Exceptions only produce a Warning log entry, with no test row for WinInstaller.
                CmdLogEntry cmdLogEntry = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Exception Caught: " + e.ToString());
                cmdLogEntry.Write(Db);
            }
        }

        /// <summary>
        /// Check if the visual c++ and atleat on c++ 2008 installed on client
        /// Msi version and product name is hardcoded temporarily to check for installation
        /// since there is no better way without regex and MsiQD tables
        /// </summary>
        private void ChkVSCPP()
        {
            string name = "chkVSCPP";
            try
            {
                // The display name passed here carries one specific redistributable version. Only
                // a non-null result counts as installed.
                MsiProductInfo info = MsiProductInfo.LookupProduct(Db,"Microsoft Visual C++ 2008 Redistributable - x86 9.0.30729.4974", true, true);
                if (info != null)
                {
                    this.AddTest(new RptTestSingleCol(name, StatusType.Pass, LtString.Format("DAVSCPPVer_LT", info.m_display_version)));
                }
                else
                {
                    // A missing redistributable is reported as Warn, not Fail.
                    this.AddTest(new RptTestSingleCol(name, StatusType.Warn, "DAVSCPPNotInstalled_LT"));
                }
            }
            catch (Exception e)
            {
                CmdLogEntry cmdLogEntry = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Exception Caught: " + e.ToString());
                cmdLogEntry.Write(Db);
            }
            
        }


       
        /// <summary>
        /// Check the installed .NET Framework version  
        /// </summary>
        private void ChkDotNetVersion()
        {
            var tests = new ChkTest(true);
            bool hasDotNetVersion = false;
            try
            {
                string dotnetVersion;
                string sp;
                // On success, dotnetVersion holds the Version value of the NDP subkey that was
                // read last, and sp holds "SP n" or an empty string.
                hasDotNetVersion = GetDotNetVersion(out dotnetVersion, out sp);
                if (hasDotNetVersion)
                {
                     // For example, "3.5.30729.4926" and "SP 1" give "3.5.30729.4926 SP 1". With
                     // an empty sp the text ends in a trailing space.
                     string ver = string.Format("{0} {1}",dotnetVersion, sp);
                     this.AddTest(new ChkTestRow("CheckDotNetVersion", StatusType.Pass, LtString.Format("EVDOTNET_LT", ver)));
                }
                else
                {
                    this.AddTest(new ChkTestRow("CheckDotNetVersion", StatusType.Fail, "OTHERDOTNET_LT"));
                }

            }
            catch (Exception)
            {
                // An exception is reported the same way as finding no .NET version: a Fail row
                // with OTHERDOTNET_LT.
                this.AddTest(new ChkTestRow("CheckDotNetVersion", StatusType.Fail, "OTHERDOTNET_LT"));
            }

            // This runs even after a failure or an exception. In those cases hasDotNetVersion
            // stays false.
            ChkASPNET(hasDotNetVersion);
        }

        private void ChkASPNET(bool isDotNetSupported)
        {
            var tests = new ChkTest(true);
            // On Windows Server 2003 the check passes straight away, without reading the registry.
            SdSystem system = DbVarClass<SdSystem>.Lookup(Db, Framework.App.Current.ExecutionDir);
            if (system.OsType == SdOs.OsType.WinServer2003)
            {
                this.AddTest(new ChkTestRow("ChkASPNET", StatusType.Pass, LtString.Format("ASPNET_LT",string.Empty)));
                return;
            }

            //http://msdn.microsoft.com/en-us/library/8fudzf95%28v=vs.110%29.aspx#appendixa
            try
            {

                // Looks for the ASP.NET key in the 64-bit registry view first and falls back to
                // the 32-bit view.
                StRegKey regKey = StRegKey.LookupByPath(Db, new RegPath(RegHive.HKLM, @"software\microsoft\asp.net"), SystemView.x64);
                
                if (regKey == null || !regKey.Exists)
                    regKey = StRegKey.LookupByPath(Db, new RegPath(RegHive.HKLM, @"software\microsoft\asp.net"), SystemView.x86);

                // If the key is in neither view, the result is Warn, not Fail, and no subkeys are
                // examined.
                if (regKey == null || !regKey.Exists)
                {
                    this.AddTest(new ChkTestRow("ChkASPNET", StatusType.Warn, "ASPNETNOT_LT"));
                    return;
                }

                bool isAspNetSupported = false;

                foreach (var reg in regKey.GetSubkeys(SystemView.x64))
                {
                    StRegValue aspver = reg.GetValue("AssemblyVersion");
                    if (aspver != null && aspver.Exists)
                    {
                        SdVersion ver = new SdVersion(SdVersion.Type.Two,aspver.Value);
                        if (SdVersion.IsResultGreaterThanOrEqual(ver.CompareTo("2.0")))
                        {
                            isAspNetSupported = true;
                        }
                    }
                }

                if (isAspNetSupported)
                {
                    this.AddTest(new ChkTestRow("ChkASPNET", StatusType.Pass, "ASPNETOk_LT"));
                }
                else
                {
                    this.AddTest(new ChkTestRow("ChkASPNET", StatusType.Fail, "ASPNETNotOk_LT"));

                }
            }
            catch (Exception ex)
            {

                // Exceptions are logged as Error with only the message text, and no ChkASPNET row
                // is added.
                CmdLogEntry cmdLogEntry = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message);
                cmdLogEntry.Write(Db);
            }

        }

        /// <summary>
        /// Get the .NET Framework version on client
        /// </summary>
        /// <param name="dotnetVersion">out string</param>
        /// <param name="SP">out String</param>
        /// <returns></returns>
        private bool GetDotNetVersion(out string dotnetVersion,out string SP)
        {
            // All .NET lookups use the 64-bit registry view under NET Framework Setup\NDP. If that
            // key is missing, both outputs are set to empty strings and the method returns false.
            StRegKey key = StRegKey.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP", SystemView.x64);

            if (key == null || !key.Exists)
            {
                dotnetVersion = string.Empty;
                SP = string.Empty;
                return false;
            }
            
            StRegValue outversion = null;
            StRegValue outSP = null;

            // Every subkey that yields a Version overwrites the previous result, so the last such
            // subkey in enumeration order is the one reported.
            foreach (var r in key.GetSubkeys(SystemView.x64))
            {
                try
                {
                    StRegValue regvalue_version = r.GetValue("Version");
                    StRegValue regvalue_sp = r.GetValue("SP");


                    // When the subkey itself has no Version value, the method looks in its Setup
                    // child and then its Full child.
                    if (regvalue_version == null || !regvalue_version.Exists)
                    {
                        StRegKey setupkey = StRegKey.LookupByPath(Db, string.Format(@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\{0}\Setup",r.Name), SystemView.x64);
                        if (setupkey == null || !setupkey.Exists) // .NET 4 keeps it under Full
                            setupkey = StRegKey.LookupByPath(Db, string.Format(@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\{0}\Full",r.Name), SystemView.x64);
                        if (setupkey != null && setupkey.Exists)
                        {
                            regvalue_version = setupkey.GetValue("Version");
                            // A version found in a Setup or Full child clears the SP value, so no
                            // service pack is reported for it.
                            regvalue_sp = null;
                        }
                    }

                    if (regvalue_version != null && regvalue_version.Exists)
                    {
                        outversion = regvalue_version;
                        outSP = regvalue_sp;
                    }
                }
                catch (Exception )
                {
                    // An exception while reading one subkey skips only that subkey. Results
                    // already found are kept.
                    continue;
                }
            }

            if (outSP != null && outSP.Exists)
            {
                // The service pack value is prefixed, so "1" becomes "SP 1".
                SP = "SP "+outSP.Value;
            }
            else
            {
                SP = string.Empty;
            }

            if (outversion != null && outversion.Exists)
            {
                dotnetVersion = outversion.Value;
                return true;
            }
            dotnetVersion = string.Empty;
            return false;

        }

        /// <summary>
        /// Determine Outlook Client Outlook,RTF or MAPI. Collect Required data for Outlook Client Plugin
        /// </summary>
        private void CheckOutlook()
        {
            string outLookVersion;
            MsftOutlook.OutlookVersionType outlookType = MsftOutlook.GetOutlookType(Db, out outLookVersion);
            // With no Outlook client found, an Unknown row is added and the method returns, so the
            // RecipientMax and AttachmentMax rows are not produced.
            if (outlookType.Equals(MsftOutlook.OutlookVersionType.NA))
            {
                this.AddTest(new RptTestSingleCol("CheckOutlook", StatusType.Unknown, "NOOUTLOOKCLIENT_LT"));
                return;
            }

            // Only the 2010 MAPI, 2013 MAPI and 2007 x64 MAPI types pass. Every other detected
            // type is reported as Unknown rather than Fail.
            if (outlookType.Equals(MsftOutlook.OutlookVersionType.Outlook2010Mapi) || outlookType.Equals(MsftOutlook.OutlookVersionType.Outlook2013Mapi)
                || outlookType.Equals(MsftOutlook.OutlookVersionType.Outlook2007x64Mapi))
            {
                this.AddTest(new RptTestSingleCol("CheckOutlook", StatusType.Pass, LtString.Format("OUTLOOKCLIENTSUPPORT_LT", outLookVersion)));
            }
            else
            {
                this.AddTest(new RptTestSingleCol("CheckOutlook", StatusType.Unknown, LtString.Format("OUTLOOKCLIENTNOTSUPPORT_LT", outLookVersion)));
            }

            // The version comes from the product table, not from GetOutlookType. Its GetDotted(1)
            // form is used as the version segment of the HKCU Office registry path.
            SdVersion ver = new SdVersion(SdVersion.Type.Two, Tables.SdProd.GetVersion(Db, "Outlook"));
            ChkRecipientMax(ver.GetDotted(1));
            ChkAttachmentMax(ver.GetDotted(1));
        }

        /// <summary>
        /// Check if outlook has RecipientMax Best Practise Set
        /// </summary>
        /// <param name="outLookMajorVersion"></param>
        private void ChkRecipientMax(string outLookMajorVersion)
        {
            // Both outcomes use Unknown status; only the text key differs. The result is therefore
            // advisory and never counts as a pass or a fail.
            if (HasOutlookBestPractise("RecipientMax", outLookMajorVersion))
            {
                this.AddTest(new RptTestSingleCol("ChkRecipientMax", StatusType.Unknown, LtString.Format("OUTLOOKBESTPRACTSET_LT", "RecipientMax")));
                return;
            }
            this.AddTest(new RptTestSingleCol("ChkRecipientMax", StatusType.Unknown, LtString.Format("OUTLOOKNOBESTPRACTSET_LT", "RecipientMax")));
        }

        /// <summary>
        /// Check if outlook has AttachmentMax Best Practise Set
        /// </summary>
        /// <param name="outLookMajorVersion"></param>
        private void ChkAttachmentMax(string outLookMajorVersion)
        {
            // Like ChkRecipientMax, this check adds an Unknown row in both cases.
            if (HasOutlookBestPractise("AttachmentMax", outLookMajorVersion))
            {
                this.AddTest(new RptTestSingleCol("ChkAttachmentMax", StatusType.Unknown, LtString.Format("OUTLOOKBESTPRACTSET_LT", "AttachmentMax")));
                return;
            }
            this.AddTest(new RptTestSingleCol("ChkAttachmentMax", StatusType.Unknown, LtString.Format("OUTLOOKNOBESTPRACTSET_LT", "AttachmentMax")));
        }
        
        /// <summary>
        /// Check if best practise key has value 4294967295
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="outLookMajorVersion"></param>
        /// <returns></returns>
        private bool HasOutlookBestPractise(string Key,string outLookMajorVersion)
        {
            bool has = false;
            // Reads the value from the current user's hive under
            // Office\<version>\Outlook\Options\Mail through the 64-bit view.
            StRegValue regvalue = StRegValue.CollectValueOf(Db, @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + outLookMajorVersion + @"\Outlook\Options\Mail", Key, SystemView.x64);
            // The value must equal the string "4294967295", which is the largest unsigned 32-bit
            // number (0xFFFFFFFF). A missing value or any other text returns false.
            if(regvalue != null && regvalue.Exists && regvalue.Value.Equals("4294967295"))
            {
                has = true;
            }
            return has;
        }

        /// <summary>
        /// Check if IIS is installed and its version is at least 7.5
        /// </summary>
        private void ChkIIS()
        {
            bool rpt = false;
            try
            {
                // The product table decides whether IIS is installed; the registry is not read
                // directly.
                if (Tables.SdProd.IsInstalled(Db, Tables.SdProd.ProductShortName.MsftIIS.ToString()))
                {
                    string version = Tables.SdProd.GetVersion(Db, Tables.SdProd.ProductShortName.MsftIIS.ToString());
                    SdVersion iisver = new SdVersion(SdVersion.Type.Two, version);
                    // For example, version "7.5" or "8.0" passes and "7.0" fails.
                    if (SdVersion.IsResultGreaterThanOrEqual(iisver.CompareTo("7.5")))
                    {
                        rpt = true;
                    }

                    if (rpt)
                    {
                        this.AddTest(new RptTestSingleCol("ChkIIS", StatusType.Pass, "IISVer_LT"));
                    }
                    else
                    {
                        this.AddTest(new RptTestSingleCol("ChkIIS", StatusType.Fail, "UNSUPPORTEDIISVer_LT"));
                    }

                }
                else
                {
                    this.AddTest(new RptTestSingleCol("ChkIIS", StatusType.Fail, "IISNotInstalled_LT"));
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged as Error, and no ChkIIS row is added.
                new CmdLogEntry(new StringName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
            }
            

         }

        /// <summary>
        /// Check if Lotus is installed and version is at least 8.5.2
        /// </summary>
        private void ChkLotusVersion()
        {
            string supportedlotusVersion = "8.5.2";
            string lotusVersion = string.Empty;
            bool lotusFound = GetNotesVersion(out lotusVersion);
            // If no Notes executable is found, the result is Unknown rather than Fail.
            if (!lotusFound)
            {
                this.AddTest(new RptTestSingleCol("ChkLotusVersion", StatusType.Unknown, "LOTUSCLIENTSUPPORT_LT"));
                return;
            }

            SdVersion ver = new SdVersion(SdVersion.Type.Two, lotusVersion);
            // For example, "8.5.3" passes and "8.5.1" produces a Warn row.
            if (SdVersion.IsResultGreaterThanOrEqual(ver.CompareTo(supportedlotusVersion)))
            {
                // The message is formatted with the required minimum version, not the version that
                // was found.
                this.AddTest(new RptTestSingleCol("ChkLotusVersion", StatusType.Pass, LtString.Format("LOTUSFOUND_LT", supportedlotusVersion)));
                return;
            }

            this.AddTest(new RptTestSingleCol("ChkLotusVersion", StatusType.Warn, "LOTUSNOTSUPPORTED_LT"));

        }

        /// <summary>
        /// Get the lotus version
        /// </summary>
        /// <param name="Version"></param>
        /// <returns></returns>
        private bool GetNotesVersion(out string Version)
        {

            try
            {
                // The out parameter is assigned at the start, and again before the final return,
                // so that every path leaves it set, including the catch path.
                Version = string.Empty;
                // The registry view where Path was found is kept in s, so that notes.exe is then
                // looked up through the same view.
                SystemView s = SystemView.x64;
                StRegValue Path = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes", "Path", s);
                if (Path == null || !Path.Exists)
                {
                    s = SystemView.x86;
                    Path = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes", "Path", s);
                }

                if (Path != null && Path.Exists)
                {
                    string path = Path.Value;
                    // The executable is expected directly inside the folder named by the Path
                    // value.
                    FileInfo notesEXE = (FileInfo)FileInfo.CollectByPath(Db, System.IO.Path.Combine(path, @"notes.exe"), s);
                    if (notesEXE != null && notesEXE.Exists)
                    {
                        Version = notesEXE.Version.Version;
                        return true;

                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged as Error with a "Lotus Version Exception:" prefix, and the
                // method falls through to return false.
                new CmdLogEntry(new StringName(this), SdCmdLogTbl.EntryType.Error, "Lotus Version Exception:" + e.Message).Write(Db);
            }
            
            Version = string.Empty;
            return false;
        }


        public override SdCmdTbl.Status Run()
        {
            // The status returned by the base run is overwritten with Successful if none of the
            // calls below throws.
            SdCmdTbl.Status cstatus = base.Run();
            try
            {
                // Test rows are added in this call order. ChkDotNetVersion also adds the ChkASPNET
                // row, and CheckOutlook can add the two Outlook option rows.
                ChkDotNetVersion();
                ChkIIS();
                ChkWinInstaller();
                ChkVSCPP();
                ChkIECompatibilityChecking();
                CheckOutlook();
                ChkLotusVersion();
                RunAdditionalReports();
                cstatus = SdCmdTbl.Status.Successful;
            }
            catch (Exception e)
            {
                // Only an exception that escapes a check reaches this point. It marks the whole
                // command as Error and writes a Warning log entry.
                cstatus = SdCmdTbl.Status.Error;
                CmdLogEntry cmdLogEntry = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Exception Caught: " + e.ToString());
                cmdLogEntry.Write(Db);
            }
            return cstatus;
        }
    }
}
