/*
 * Detects a media-server install from registry values and writes its product records into Db.
 * CollectProduct runs SetStatus first, so the product variable and DbVar written afterwards carry
 * the ProductName chosen there. SetStatus needs the INI Directory to exist and Install Type to
 * match. It then picks the product name by comparing the first configured server with EMMSERVER,
 * maps the install and log directories and pads Version to four parts. Status becomes Installed
 * only after all those steps succeed, and it is mirrored into the static isMediaBasic for
 * IsMediaServerBasicInstalled.
 */
#region

using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Database;

#endregion

namespace Alvovio.Diag.Products
{
    public class MediaServer: ProductWrite
    {
        #region fields/properities

        /// <summary>
        /// Static default, replaced by SetStatus with one of two names on detection. The value
        /// persists across instances and later calls.
        /// </summary>
        public static string ProductName = "EMM_LT";
        public static string ProductShortName = "EMM";

        public override Alvovio.Help.ProductBrand Brand => ProductBrand.Nbu;

        private static ProductStatus isMediaBasic = ProductStatus.NotInstalled;

        public static ProductStatus IsMediaServerBasicInstalled => isMediaBasic;

        public override string Name
        {
            get { return ProductName; }
            set { }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override Alvovio.Diag.Database.ProductType Type
        {
            get { return ProductType.Manual; }
            set { }
        }

        public override bool IsDisplayed
        {
            get { return true; }
            set { }
        }

        public override List<string> ProductFileXml => new List<string> { "MediaServer.xml" };

        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        public override Alvovio.Diag.Framework.ObjectName Source
        {
            get
            {
                return new Alvovio.Diag.Framework.ObjectName(this);
            }
            set { }
        }

        protected override System.Collections.Generic.ICollection<Alvovio.Diag.Tables.SdProdVersion> RecognizedVersions
        {
            get { return Utils.GetRecognizedVersions(ProductShortName,ProductName); }
        }
        #endregion

        #region methods

        public override void CollectProduct()
        {
            SetStatus();
            // The summary document is written only for a detected install.
            if (Status is ProductStatus.Installed)
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var summaryNameSpace =assembly.GetManifestResourceNames();
                assembly.GetManifestResourceStream("Alvovio.Diag.Products.Scripts.INFO_MediaServer.xaml");
                new Tables.FlowDoc("NBUMediaSummary", SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(),"Alvovio.Diag.Products.Scripts.INFO_MediaServer.xaml"), new ObjectName(), Alvovio.Diag.Tables.SdProd.ProductShortName.EMM.ToString()).Write(Db);
            }

            // Uses ProductName as left by SetStatus: the detected name, or the default EMM_LT
            // unless some SetStatus call has replaced it.
            new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.Reg, ProductName).Write(Db);
            DbVar.Set(Db, ShortName, ProductName, new ObjectName(this));

            // The link record is written whether or not the install is detected.
            new BrileRoLink(BrileRoLink.Key.Website, "EMM_LT", "NBU.0", (int)Brand).Write(Db);
        }

        public override void ReadProduct()
        {
            isMediaBasic = Status;
        }

        /// <summary>
        /// Checks the 64-bit registry view, while SetStatus reads the 32-bit view. A missing value
        /// reads as empty, and any exception gives false.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            try
            {
                using (var hKey = Framework.Win.RegKey.Open("HKLM\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", SystemView.Native64Bit))
                {
                    var installType = hKey.GetStringValue("Install Type", "");
                    if (installType == "NetBackup Media Server")
                        return true;
                }
            }
            catch
            {
                //failed so leave it
            }

           return false;
        }



        private ProductStatus SetStatus()
        {
            // Reset first; Installed is set only at the end, so any exception or failed check
            // below leaves NotInstalled.
            Status = ProductStatus.NotInstalled;
            try
            {
                var dir = DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "INI Directory", SystemView.Native32Bit);

                if (dir != null && dir.Exists)
                {
                    var reg = new RegistryCollector(Db);
                    var keyinstallType = reg.CollectValue(@"HKLM\SOFTWARE\Veritas\NetBackup\CurrentVersion", "Install Type", SystemView.Native32Bit);
                    var installType = StRegValue.Lookup(Db, keyinstallType);
                    // Case-sensitive exact match. Unlike the master check, every remaining step
                    // runs only inside this branch.
                    if (string.Compare(installType.Value, "NetBackup Media Server") == 0)
                    {
                        var keyServer = reg.CollectValue(@"HKLM\SOFTWARE\Veritas\NetBackup\CurrentVersion\Config", "Server", SystemView.Native32Bit);
                        var server = StRegValue.Lookup(Db, keyServer);
                        // Server holds one entry per line, and only the first entry is compared.
                        var servers = server.Value.Split('\n');
                        var keyEmmServer = reg.CollectValue(@"HKLM\SOFTWARE\Veritas\NetBackup\CurrentVersion\Config", "EMMSERVER", SystemView.Native32Bit);
                        var emmServer = StRegValue.Lookup(Db, keyEmmServer);

                        // For example, Server "hostA\nhostB" with EMMSERVER "hostA" gives the
                        // Media Server name, while EMMSERVER "hostB" gives the Enterprise Media
                        // Manager name.
                        if (string.Compare(servers[0], emmServer.Value) == 0)
                        {
                            ProductName = "NetBackup Media Server";
                        }
                        else
                        {
                            ProductName = "NetBackup Enterprise Media Manager";
                        }

                        //Collect Version                       
                        var keyVer = reg.CollectValue(@"HKLM\SOFTWARE\Veritas\NetBackup\CurrentVersion", "VERSION", SystemView.Native32Bit);
                        //Install Path

                        var installPath = dir.NativePath;
                        MapDir(SystemView.Native32Bit, installPath, NBUVar.InstallPath);

                        //Log Path
                        dir = DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "Log Directory", SystemView.Native32Bit);
                        MapDir(SystemView.Native32Bit, dir.NativePath, NBUVar.DebuLogsPath);


                        //Complete version collection
                        var version = StRegValue.Lookup(Db, keyVer);
                        var versionValue = version.Value;
                        while (versionValue.Split('.').Length < 4)
                            versionValue += ".0";
                        Version = versionValue;
                        // Set last, so Installed means every step above completed without an
                        // exception.
                        Status = ProductStatus.Installed;

                    }


                }

            }
            catch (Exception) { }
            // Mirrored into the static even after a swallowed exception.
            isMediaBasic = Status;

            return Status;
        }
        #endregion
    }
}
