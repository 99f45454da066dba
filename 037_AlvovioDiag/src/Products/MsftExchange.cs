/*
 * Detects an installed Exchange server and records where its folders are. CollectProduct first
 * records the version of the Exchange PowerShell support snap-in. It then treats the MSExchangeIS
 * service image as proof of installation and takes the product version from that file's version
 * resource. The version's leading numbers select an ExchangeVersionType, which decides which
 * registry value holds the setup folder; that folder is mapped under the alias
 * "MsftExchange.Folder.Install". AfterFindProduct reads that alias back and maps a second folder
 * below it, so it has to run after the install folder is mapped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using FILE = Alvovio.Help.DC.IFileInfo;
using FILEVERSION = Alvovio.Help.DC.IFileVersion;
using DIRECTORY = Alvovio.Help.DC.IDirectoryInfo;

namespace Alvovio.Diag.Products
{
    public class MsftExchange : ProductWrite
    {
        #region Fields
        /// <summary>
        /// The full name returned by Name; ProductShortName is the key GetExchangeType(Db) uses to
        /// read the stored version.
        /// </summary>
        public const string ProductName = "MsftExchange_LT";
        public const string ProductShortName = "MsftExchange";
        #endregion

        #region Properties
        /// <summary>
        /// The setters here and below are empty, so assigning these properties has no effect and
        /// the getters keep returning their fixed values.
        /// </summary>
        override public string Name { get { return ProductName; } set { } }
        override public string ShortName { get { return ProductShortName; } set { } }
        override public ProductType Type { get { return ProductType.Other; } set { } }
        override public bool IsDisplayed { get { return false; } set { } }
        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not change what later
        /// reads return.
        /// </summary>
        override public List<string> ProductFileXml { get { List<string> fileNames = new List<string>(); fileNames.Add(@"MsftExchange.xml"); return fileNames; } }
        override public Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
        override public ObjectName Source { get { return new ObjectName(this); } set { } }
        #endregion

        #region Methods

        #region Collect
        override public void CollectProduct()
        {
            try
            {
                FindandWriteMSEPlugInVersion();

                // The store service's ImagePath registry value is resolved to a file; Status and
                // Version change only when that file is present.
                FILE regFilePath = FileInfo.CollectFromPathInRegistry(Db, @"hklm\System\CurrentControlSet\Services\MSExchangeIS", "ImagePath", SystemView.Native);
                if (FsObject.IsPresent(regFilePath))
                {
                    Status = ProductStatus.Installed;
                    FILEVERSION file = regFilePath.Version;
                    Version = file.Version;

                    ExchangeVersionType exchangeType = GetExchangeType(Version);
                    
                    try
                    {
                        DIRECTORY setup;
                        if (exchangeType == ExchangeVersionType.Exchange2003 ||
                            exchangeType == ExchangeVersionType.Exchange2007)
                        {
                            setup = DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Exchange\Setup", "Services", SystemView.Native);
                        }
                        else
                        {
                            // Substring(0,2) takes the first two characters of the version, e.g.
                            // "15" from "15.0.1497.2". A version shorter than two characters
                            // throws here, and the empty catch then skips the folder mapping but
                            // keeps the Installed status.
                            setup = DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\ExchangeServer\v" + Version.Substring(0,2) + @"\Setup", "MsiInstallPath", SystemView.Native);
                        }
                        if (FsObject.IsPresent(setup))
                        {
                            // The alias written here is the one AfterFindProduct passes to
                            // FsRegMap.GetPath.
                            MapDir(SystemView.Wow64, setup.NativePath, @"MsftExchange.Folder.Install");
                        }
                    }
                    catch (Exception)
                    {                        
                    }
                }
            }
            catch (Exception)
            {
            }
            
            // Runs outside both try blocks, so it is reached even when detection threw; it acts
            // only when Status is Installed.
            AfterFindProduct();
        }

        internal void FindandWriteMSEPlugInVersion()
        {
            // GetPowerShellSnapInsKeys returns SKIP in every case, which never equals OK, so the
            // lookups below always run after the snap-in subkeys are collected.
            if (GetPowerShellSnapInsKeys() != Alvovio.Diag.Tables.SdCmdTbl.Status.OK)
            {
                try
                {
                    StRegValue regPlugInVersion = null;
                    // The native registry view is tried first, and the Wow64 view only when that
                    // gives null; an exception from either lookup is swallowed and counts as not
                    // found.
                    try
                    {
                        regPlugInVersion = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\Microsoft.Exchange.Management.Powershell.Support", "Version", SystemView.Native);
                    }
                    catch
                    {
                    }
                    if (regPlugInVersion == null)
                    {
                        try
                        {
                            regPlugInVersion = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\Microsoft.Exchange.Management.Powershell.Support", "Version", SystemView.Wow64);
                        }
                        catch
                        {
                        }
                    }

                    if (regPlugInVersion == null)
                    {
                        // When neither view has the value, a CommandFailure entry is logged and no
                        // PowerShellPlugin Version variable is written.
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.CommandFailure , "Exchange PowerShell Plugin not found.").Write(Db);
                    }
                    else
                    {
                        new SdProdVar("PowerShellPlugin", "Version", SdProdVarTbl.ValueType.String, regPlugInVersion.Value).Write(Db);
                    }
                }
                catch(Exception e)
                {
                    // Errors outside the two lookups, such as a failed write to Db, are reported
                    // instead of rethrown.
                    e.ReportTo(Db);
                }                
            }
        }

        internal Alvovio.Diag.Tables.SdCmdTbl.Status GetPowerShellSnapInsKeys()
        {
            SdCmdTbl.Status output;
            RegistryCollector c = new RegistryCollector(Db);
            // Collects only the names of the subkeys under the snap-in key, in the native view.
            c.CollectSubkeys(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns", SystemView.Native, ScRegKey.CollectType.Name, false);
            output = SdCmdTbl.Status.SKIP;                                 
            return output;
        }

        public static ExchangeVersionType GetExchangeType(Db db)
        {
            // Reads the version stored under "MsftExchange" and classifies it the same way as the
            // string overload.
            string prodVersion = SdProd.GetVersion(db, ProductShortName);
            return GetExchangeType(prodVersion);
        }

        public static ExchangeVersionType GetExchangeType(string version)
        {
            if (String.IsNullOrEmpty(version))
            {
                return ExchangeVersionType.Unknown;
            }

            ExchangeVersionType outputType = ExchangeVersionType.Unknown;

            string[] exchangeVersions = version.Split('.');
            if (exchangeVersions.Length > 0)
            {
                switch (Convert.ToInt32(exchangeVersions[0]))
                {
                    case 6:
                        if (exchangeVersions.Length > 1 && Convert.ToInt32(exchangeVersions[1]) == 5)
                        {
                            outputType = ExchangeVersionType.Exchange2003;
                        }
                        break;
                    case 8:
                        outputType = ExchangeVersionType.Exchange2007;
                        break;
                    case 14:
                        outputType = ExchangeVersionType.Exchange2010;
                        break;
                    case 15:
                        outputType = ExchangeVersionType.Exchange2013;
                        break;
                    default:
                        break;
                }
            }
            
            return outputType;
        }

        private void AfterFindProduct()
        {
            if (Status == ProductStatus.Installed)
            {
                ExchangeVersionType exchangeType = GetExchangeType(Version);
                string installDir = FsRegMap.GetPath(Db, @"MsftExchange.Folder.Install");
                if (exchangeType == ExchangeVersionType.Exchange2010)
                {
                    // For Exchange2010 the VSAPI log folder is Mailbox\MDBTEMP under the install
                    // folder; every other type, Unknown included, uses MDBDATA.
                    MapDir(SystemView.Native, installDir + @"\Mailbox\MDBTEMP", @"MsftExchange.Folder.VSAPILogLocation");
                }
                else
                {
                    MapDir(SystemView.Native, installDir + @"\MDBDATA", @"MsftExchange.Folder.VSAPILogLocation");
                }
            }
        }
        #endregion

        #endregion

        public enum ExchangeVersionType : int
        {
            Unknown = 0,
            Exchange2003 = 1,
            Exchange2007 = 2,
            Exchange2010 = 3,
            Exchange2013 = 4,
            /// <summary>
            /// The Ver and E12 names are aliases with the same underlying values as the Exchange
            /// names, so they compare equal and cannot be separate case labels in one switch.
            /// </summary>
            Ver2003 = Exchange2003,
            Ver2007 = Exchange2007,
            Ver2010 = Exchange2010,
            Ver2013 = Exchange2013,
            E12 = Exchange2007,
            // the Edge Transport role PELVEZO's debug settings ask for: a value of its own, which GetExchangeType
            // (a version from the version number) does not give
            EDGE_TRANSPORT = 5,
        }
    }
}
