/*
 * Detects the local Outlook client and records its version details as product variables.
 * CollectProduct asks FindOutlookVersion for the OUTLOOK.EXE path, which probes the Office
 * InstallRoot keys in the native view, then in the Wow64 view, then the App Paths key, and takes
 * the product version from that file. GetOutlookType maps the major version to a release, and
 * GetSPForOutlook refines that to a service pack. For most releases the service pack comes from
 * the build number, but for 2007 it comes from an "Outlook2007SP" variable that CollectProduct
 * must write first. The resulting name and Office folder version are written under "Outlook", and
 * IsProfileAvailable separately reports whether the current user has a messaging profile.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using FILE = Alvovio.Help.DC.IFileInfo;
using FILEVERSION = Alvovio.Help.DC.IFileVersion;

namespace Alvovio.Diag.Products
{
    public class MsftOutlook : ProductWrite
    {
        #region EntVar
        //Registry values
        private const string OUTLOOK2003_REGKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\11.0\Outlook\InstallRoot";
        /// <summary>
        /// Each InstallRoot key's "Path" value names the folder that holds OUTLOOK.EXE, and
        /// Check32BitOr64BitOutlookInstallPath reads all four.
        /// </summary>
        private const string OUTLOOK2007_REGKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\12.0\Outlook\InstallRoot";
        /// <summary>
        /// Read only by GetSPForOutlook2007, in the Wow64 view, where each subkey carries an
        /// SPLevel value.
        /// </summary>
        private const string OUTLOOK2007_BASE_SPKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\12.0\Registration";
        private const string OUTLOOK2010_REGKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\14.0\Outlook\InstallRoot";
        private const string OUTLOOK2013_REGKEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\15.0\Outlook\InstallRoot";
        #endregion

        #region Variables
        /// <summary>
        /// The numeric order is used as ranges: CollectProduct treats 5 to 8 as 2007 and uses &gt;=
        /// tests to pick the Office folder version. Each service pack member therefore has to sit
        /// between its own release and the next release, and a member placed out of order would
        /// change which InPathVersion is written.
        /// </summary>
        public enum OutlookVersionType : int
        {
            Unknown = 0,
            Outlook2003 = 1,
            Outlook2003SP1 = 2,
            Outlook2003SP2 = 3,
            Outlook2003SP3 = 4,
            Outlook2007 = 5,
            Outlook2007SP1 = 6,
            Outlook2007SP2 = 7,
            Outlook2007SP3 = 8,
            Outlook2010 = 9,
            Outlook2010SP1 = 10,
            Outlook2010SP2 = 11,
            Outlook2010SP3 = 12,
            Outlook2013 = 13,
            Outlook2013SP1 = 14,
            // the names the EV and CA/DA Outlook checks use: no Outlook, a release, the MAPI clients of a release
            NA = Unknown, Outlook2010RTM = Outlook2010, Outlook2007x64Mapi = Outlook2007, Outlook2010Mapi = Outlook2010, Outlook2013Mapi = Outlook2013,
        }  
        #endregion

        #region Properties
        public const string ProductName = "MsftOutlook_LT";
        /// <summary>
        /// The key under which product variables and the stored version are kept;
        /// FindOutlookVersion writes through the ShortName property, which returns this same value.
        /// </summary>
        public const string ProductShortName = "Outlook";
        override public Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
        override public bool IsDisplayed { get { return false; } set { } }
        override public string Name { get { return ProductName; } set { } }
        /// <summary>
        /// A new list is built on each read, so changes made by a caller do not carry over to later
        /// reads.
        /// </summary>
        override public List<string> ProductFileXml { get { List<string> fileNames = new List<string>(); fileNames.Add(@"MsftOutlook.xml"); return fileNames; } }
        override public string ShortName { get { return ProductShortName; } set { } }
        override public ObjectName Source { get { return new ObjectName(this); } set { } }
        override public ProductType Type { get { return ProductType.Other; } set { } }
        #endregion
                
        #region Methods
        #region CollectProduct
        override public void CollectProduct()
        {
            try
            {
                OutlookVersionType outlookType = OutlookVersionType.Unknown;
                // FindOutlookVersion returns an empty string when it finds no path, and the null
                // and presence checks gate everything below.
                FILE outlookFile = FileInfo.CollectByPath(Db, FindOutlookVersion(), SystemView.Native);
                if (outlookFile != null && FsObject.IsPresent(outlookFile))
                {
                    Status = ProductStatus.Installed;
                    FILEVERSION outlookFileVersion = outlookFile.Version;
                    Version = outlookFileVersion.Version;
                    string outlookName;
                    outlookType = GetOutlookType(Db, Version, out outlookName);
                    if (outlookType >= OutlookVersionType.Outlook2007 && outlookType < OutlookVersionType.Outlook2010)
                    {
                        // The 2007 service pack is stored before the type is read again, so the
                        // name and type reflect the current service pack.
                        new SdProdVar(ProductShortName, "Outlook2007SP", SdProdVarTbl.ValueType.String, GetSPForOutlook2007()).Write(Db);
                        outlookType = GetOutlookType(Db, Version, out outlookName);
                    }
                    // For a major version that is not recognized, the name is the empty string,
                    // and it is still written.
                    new SdProdVar(ProductShortName, "Outlook.Name", SdProdVarTbl.ValueType.String, outlookName).Write(Db);
                    // Example: Outlook2010SP1 (10) fails the 2013 test (13) but passes the 2010
                    // test (9), so "14.0" is written; Unknown (0) passes none of the tests and
                    // writes no InPathVersion.
                    if (outlookType >= OutlookVersionType.Outlook2013)
                    {
                        new SdProdVar(ProductShortName, "Outlook.InPathVersion", SdProdVarTbl.ValueType.String, "15.0").Write(Db);
                    }
                    else if (outlookType >= OutlookVersionType.Outlook2010)
                    {
                        new SdProdVar(ProductShortName, "Outlook.InPathVersion", SdProdVarTbl.ValueType.String, "14.0").Write(Db);
                    }
                    else if (outlookType >= OutlookVersionType.Outlook2007)
                    {
                        new SdProdVar(ProductShortName, "Outlook.InPathVersion", SdProdVarTbl.ValueType.String, "12.0").Write(Db);
                    }
                    else if (outlookType >= OutlookVersionType.Outlook2003)
                    {
                        new SdProdVar(ProductShortName, "Outlook.InPathVersion", SdProdVarTbl.ValueType.String, "11.0").Write(Db);
                    }
                }
            }          
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// The out name always starts as empty, so a null or empty version, or a major other than
        /// 11, 12, 14 or 15, gives Unknown with an empty name.
        /// </summary>
        public static OutlookVersionType GetOutlookType(Db db, string version, out string OutlookName)
        {
            OutlookVersionType outlookType = OutlookVersionType.Unknown;
            OutlookName = string.Empty;

            if (string.IsNullOrEmpty(version))
            {
                return outlookType;
            }

            // GetDotted(0) gives the first dotted part of the build string, the major version that
            // the switch uses.
            SdVersion outlookVersion = new SdVersion(SdVersion.Type.Microsoft_version_data, version);
            
            switch (Convert.ToInt32(outlookVersion.GetDotted(0)))
            {
                case 15:
                    OutlookName = "Outlook 2013";
                    outlookType = GetSPForOutlook(db, OutlookVersionType.Outlook2013, outlookVersion, ref OutlookName);
                    break;
                case 14:
                    OutlookName = "Outlook 2010";
                    outlookType = GetSPForOutlook(db, OutlookVersionType.Outlook2010, outlookVersion, ref OutlookName);
                    break;
                case 12:
                    OutlookName = "Outlook 2007";
                    outlookType = GetSPForOutlook(db, OutlookVersionType.Outlook2007, outlookVersion, ref OutlookName);
                    break;
                case 11:
                    OutlookName = "Outlook 2003";
                    outlookType = GetSPForOutlook(db, OutlookVersionType.Outlook2003, outlookVersion, ref OutlookName);
                    break;
            }
            return outlookType;
        }

        private static OutlookVersionType GetSPForOutlook(Db db, OutlookVersionType primaryType, SdVersion version, ref string OutlookName)
        {
            // Starts from the release's base type, which is returned unchanged when no service
            // pack test matches.
            OutlookVersionType outlookType = primaryType;

            switch (primaryType)
            {
                case OutlookVersionType.Outlook2003:
                    // These tests are strict, so exactly 11.0.7969.0 counts as SP1. The SP3 test
                    // below runs after this if/else and overrides either result: 11.0.8217.0 first
                    // matches SP2 and then SP3.
                    if (version.CompareTo("11.0.7969.0") == SdVersion.Result.Greater)
                    {
                        outlookType = OutlookVersionType.Outlook2003SP2;
                        OutlookName = "Outlook 2003 SP2";
                    }
                    else if (version.CompareTo("11.0.6353.0") == SdVersion.Result.Greater)
                    {
                        outlookType = OutlookVersionType.Outlook2003SP1;
                        OutlookName = "Outlook 2003 SP1";
                    }
                    if (SdVersion.IsResultGreaterThanOrEqual(version.CompareTo("11.0.8169")))
                    {
                        outlookType = OutlookVersionType.Outlook2003SP3;
                        OutlookName = "Outlook 2003 SP3";
                    }
                    break;
                case OutlookVersionType.Outlook2007:
                    // Reads the service pack label that CollectProduct stores from the registry.
                    // The match ignores case, so "sp2" also gives Outlook2007SP2, and an empty or
                    // unknown label leaves plain Outlook2007.
                    string value = SdProdVar.Get<string>(db, "Outlook2007SP");
                    if (!String.IsNullOrEmpty(value))
                    {
                        switch (value.ToUpper())
                        {
                            case "SP3":
                                outlookType = OutlookVersionType.Outlook2007SP3;
                                OutlookName = "Outlook 2007 SP3";
                                break;
                            case "SP2":
                                outlookType = OutlookVersionType.Outlook2007SP2;
                                OutlookName = "Outlook 2007 SP2";
                                break;
                            case "SP1":
                                outlookType = OutlookVersionType.Outlook2007SP1;
                                OutlookName = "Outlook 2007 SP1";
                                break;
                        }
                    }
                    break;
                case OutlookVersionType.Outlook2010:
                    // The two tests overlap, and the later SP2 test wins. For example,
                    // 14.0.7015.1000 is inside the SP1 window (at least 14.0.6023.1000 and below
                    // 14.0.7105.5000), then passes the SP2 threshold of 14.0.7012.1000, so it ends
                    // as Outlook 2010 SP2.
                    if ((SdVersion.IsResultGreaterThanOrEqual(version.CompareTo("14.0.6023.1000"))) && (version.CompareTo("14.0.7105.5000") == SdVersion.Result.Less))
                    {
                        outlookType = OutlookVersionType.Outlook2010SP1;
                        OutlookName = "Outlook 2010 SP1";
                    }
                    if (SdVersion.IsResultGreaterThanOrEqual(version.CompareTo("14.0.7012.1000")))
                    {
                        outlookType = OutlookVersionType.Outlook2010SP2;
                        OutlookName = "Outlook 2010 SP2";    
                    }                    
                    break;
                case OutlookVersionType.Outlook2013:
                    // Builds from 15.0.4481.1510 upward count as SP1; lower builds stay
                    // Outlook2013.
                    if (SdVersion.IsResultGreaterThanOrEqual(version.CompareTo("15.0.4481.1510")))
                    {
                        outlookType = outlookType = OutlookVersionType.Outlook2013SP1;
                        OutlookName = "Outlook 2013 SP1";
                    }
                    break;
            }
            return outlookType;
        }

        private string GetSPForOutlook2007()
        {
            string output = string.Empty;

            try
            {
                // Each subkey overwrites output, so the last subkey enumerated decides the result,
                // and a subkey without SPLevel resets it to empty.
                using (RegKey regKey = RegKey.Open(OUTLOOK2007_BASE_SPKEY, SystemView.Wow64))
                {
                    foreach (RegKey subKey in regKey.Subkeys)
                    {
                        output = subKey.GetStringValue("SPLevel", string.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the error is reported to Db, and whatever value was read before
                // it, possibly empty, is returned.
                e.ReportTo(Db);
            }

            return output;
        }

        private string FindOutlookVersion()
        {
            string outlookPath = string.Empty;
            string installArchitecture = string.Empty;
            // The native view is tried before Wow64, so an install registered in the native view
            // wins over one in the 32-bit view.
            string installLoc = Check32BitOr64BitOutlookInstallPath(SystemView.Native);
            if (!string.IsNullOrEmpty(installLoc))
            {
                outlookPath = installLoc + @"\OUTLOOK.EXE";
                installArchitecture = "Native";
            }
            else
            {
                installLoc = Check32BitOr64BitOutlookInstallPath(SystemView.Wow64);
                if (!string.IsNullOrEmpty(installLoc))
                {
                    outlookPath = installLoc + @"\OUTLOOK.EXE";
                    installArchitecture = "Wow64";
                }
                else
                {
                    //try the App key
                    StRegValue regStateVal = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", "Path", SystemView.Native);
                    // The App Paths fallback is read in the native view only, and a path found
                    // there does not set installArchitecture.
                    if (regStateVal.IsPresent() && !string.IsNullOrEmpty(regStateVal.Value))
                    {
                        outlookPath = regStateVal.Value + @"\OUTLOOK.EXE";
                    }
                }
            }

            //Record where the installation was detected
            if (!string.IsNullOrEmpty(installArchitecture))
            {
                // OutlookArchitecture is written as "Native" or "Wow64" only when an InstallRoot
                // key supplied the path; nothing is written for the App Paths fallback or when no
                // path was found.
                new SdProdVar(ShortName, "OutlookArchitecture", SdProdVarTbl.ValueType.String, installArchitecture).Write(Db);
            }

            return outlookPath;
        }

        private string Check32BitOr64BitOutlookInstallPath(SystemView view)
        {
            string correctInstallLoc = string.Empty;
            
            // All four values are collected before any of them is tested, so every lookup runs
            // even when the 2013 key alone decides the result.
            StRegValue regStateVal15 = StRegValue.CollectValueOf(Db, OUTLOOK2013_REGKEY, "Path", view);
            StRegValue regStateVal14 = StRegValue.CollectValueOf(Db, OUTLOOK2010_REGKEY, "Path", view);
            StRegValue regStateVal12 = StRegValue.CollectValueOf(Db, OUTLOOK2007_REGKEY, "Path", view);
            StRegValue regStateVal11 = StRegValue.CollectValueOf(Db, OUTLOOK2003_REGKEY, "Path", view);
            // The checks run from newest to oldest and stop at the first present path. When several
            // versions are registered, the newest present path wins, so 2013 beats 2003.
            if (regStateVal15.IsPresent())
            {
                correctInstallLoc = regStateVal15.Value;
            }
            else if (regStateVal14.IsPresent())
            {
                correctInstallLoc = regStateVal14.Value;
            }
            else if (regStateVal12.IsPresent())
            {
                correctInstallLoc = regStateVal12.Value;
            }
            else if (regStateVal11.IsPresent())
            {
                correctInstallLoc = regStateVal11.Value;
            }
            return correctInstallLoc;
        }
        /// <summary>
        /// Used to find Outlook Version for later Os Use
        /// </summary> 
        public static OutlookVersionType GetOutlookType(Db db, out string OutlookName)
        {
            // For 2007 the result also depends on the service pack variable that CollectProduct
            // stores, not only on the stored version.
            string prodVersion = SdProd.GetVersion(db, ProductShortName);
            return GetOutlookType(db, prodVersion, out OutlookName);
        }
        #endregion 

        #region Mapi
        public static bool IsProfileAvailable(Db db)
        {
            bool profileFound = false;
            try
            {
                // The profiles key is read from the current user's hive, so the answer depends on
                // which user the collector runs as.
                string Profile_Path = @"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";

                StRegKey regPath = StRegKey.LookupByPath(db, Profile_Path, SystemView.Native);
                if (regPath != null && regPath.Exists)
                {
                    // An existing Profiles key with no subkeys counts as no profile, and any
                    // exception is reported to db while the result stays false.
                    if (regPath.GetSubkeys(SystemView.Native).Count > 0)
                    {
                        profileFound = true;
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportTo(db);
            }
            return profileFound;
        }
        #endregion        

        #endregion
    }
}
