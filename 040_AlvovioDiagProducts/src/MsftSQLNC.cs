/*
 * Detects a SQL Native Client installation from one registry value and records its version in the
 * database. The constructor stores the registry path, the value name and a version label taken
 * from the enum, then calls Reload or Init depending on the reload command-line option.
 * CollectProduct calls SetStatus, which reads the value and, on success, replaces Version with the
 * registry data before a version-class row is written and its id kept in VarClassUID. ReadProduct
 * looks that row up instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using App = Alvovio.Diag.Framework.App;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
     internal class MsftSQLNC : ProductWrite
     {

        /// <summary>
        /// Member names end in 32BIT or 64BIT, and SetStatus checks for the 32BIT text in the name
        /// to pick the registry view.
        /// </summary>
        public enum NCVersion
         {
            SQLNC_Unknown = 0,
            SQLNC_9_32BIT = 1,
            SQLNC_9_64BIT = 2,
            SQLNC_10_32BIT = 3,
            SQLNC_10_64BIT = 4,
            SQLNC_11_32BIT = 5,
            SQLNC_11_64BIT = 6

         };

        public const string ProductName = "MsftSQLNC_LT";
        public const string ProductShortName = "MsftSQLNC";
        
         
        public string RegPath;
        public string RegValue;
       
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

        public override ProductType Type
        {
            get { return ProductType.Database; }
            set { }
        }

        public override bool IsDisplayed
        {
            get { return false; }
            set { }
        }
 
   
        public override List<string> ProductFileXml
        {
            get 
            {
                List<string> fileXml = new List<string>();
                fileXml.Add("MsftSQLNC.xml");
                return fileXml;
            }
        }

        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

#region Product Members

        public override ObjectName Source
        {
            get { return new ObjectName(this); }
            set { }
        }

        public override void CollectProduct()
        {
            if (SetStatus() == ProductStatus.Exists)
            {
                // At this point Version holds the registry data that SetStatus copied in, not the
                // enum name.
                MsftSQLNCVC vc = new MsftSQLNCVC { VersionString = Version };
                vc.RowId = vc.Write(Db);
                VarClassUID = vc.RowId;
            }
        }

        public override void ReadProduct()
        {
            try
            {
                // If vc comes back null, reading RowId throws, and the catch below records 0 as
                // the row id.
                MsftSQLNCVC vc = SdVarClass.Lookup<MsftSQLNCVC>(Db, new ObjectName(), App.Current.ExecutionDir);
                VarClassUID = vc.RowId;
            }
            catch (NullReferenceException)
            {
                VarClassUID = 0;
            }
        }

#endregion

        public MsftSQLNC()
        {
        }

        public MsftSQLNC(string regPath, string regValue, NCVersion ncVersion)  
        {
            RegPath = regPath;
            RegValue = regValue;
            // For example, NCVersion.SQLNC_10_32BIT becomes the text SQLNC_10_32BIT, which later
            // selects the 32-bit registry view.
            this.Version = ncVersion.ToString();

            if (UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.Reload))
                Reload(new ObjectName());
            else
                Init(new ObjectName());
        }

             
              
        ProductStatus SetStatus()
        {
            try
            {
               
                RegistryCollector regCollector = new RegistryCollector(Db);
                var curSystem = DbVarClass<SdSystem>.Lookup(base.Db, App.Current.ExecutionDir);
                SystemView sysView = SystemView.Default;

                // This test reads Version, so it must run before the assignment from the registry
                // value further down.
                if (Version.Contains("32BIT"))
                    sysView = SystemView.Registry32;


                long regRowId = regCollector.CollectValue(RegPath, RegValue, sysView);
                StRegValue strReg = StRegValue.Lookup(Db, regRowId);
                if (strReg.Exists)
                {
                    Status = ProductStatus.Exists;
                    // After this assignment a second call no longer finds 32BIT in Version, so it
                    // would use the default view.
                    Version = strReg.Value;
                    
                }
                else
                    Status = ProductStatus.NotFound;
               
            }
            catch (Exception)
            {
            }
            // Any exception above is swallowed, so Status keeps whatever value it held before the
            // call.
            return Status;
        }

    }
}
