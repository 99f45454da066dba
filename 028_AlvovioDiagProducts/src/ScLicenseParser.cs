/*
 * Reads the JSON license listing collected as NBULicense.JSON, picks one license key and stores
 * its details and feature lists in an NBULicense record. Run deserializes the text into
 * RootObject, Key and Feature, asks GetLatestLicense which registered key to report, adds label
 * and value rows for each key carrying that registered key, and splits the NBUFeatureList
 * catalogue into installed and not-installed features. The lookup, parsing and single write after
 * the loop all run between Sql.TransactionBegin and Sql.TransactionEnd.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Json.NET builds this through the parameterless constructor, so keys starts as an empty list
    /// and a document without a keys array leaves the loops in Run with nothing to do.
    /// </summary>
    public class RootObject
    {
        public List<Key> keys { get; set; }
        public int retval { get; set; }

        public RootObject()
        {
            keys = new List<Key>();
            retval = 0;
        }
        public RootObject(List<Key> xiKeys, int xiRetVal)
        {
            keys = xiKeys;
            retval = xiRetVal;
        }
    }

    public class Feature
    {
        public int feature_id { get; set; }
        public string feature_id_str { get; set; }
        public string feature_str { get; set; }
    }

    /// <summary>
    /// One license key entry, with property names matching the JSON member names. Only
    /// registered_key, hard_endmonth, hard_endyear, hard_expired, product_id_str, type_str and
    /// features are read in this file.
    /// </summary>
    public class Key
    {
        public int active_count { get; set; }
        public int client_platform { get; set; }
        public string client_platform_str { get; set; }
        public int client_tier { get; set; }
        public string client_tier_str { get; set; }
        public int count { get; set; }
        public int demo_enddate { get; set; }
        public string demo_enddate_str { get; set; }
        public int demo_expired { get; set; }
        public string demo_expired_str { get; set; }
        public List<Feature> features { get; set; }
        public int file_version { get; set; }
        public string file_version_hex { get; set; }
        /// <summary>
        /// A zero here or in hard_endyear makes GetLatestLicense treat the key as having no end
        /// date.
        /// </summary>
        public int hard_endmonth { get; set; }
        public int hard_endyear { get; set; }
        /// <summary>
        /// GetLatestLicense treats 0 as not expired and 1 as expired, and any other value keeps the
        /// key from being chosen.
        /// </summary>
        public int hard_expired { get; set; }
        public string hard_expired_str { get; set; }
        public string hostname { get; set; }
        public int product_id { get; set; }
        public string product_id_str { get; set; }
        public string registered_key { get; set; }
        public int serial_no { get; set; }
        public int server_platform { get; set; }
        public string server_platform_str { get; set; }
        public int server_tier { get; set; }
        public string server_tier_str { get; set; }
        public int site { get; set; }
        public string site_str { get; set; }
        public int time_added { get; set; }
        public string time_added_str { get; set; }
        public int type { get; set; }
        public string type_str { get; set; }
        public string unregistered_key { get; set; }
    }
    /// <summary>
    /// One label and value row in the key section of NBULicense.
    /// </summary>
    public class NBULicenseProperties
    {
        public String License { get; set; }
        public String LicenseDetails { get; set; }
    }

    /// <summary>
    /// One feature row with its localized installed or not-installed status.
    /// </summary>
    public class NBULicenseFeatures
    {
        public String LicenseFeature { get; set; }
        public String FeatureStatus { get; set; }
    }

    /// <summary>
    /// Record saved by Write. Its three lists are created empty so Run and CreateFeatureList can
    /// add to them without null checks.
    /// </summary>
    public class NBULicense : Alvovio.Diag.Tables.DbVarClass<NBULicense>
    {
        protected override string Dll { get { return "NBU.dll"; } }

        public List<NBULicenseProperties> LicenseKeyList { get; set; }
        public List<NBULicenseFeatures>  LicenseKeyInstalledFeatureList { get; set; }
        public List<NBULicenseFeatures> LicenseKeyNotInstalledFeatureList { get; set; }
        public NBULicense()
            : base()
        {
           LicenseKeyList = new List<NBULicenseProperties>();
            LicenseKeyInstalledFeatureList = new List<NBULicenseFeatures>();
            LicenseKeyNotInstalledFeatureList = new List<NBULicenseFeatures>();
        }
    }

    public class ScLicenseParser : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            Alvovio.Diag.Products.NBULicense nbulicense = new NBULicense();
            Sql.TransactionBegin(Db);

                string privateTmpPath = App.Current.PrivateTempDir + "\\NBULicense.JSON";

                //Use of FileInfo to read from NBULicense.JSON 
                Alvovio.Diag.Os.FileInfo FileInfo = (Alvovio.Diag.Os.FileInfo)Alvovio.Diag.Os.FileInfo.LookupByPath(Db, privateTmpPath, Alvovio.Diag.Framework.SystemView.Host);
                var file_content = FileInfo.CollectedText;
                RootObject oRootObject = JsonConvert.DeserializeObject<RootObject>(file_content);

                NBULicenseProperties nbuproperties = null;

                // Every key whose registered_key equals the chosen one is reported, so a
                // duplicated entry adds a second set of rows and features.
                string StrLatestRegisteredKey = GetLatestLicense(oRootObject);

                foreach (Key key in oRootObject.keys)
                {
                    if (StrLatestRegisteredKey == key.registered_key.ToString())
                    {
                        nbuproperties = new NBULicenseProperties();
                        // No case in FeatureNameString matches "NULL", so this first row has an
                        // empty label as well as empty details.
                        nbuproperties.License = FeatureNameString("NULL");
                        nbuproperties.LicenseDetails = string.Empty;
                        nbulicense.LicenseKeyList.Add(nbuproperties);

                        nbuproperties = new NBULicenseProperties();
                        nbuproperties.License = FeatureNameString("registered_key");
                        nbuproperties.LicenseDetails = key.registered_key.ToString();
                        nbulicense.LicenseKeyList.Add(nbuproperties);

                        nbuproperties = new NBULicenseProperties();
                        nbuproperties.License = FeatureNameString("hard_date");
                        // Shown month first, e.g. month 2 and year 2030 give "2 - 2030", and a key
                        // with no end date shows its zeros.
                        nbuproperties.LicenseDetails = key.hard_endmonth.ToString() + " - " + key.hard_endyear.ToString();
                        nbulicense.LicenseKeyList.Add(nbuproperties);

                        nbuproperties = new NBULicenseProperties();
                        nbuproperties.License = FeatureNameString("product_id_str");
                        nbuproperties.LicenseDetails = key.product_id_str.ToString();
                        nbulicense.LicenseKeyList.Add(nbuproperties);

                        nbuproperties = new NBULicenseProperties();
                        nbuproperties.License = FeatureNameString("type_str");
                        nbuproperties.LicenseDetails = key.type_str.ToString();
                        nbulicense.LicenseKeyList.Add(nbuproperties);

                        // FeatureNameString maps "features" to "Features", so the feature lists
                        // are built for each matching key.
                        if (FeatureNameString("features") == "Features")
                        {
                            CreateFeatureList(ref nbulicense, key);
                        }
                    }
                }
                // Saved once, after all keys are handled, inside the open transaction.
                Write(Db, nbulicense);          
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Ok;
        }

        private void Write(Db db, NBULicense nbulicense)
        {
              nbulicense.Write(db);
        }

        /// <summary>
        /// Maps a JSON field name to its display label by exact, case-sensitive match, and any name
        /// without a case gives an empty string.
        /// </summary>
        private string FeatureNameString(String xiInputStr)
        {
            String oStr = string.Empty;
            switch (xiInputStr)
            {
                case "registered_key":
                    oStr = "Registered Key";
                    break;
                case "hard_date":
                    oStr = "Hard License End Date";
                    break;                
                case "product_id_str":
                    oStr = "Product Name";
                    break;
                case "type_str":
                    oStr = "License Type";
                    break;
                case "features":
                    oStr = "Features";
                    break;
                case "hard_expired_str":
                    oStr = "Hard License Expired";
                    break;
                                 
            }
            return oStr;
        }

        /// <summary>
        /// Each feature of the key goes to the installed list and is struck from a fresh catalogue
        /// copy, and what is left becomes the not-installed list. For a key whose features are
        /// "Vault" and "Accelerator", those two are installed and every other catalogue entry is
        /// listed as not installed.
        /// </summary>
        private void CreateFeatureList(ref NBULicense xinbulic, Key xiLickey)
        {
            NBULicenseFeatures features = null;
            List<String> nbuFeatureList = NBUFeatureList();
            foreach (Feature featuresinner in xiLickey.features)
            {
                features = new NBULicenseFeatures();
                features.LicenseFeature = (featuresinner.feature_str == null) ? featuresinner.feature_id_str : featuresinner.feature_str;
                features.FeatureStatus = LtString.Format("FeatureInstalled_LT", "");
                xinbulic.LicenseKeyInstalledFeatureList.Add(features);
                // Remove drops only the first exact, case-sensitive match and does nothing when
                // the label is absent, so a label outside the catalogue adds an installed row
                // without shrinking the not-installed list.
                nbuFeatureList.Remove(features.LicenseFeature);
            }

            foreach (String leftOutFeature in nbuFeatureList)
            {
                features = new NBULicenseFeatures();
                features.LicenseFeature = leftOutFeature;
                features.FeatureStatus = LtString.Format("FeatureNotInstalled_LT", "Not");
                xinbulic.LicenseKeyNotInstalledFeatureList.Add(features);
            }
        }

        /// <summary>
        /// Picks the key with the latest hard end date, preferring keys with hard_expired 0;
        /// expired keys count only until the first non-expired key is seen, and returns an empty
        /// string if no key has hard_expired 0 or 1. The running date is not reset at that point,
        /// so order matters: an expired key ending Dec 2031 followed by an active key ending Jun
        /// 2030 keeps the expired key, since Jun 2030 is not later.
        /// </summary>
        private string GetLatestLicense(RootObject xirObject)
        {
            string oStr = String.Empty;
            Boolean isNonExpired = false;
            DateTime curEndDate = DateTime.MinValue;
            DateTime currentLatestEndDate = DateTime.MinValue;

            foreach (Key key in xirObject.keys)
            {
                // The end date is the last day of the hard end month, e.g. year 2030, month 2
                // gives 28 Feb 2030. A zero month or year marks a permanent key, which never ends.
                // Any other month outside 1 to 12 or year outside 1 to 9999 throws.
                if (key.hard_endyear == 0 || key.hard_endmonth == 0)
                {
                    curEndDate = DateTime.MaxValue;
                }
                else
                {
                    int daysInMonth = DateTime.DaysInMonth(key.hard_endyear, key.hard_endmonth);
                    curEndDate = new DateTime(key.hard_endyear, key.hard_endmonth, daysInMonth);
                }

                if (key.hard_expired == 0)
                {
                    isNonExpired = true;
                    // Compare returns 1 only for a strictly later date, so among equal end dates,
                    // two no-end-date keys included, the first one stays chosen.
                    if (DateTime.Compare(curEndDate, currentLatestEndDate) == 1)
                    {
                        currentLatestEndDate = curEndDate;
                        oStr = key.registered_key.ToString();
                    }
                }
                if ((key.hard_expired == 1) && (isNonExpired == false))
                {
                    if (DateTime.Compare(curEndDate, currentLatestEndDate) == 1)
                    {
                        currentLatestEndDate = curEndDate;
                        oStr = key.registered_key.ToString();
                    }
                }
            }
            return oStr;
        }

        /// <summary>
        /// A new list is built on each call, so removals in CreateFeatureList never carry into
        /// later calls. An entry counts as installed only when a feature's label matches it
        /// exactly.
        /// </summary>
        private List<String> NBUFeatureList()
        {
            List<String> nbufeaturelist = new List<string>();
            nbufeaturelist.Add("Base NetBackup");
            nbufeaturelist.Add("Unrestricted features");
            nbufeaturelist.Add("Additional clients");
            nbufeaturelist.Add("Generate digest");
            nbufeaturelist.Add("Snapshot Client <FlashBackup>");
            nbufeaturelist.Add("Fastbackup for Auspex - No Longer Available");
            nbufeaturelist.Add("EMC");
            nbufeaturelist.Add("NDMP");
            nbufeaturelist.Add("Global Data Manager");
            nbufeaturelist.Add("Tivoli Plus Module");
            nbufeaturelist.Add("Shared Storage Option");
            nbufeaturelist.Add("Advanced Reporting Option");
            nbufeaturelist.Add("MS Exchange extension");
            nbufeaturelist.Add("MS SQL Server extension");
            nbufeaturelist.Add("DB2 extension");
            nbufeaturelist.Add("Lotus Notes extension");
            nbufeaturelist.Add("Oracle extension");
            nbufeaturelist.Add("Informix extension");
            nbufeaturelist.Add("Sybase extension");
            nbufeaturelist.Add("SQL-Backtrack extension");
            nbufeaturelist.Add("SAP extension");
            nbufeaturelist.Add("Snapshot Client <Oracle on UNIX Advanced BLI Agent>");
            nbufeaturelist.Add("Encryption (Legacy DES 40-bit)");
            nbufeaturelist.Add("Encryption (Legacy DES 56-bit)");
            nbufeaturelist.Add("Teradata");
            nbufeaturelist.Add("Intelligent Disaster Recovery");
            nbufeaturelist.Add("DataStore");
            nbufeaturelist.Add("Open File Backup - deprecated");
            nbufeaturelist.Add("Additional Drives/Robotics");
            nbufeaturelist.Add("Library Based Tape Drives");
            nbufeaturelist.Add("GDM Managed Server");
            nbufeaturelist.Add("Snapshot Client <Core Frozen Image Services>");
            nbufeaturelist.Add("Snapshot Client <Offhost and SAN Data Movement Services>");
            nbufeaturelist.Add("Snapshot Client <Oracle ServerFree Agent>");
            nbufeaturelist.Add("Vault");
            nbufeaturelist.Add("Snapshot Client <Extended Frozen Image Services>");
            nbufeaturelist.Add("Oracle extension <Database Archiver>");
            nbufeaturelist.Add("EMC Fastrax Data Engine - No Longer Available");
            nbufeaturelist.Add("Inline Tape Copy");
            nbufeaturelist.Add("Snapshot Client <Persistent Frozen Image>");
            nbufeaturelist.Add("Device Qualification Tools");
            nbufeaturelist.Add("MS SharePoint Agent");
            nbufeaturelist.Add("Snapshot Client");
            nbufeaturelist.Add("5.0 key bit");
            nbufeaturelist.Add("StorageTek ACS Robotic Libraries");
            nbufeaturelist.Add("Fujitsu LMF Robotic Libraries");
            nbufeaturelist.Add("IBM ATL Robotic Libraries");
            nbufeaturelist.Add("ADIC DAS/SDLC Robotic Libraries");
            nbufeaturelist.Add("Microsoft RSM Robotic Libraries");
            nbufeaturelist.Add("Remote Media Server Support");
            nbufeaturelist.Add("Robotic Library Sharing Support");
            nbufeaturelist.Add("Remote Client Support");
            nbufeaturelist.Add("StorageTek Virtualization");
            nbufeaturelist.Add("Open File Backup");
            nbufeaturelist.Add("Encryption");
            nbufeaturelist.Add("Bare Metal Restore");
            nbufeaturelist.Add("Virtual Tape Option");
            nbufeaturelist.Add("NAS SnapVault Option");
            nbufeaturelist.Add("Flexible Disk Option");
            nbufeaturelist.Add("PureDisk MS SQL Server Agent");
            nbufeaturelist.Add("Enterprise Vault Agent");
            nbufeaturelist.Add("Media Server Encryption Option");
            nbufeaturelist.Add("OpenStorage Disk Option");
            nbufeaturelist.Add("PureDisk MS Exchange Agent");
            nbufeaturelist.Add("SAN Client");
            nbufeaturelist.Add("PureDisk Option");
            nbufeaturelist.Add("PureDisk Remote Office");
            nbufeaturelist.Add("PureDisk Remote Office 256G");
            nbufeaturelist.Add("Accelerator");
            nbufeaturelist.Add("Replication Director");
            nbufeaturelist.Add("SureScale");

            return nbufeaturelist;
        }
    }
}
