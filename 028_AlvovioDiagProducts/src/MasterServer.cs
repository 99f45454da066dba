/*
 * Detects a master-server install from registry values and writes its product records into Db.
 * CollectProduct writes the product variable and DbVar entry first, then runs SetStatus. SetStatus
 * needs the INI Directory to exist and marks Installed when Install Type matches; it then maps the
 * install and log directories, fills NBUVar.DBDataPath and stores a four-part Version. The summary
 * flow document is written only for a detected install, while the link record is always written.
 * The result is kept in the static isMasterBasic, so IsMasterServerBasicInstalled reflects the
 * last SetStatus or ReadProduct call from any instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Database;

#endregion

namespace Alvovio.Diag.Products
{
    public class MasterServer: ProductWrite
    {
        #region fields/properities

        /// <summary>
        /// Static and reassigned by SetStatus on detection, so Name changes for every instance once
        /// any instance detects an install.
        /// </summary>
        public static string ProductName = "NBU_LT";
        public static string ProductShortName = "NBU";

        public override Alvovio.Help.ProductBrand Brand => ProductBrand.Nbu;

        /// <summary>
        /// Shared status behind IsMasterServerBasicInstalled; it stays NotInstalled until SetStatus
        /// or ReadProduct writes it.
        /// </summary>
        private static ProductStatus isMasterBasic = ProductStatus.NotInstalled;


        public static ProductStatus IsMasterServerBasicInstalled => isMasterBasic;

        /// <summary>
        /// Like the other overrides here, the setter discards assigned values; each get builds a
        /// new ObjectName for this instance.
        /// </summary>
        public override Alvovio.Diag.Framework.ObjectName Source
        {
            get
            {
                return new Alvovio.Diag.Framework.ObjectName(this);
            }
            set { }
        }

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

        public override List<string> ProductFileXml => new List<string> { "MasterServer.xml" };

        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        protected override System.Collections.Generic.ICollection<Alvovio.Diag.Tables.SdProdVersion> RecognizedVersions
        {
            get { return Utils.GetRecognizedVersions(ProductShortName,ProductName); }
        }
        #endregion

        #region methods

        public override void CollectProduct()
        {
            // Written before SetStatus with a fixed label, so these records appear whether or not
            // the install is detected.
            new Alvovio.Diag.Tables.SdProdVar(ShortName, ShortName, Alvovio.Diag.Tables.SdProdVarTbl.ValueType.Reg, "Alvovio NetBackup Master Server").Write(Db);
            Alvovio.Diag.Framework.DbVar.Set(Db, ShortName, "Alvovio NetBackup Master Server", new Alvovio.Diag.Framework.ObjectName(this));
            SetStatus();
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Status comes from the SetStatus call above, so the summary document is written only
            // for a detected install.
            if (Status is ProductStatus.Installed)
            {
                var summaryNameSpace =assembly.GetManifestResourceNames();
                assembly.GetManifestResourceStream("Alvovio.Diag.Products.Scripts.INFO_MasterServer.xaml");
                new Alvovio.Diag.Tables.FlowDoc("NetBackup Master Server Summary", SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(),"Alvovio.Diag.Products.Scripts.INFO_MasterServer.xaml"), new Alvovio.Diag.Framework.ObjectName(), Alvovio.Diag.Tables.SdProd.ProductShortName.NBU.ToString()).Write(Db);
            }
            // The link record is written unconditionally.
            new Alvovio.Diag.Tables.BrileRoLink(Alvovio.Diag.Tables.BrileRoLink.Key.Website, "NBU_LT", "NBU.0", (int)Brand).Write(Db);
        }

        public override void ReadProduct()
        {
            isMasterBasic = Status;
        }

        /// <summary>
        /// Reads Install Type from the 64-bit registry view, while SetStatus uses the 32-bit view.
        /// A missing value reads as empty, and any exception yields false.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            try
            {
                using (var hKey = Framework.Win.RegKey.Open("HKLM\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", SystemView.Native64Bit))
                {
                    var installType = hKey.GetStringValue("Install Type", "");
                    if (installType == "NetBackup Master Server")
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
            // Reset first so that a missing INI Directory, or an exception before detection,
            // leaves NotInstalled.
            Status = ProductStatus.NotInstalled;
            try
            {
                var dir = DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "INI Directory", SystemView.Native32Bit);
                // Everything below needs the INI directory to exist. Directory mapping, the data
                // path and the version run even when Install Type is not the master value.
                if (dir != null && dir.Exists)
                {
                    var reg = new RegistryCollector(Db);
                    var keyinstallType = reg.CollectValue(@"HKLM\SOFTWARE\Veritas\NetBackup\CurrentVersion", "Install Type", SystemView.Native32Bit);
                    var installType = StRegValue.Lookup(Db, keyinstallType);
                    // Case-sensitive exact match. Status becomes Installed before the later steps,
                    // so an exception in them is swallowed but Installed is kept.
                    if (string.Compare(installType.Value, "NetBackup Master Server") == 0)
                    {
                        Status = ProductStatus.Installed;
                        ProductName = "NetBackup Master Server";
                    }

                    //Install Path
                    var installPath = dir.NativePath;
                    MapDir(SystemView.Native32Bit, installPath, NBUVar.InstallPath);

                    //Collect Version 
                    reg = new RegistryCollector(Db);
                    var keyVer = reg.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Veritas\NetBackup\CurrentVersion", "VERSION", SystemView.Native32Bit);

                    //Log Path
                    dir = DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Veritas\\NetBackup\\CurrentVersion", "Log Directory", SystemView.Native32Bit);
                    MapDir(SystemView.Native32Bit, dir.NativePath, NBUVar.DebuLogsPath);

                    //Get Db Data path
                    var installDir = reg.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Veritas\NetBackup\CurrentVersion", "INSTALLDIR", SystemView.Native32Bit);
                    var pathValue = StRegValue.Lookup(Db, installDir);
                    // No separator is inserted: an INSTALLDIR of C:\NBU\ gives
                    // C:\NBU\NetBackupDB\data.
                    NBUVar.DBDataPath = pathValue.Value + "NetBackupDB\\data";

                    //Complete version collection
                    var version = StRegValue.Lookup(Db, keyVer);
                    var versionValue = version.Value;
                    while (versionValue.Split('.').Length < 4)
                        versionValue += ".0";
                    Version = versionValue;


                }

            }
            catch (Exception) { }
            // Published even after a swallowed exception, so the static status matches this
            // instance's Status.
            isMasterBasic = Status;

            return Status;

        }
        #endregion
    }
}
