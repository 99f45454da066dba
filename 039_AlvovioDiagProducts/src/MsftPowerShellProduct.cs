/*
 * Describes Windows PowerShell as a hidden solution-type product whose name, type and display flag
 * are fixed, and detects it through the registry. CollectProduct stores registry values through a
 * RegistryCollector bound to Db, then looks each one up by the returned id to test whether it is
 * present. An Install value marks the product installed, and only then is the engine version read
 * into Version. Any exception during collection is swallowed, leaving whatever status was set
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

// For pragma warning used to suppress CS1591, no XML documentation warnings
#pragma warning disable CS1591

namespace Alvovio.Diag.Products
{
    // This product encapsulates Windows PowerShell
    public class MsftPowerShellProduct : ProductWrite
    {
        public const String ProductName = "MsftPowerShell_LT";
        public const String ProductShortName = "MsftPowerShell";

        /// <summary>
        /// The empty setters here and on ShortName, Type, IsDisplayed and Source discard
        /// assignments, so these values cannot be changed from outside.
        /// </summary>
        public override String Name       { 
            get  { return ProductName; }
            set  {  }
        }
        public override String ShortName  {
            get { return ProductShortName; }
            set {  }
        }
        public override ProductType Type  {
            get { return ProductType.Solution; }
            set {  }
        }

        public override Boolean IsDisplayed {
            get { return false; }
            set {  }
        }
 
        public override System.Collections.Generic.List<String> ProductFileXml
        {
            // Builds a new one-item list on each read, so a caller that modifies it does not
            // affect later reads.
            get 
            {
                System.Collections.Generic.List<String> fileList = 
                                        new System.Collections.Generic.List<String>();
                fileList.Add("MsftPowerShell.xml");
                return fileList;
            }
        }

        public override Assembly Assembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public override ObjectName Source  
        {
            get 
            {
                return new ObjectName(this); 
            }
            set 
            {  
            }
        }

        // CollectProduct - Collect the basic model for the product
        public override void CollectProduct()
        {
            RegistryCollector regCollector = new RegistryCollector(Db);
 
            try
            {
                const String regPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Powershell\\1";
                // CollectValue returns an id rather than the value itself, and StRegValue.Lookup
                // resolves that id against the same Db.
                long installVersionId = 
                        regCollector.CollectValue(regPath, "Install", 
                                                    SystemView.Windows64BitView);
                StRegValue installVersion = StRegValue.Lookup(Db, installVersionId);
                // The engine key is queried only when Install exists; if Install exists but
                // PowerShellVersion does not, Status becomes Installed while Version keeps its
                // prior value.
                if (installVersion.IsPresent()) 
                {
                    Status = ProductStatus.Installed;
                    const String psEngRegPath = 
                                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\PowerShell\\1\\PowerShellEngine";
                    long engineVersionId = 
                                regCollector.CollectValue(psEngRegPath, "PowerShellVersion", 
                                                            SystemView.Windows64BitView);
                    StRegValue psVersion = StRegValue.Lookup(Db, engineVersionId);
                    if (psVersion.IsPresent())
                    {
                        Version = psVersion.ExpandedValue;
                    }                
                }
            }
            catch (Exception)
            {
                //Do nothing
            }
        }
    }
}
