/*
 * Copies Windows Installer product, patch and feature data from the registry into database tables
 * and reads it back as objects. CollectAllProducts walks each user key under Installer\UserData
 * and passes it to CollectUserProducts. That method hands each product key to CollectProduct.
 * CollectProduct skips products already in the table; otherwise it builds a product from
 * InstallProperties, stores it, then stores its patches and its features. A feature's install
 * state comes from decoding component GUIDs out of its Darwin descriptor and checking which exist
 * under the user's Components key. The lookups read rows with fixed column arrays that the DataRow
 * constructors index by position, and ScNetworkConfig is a separate collector that runs the
 * Winsock catalog collection.
 */
namespace Alvovio.Diag.Os
{
    #region Using directives

    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Framework;
    using Tables;
    using Alvovio.Help;
    using Win = Framework.Win;
    using Help = Alvovio.Help;

    #endregion

    /// <summary>
    /// One installed MSI product, built either from a stored row or from a registry
    /// InstallProperties key; patches and features are filled only by the lookups that ask for
    /// them.
    /// </summary>
    public class MsiProductInfo
    {
        /// <summary>
        /// Column order here is the contract with the DataRow constructor, which reads row[0] to
        /// row[9] by position, so inserting or reordering a field means updating both.
        /// </summary>
        static Field[] columns =
        {
            MsiProductTbl.Guid_LTH,
            MsiProductTbl.ProductName_LTH,
            MsiProductTbl.DisplayVersion_LTH,
            MsiProductTbl.InstallDate_LTH,
            MsiProductTbl.InstallLocation_LTH,
            MsiProductTbl.InstallSource_LTH,
            MsiProductTbl.LocalPackage_LTH,
            MsiProductTbl.ModifyPath_LTH,
            MsiProductTbl.Publisher_LTH,
            MsiProductTbl.UninstallString_LTH
        };

        /// <summary>
        /// Expects a row selected with the columns array; every cell is turned into text, so a
        /// DBNull cell becomes an empty string rather than failing.
        /// </summary>
        private MsiProductInfo(DataRow row)
        {
            m_guid = new MsiGuid(row[0].ToString());
            m_display_name = row[1].ToString();
            m_display_version = row[2].ToString();
            // Assigning through the string property parses it, so an unparseable stored value
            // leaves m_install_date at DateTime.MinValue.
            m_install_date_string = row[3].ToString();    // also sets m_install_date
            m_install_location = row[4].ToString();
            m_install_source = row[5].ToString();
            m_local_package = row[6].ToString();
            m_modify_path = row[7].ToString();
            m_publisher = row[8].ToString();
            m_uninstall_string = row[9].ToString();
        }
        
        /// <summary>
        /// Missing registry values default to the empty string, so a sparse InstallProperties key
        /// still yields a product with blank fields.
        /// </summary>
        private MsiProductInfo(MsiGuid product_guid, Win.RegKey install_key)
        {
            m_guid = product_guid;
            m_display_name = install_key.GetStringValue("DisplayName", "");
            m_display_version = install_key.GetStringValue("DisplayVersion", "");
            m_install_date_string = install_key.GetStringValue("InstallDate", "");    // also sets m_install_date
            m_install_location = install_key.GetStringValue("InstallLocation", "");
            m_install_source = install_key.GetStringValue("InstallSource", "");
            m_local_package = install_key.GetStringValue("LocalPackage", "");
            m_modify_path = install_key.GetStringValue("ModifyPath", "");
            m_publisher = install_key.GetStringValue("Publisher", "");
            m_uninstall_string = install_key.GetStringValue("UninstallString", "");
        }

        /// <summary>
        /// Inserts one row keyed by the short GUID form; the insert is asked to throw on database
        /// errors, and the result is always true when it returns.
        /// </summary>
        private bool Store(Db db)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.AddField(MsiProductTbl.Guid_LTH, m_guid.m_short_form);
            sql.AddField(MsiProductTbl.ProductName_LTH, m_display_name);
            sql.AddField(MsiProductTbl.DisplayVersion_LTH, m_display_version);
            // The getter re-formats the parsed date, so what is stored is the normalised yyyyMMdd
            // text, not the raw registry value.
            sql.AddField(MsiProductTbl.InstallDate_LTH, m_install_date_string);
            sql.AddField(MsiProductTbl.InstallLocation_LTH, m_install_location);
            sql.AddField(MsiProductTbl.InstallSource_LTH, m_install_source);
            sql.AddField(MsiProductTbl.LocalPackage_LTH, m_local_package);
            sql.AddField(MsiProductTbl.ModifyPath_LTH, m_modify_path);
            sql.AddField(MsiProductTbl.Publisher_LTH, m_publisher);
            sql.AddField(MsiProductTbl.UninstallString_LTH, m_uninstall_string);
            sql.Insert(DbException.Throw.Yes);
            
            return true;
        }

        public MsiGuid m_guid { get; private set; }
        public string m_display_name { get; private set; }
        public string m_display_version { get; private set; }
        public string m_install_location { get; private set; }
        public string m_install_source { get; private set; }
        public string m_local_package { get; private set; }
        public string m_modify_path { get; private set; }
        public string m_publisher { get; private set; }
        public string m_uninstall_string { get; private set; }

        public DateTime m_install_date { get; private set; }
        /// <summary>
        /// Text view of m_install_date; setting it parses, getting it formats, so the pair
        /// round-trips only for valid eight-digit dates.
        /// </summary>
        public string m_install_date_string
        {
            get
            {
                // When parsing failed this yields the yyyyMMdd form of DateTime.MinValue rather
                // than an empty string.
                return m_install_date.ToString("yyyyMMdd");
            }
            private set
            {
                // Reset first so that any non-matching or invalid input leaves MinValue instead of
                // a previous date.
                m_install_date = DateTime.MinValue;

                // Eight digits alone are not enough: a month of 13 or a day of 32 passes the
                // pattern but throws in the DateTime constructor, and the catch leaves MinValue.
                try
                {
                    // Must be YYYYMMDD
                    if (Regex.IsMatch(value, @"^[0-9]{8}$"))
                        m_install_date = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6)));
                }
                catch (Exception /* ex */)
                {
                }
            }
        }

        /// <summary>
        /// Null unless a lookup requested patches; products built during collection never set it.
        /// </summary>
        public List<MsiProductPatch> patches { get; private set; }
        public List<MsiProductFeature> features { get; private set; }

        /// <summary>
        /// Finds a product by its short GUID form and returns the first matching row, or null when
        /// the query returns no table or no rows.
        /// </summary>
        public static MsiProductInfo LookupProduct(Db db, MsiGuid guid, bool getPatches = true, bool getFeatures = true)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.Where.And(MsiProductTbl.Guid_LTH, SqlWhere.Operator.Equal, guid.m_short_form);
            sql.AddFields(columns);
            DataTable dt = sql.ExecuteRows();
            
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used; further rows with the same key are ignored.
                    MsiProductInfo ret = new MsiProductInfo(dt.Rows[0]);

                    if (getPatches)
                    {
                        // The caller's guid is passed on here, whereas the other overloads use the
                        // GUID read back from the row.
                        ret.patches = MsiProductPatch.LookupProductPatches(db, guid);
                    }

                    if (getFeatures)
                    {
                        ret.features = MsiProductFeature.LookupProductFeatures(db, guid);
                    }
                    
                    return ret;
                }
                
                return null;
            }

            return null;
        }

        /// <summary>
        /// Matches on exact product name; if several products share a name, the first row returned
        /// wins.
        /// </summary>
        public static MsiProductInfo LookupProduct(Db db, string name, bool getPatches = true, bool getFeatures = true)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.Where.And(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Equal, name);
            sql.AddFields(columns);
            DataTable dt = sql.ExecuteRows();
            
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    var ret = new MsiProductInfo(dt.Rows[0]);

                    if (getPatches)
                    {
                        // Patches and features are keyed by the row's GUID, since the name alone
                        // cannot find them.
                        ret.patches = MsiProductPatch.LookupProductPatches(db, ret.m_guid);
                    }

                    if (getFeatures)
                    {
                        ret.features = MsiProductFeature.LookupProductFeatures(db, ret.m_guid);
                    }
                    
                    return ret;
                }
                
                return null;
            }

            return null;
        }

        /// <summary>
        /// Accepts any prebuilt filter, replacing the empty Where clause of the new query, and
        /// otherwise behaves like the other two overloads.
        /// </summary>
        public static MsiProductInfo LookupProduct(Db db, SqlWhere sqlWhere, bool getPatches = true, bool getFeatures = true)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.Where = sqlWhere;
            sql.AddFields(columns);
            DataTable dt = sql.ExecuteRows();
            
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    var ret = new MsiProductInfo(dt.Rows[0]);

                    if (getPatches)
                    {
                        ret.patches = MsiProductPatch.LookupProductPatches(db, ret.m_guid);
                    }

                    if (getFeatures)
                    {
                        ret.features = MsiProductFeature.LookupProductFeatures(db, ret.m_guid);
                    }
                    
                    return ret;
                }
                
                return null;
            }

            return null;
        }

        /// <summary>
        /// Selects only the GUID column, so this costs one query regardless of product count; the
        /// result is empty rather than null when nothing is found.
        /// </summary>
        public static List<MsiGuid> LookupAllProductGuids(Db db)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.AddField(MsiProductTbl.Guid_LTH);
            DataTable dt = sql.ExecuteRows();
            var products = new List<MsiGuid>();
            
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    products.Add(new MsiGuid(dr[0].ToString()));
                }
            }

            return products;
        }

        /// <summary>
        /// Always loads patches and features: one query for products plus two more per product, so
        /// N products cost 2N + 1 queries.
        /// </summary>
        public static List<MsiProductInfo> LookupAllProducts(Db db)
        {
            var sql = new Sql<MsiProductTbl>(db);
            sql.AddFields(columns);
            DataTable dt = sql.ExecuteRows();
            var products = new List<MsiProductInfo>();
            
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    MsiProductInfo p = new MsiProductInfo(dr);
                    p.patches = MsiProductPatch.LookupProductPatches(db, p.m_guid);
                    p.features = MsiProductFeature.LookupProductFeatures(db, p.m_guid);
                    products.Add(p);
                }
            }

            return products;
        }

        #region Collection Functions

        /// <summary>
        /// Entry point for collection; returns how many products were found or already stored,
        /// counted across every user key under UserData.
        /// </summary>
        internal static int CollectAllProducts(Db db, Alvovio.Help.ProgressController progress)
        {
            //1) Get list of product GUIDs from Installer/Products
            //Subkeys: UserData\UserID\Products\ProductGUID
            //Subkeys: UserData\UserID\Components
            //ValueName: Values of installed components keys

            App.Current.ProgressSubItem.Reset(Help.ProgressModeType.Countup1, "GetMsi_LT", 100);
            // The application-wide sub-progress is always reset, and the optional controller gets
            // the same reset, so both advance together per product.
            if (progress != null)
            {
                progress.Reset(Help.ProgressModeType.Countup1, "GetMsi_LT", 100);
            }
            
            int count = 0;
            
            // Held outside the try so the catch can report which user key was being processed when
            // the failure occurred.
            Win.RegKey subkey = null;

            try
            {
                //All installed products are here, but will need elevated privilege to see this
                using (Win.RegKey userdatakey = Win.RegKey.Open(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Installer\UserData", SystemView.Default))
                {
                    if (userdatakey != null)
                    {
                        foreach (Win.RegKey userkey in userdatakey.Subkeys)
                        {
                            subkey = userkey;
                            count += CollectUserProducts(db, userkey, progress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the walk over remaining users, but the count collected so far
                // is still returned and included in the report.
                ex.ReportToDb(db, string.Format(@"Collected: {0} items, subkey: {1}", count, subkey == null ? "IsNull" : subkey.Name));
            }

            return count;
        }

        /// <summary>
        /// Handles one user's Products and Components keys and returns the number of products
        /// CollectProduct accepted; returns 0 if either key is missing or an exception occurs.
        /// </summary>
        private static int CollectUserProducts(Db db, Win.RegKey user_key, Alvovio.Help.ProgressController progress)
        {
            int ret = 0;

            try
            {
                //User-data/<userguid>/Components lists all components -> HKEY_COMPONENTS_CLASSES_ROOT
                //  Each subkey (componentid) value contains list of keys for other HKEY_INSTALLER_CLASSES_ROOT entries, 
                //  where the name is the ProductID and the Display name is  the productname being used for install
            
                //User-data/<userguid>/Product
                //  Entries here is a map of Full GUID to Short GUIDs
                //  Subkeys:
                //     InstallEnvironment
                //     InstallProperties
                //     Patches
                //     Usage
                using (Win.RegKey components_key = user_key.OpenSubkey("Components"))
                using (Win.RegKey products_key = user_key.OpenSubkey("Products"))
                {
                    // Both keys are needed: products supply the entries, and components are needed
                    // to judge each feature's install state.
                    if (products_key != null && components_key != null)
                    {
                        int count = 0;

                        foreach (Win.RegKey product_key in products_key.Subkeys)
                        {
                            // A non-null result includes products that were already in the table,
                            // so this counts known products, not only newly stored ones.
                            if (CollectProduct(db, product_key, components_key, progress) != null)
                            {
                                count++;
                            }
                        }
                            
                        ret = count;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(Help.ReportException.To.Db, db);
            }

            return ret;
        }

        /// <summary>
        /// Returns the stored product for this key, reading the registry only when the GUID is not
        /// yet in the table; returns null when the key has no InstallProperties subkey or an
        /// exception is swallowed.
        /// </summary>
        private static MsiProductInfo CollectProduct(Db db, Win.RegKey product_key, Win.RegKey components_key, Alvovio.Help.ProgressController progress)
        {
            try
            {
                // The registry subkey name is used directly as the product GUID.
                MsiGuid guid = new MsiGuid(product_key.Name);
                
                // Acts as a duplicate check: a product seen under an earlier user is returned as
                // is, and its patches and features are not collected again.
                MsiProductInfo info = MsiProductInfo.LookupProduct(db, guid, false, false);
                if (info != null)
                {
                    return info;
                }
                
                // Without InstallProperties nothing is stored and the method falls through to
                // return null.
                using (Win.RegKey installkey = product_key.OpenSubkey("InstallProperties"))
                {
                    if (installkey != null)
                    {
                        info = new MsiProductInfo(guid, installkey);

                        App.Current.ProgressSubItem.Increment(info.m_display_name, true);
                        if (progress != null)
                        {
                            progress.Increment(info.m_display_name, true);
                        }
                        
                        // The product row is inserted before its patches and features, which are
                        // keyed by the same GUID.
                        info.Store(db);
                        info.CollectPatchesAndFeatures(db, guid, product_key, components_key);
                        
                        return info;
                    }
                }
            }
            catch (System.ArgumentException)
            {
            }
            catch (Exception ex)
            {
                var logEntry = new CmdLogEntry(new ObjectName("CollectProduct"), SdCmdLogTbl.EntryType.CmdExceptionNotReported, "CollectProduct" + ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Stores one row per subkey of Patches and one row per value of Features; a missing key of
        /// either kind is simply skipped.
        /// </summary>
        private void CollectPatchesAndFeatures(Db db, MsiGuid product_guid, Win.RegKey product_key, Win.RegKey components_key)
        {
            using (Win.RegKey patchkeys = product_key.OpenSubkey("Patches"))
            {
                if (patchkeys != null)
                    foreach (Win.RegKey patchkey in patchkeys.Subkeys)
                    {
                        MsiProductPatch p = new MsiProductPatch(product_guid, patchkey);
                        p.Store(db);
                    }
            }
            
            using (Win.RegKey featureskey = product_key.OpenSubkey("Features"))
            {
                if (featureskey != null)
                    foreach (Win.RegValue value in featureskey.Values)
                    {
                        // Each feature is judged against the same user's Components key that was
                        // passed down from CollectUserProducts.
                        var f = new MsiProductFeature(product_guid, value, components_key);
                        f.Store(db);
                    }
            }
        }
        #endregion
    }

    /// <summary>
    /// One feature of a product with an install state computed from its components; built either
    /// from a stored row or from a registry Features value.
    /// </summary>
    public class MsiProductFeature
    {
        /// <summary>
        /// Read by position in the DataRow constructor: GUID, name, parent name, then the numeric
        /// state in InstallStateI.
        /// </summary>
        static Field[] columns =
        {
            MsiFeatureTbl.ProductGuid_LTH,
            MsiFeatureTbl.FeatureName_LTH,
            MsiFeatureTbl.ParentFeatureName_LTH,
            MsiFeatureTbl.InstallStateI
        };

        /// <summary>
        /// Returns the first row matching both product and feature name, or null when none match;
        /// database exceptions are swallowed and also yield null.
        /// </summary>
        public static MsiProductFeature LookupFeature(Db db, MsiGuid product_guid, string feature_name)
        {
            try
            {
                var sql = new Sql<MsiFeatureTbl>(db);
                sql.Where.And(MsiFeatureTbl.ProductGuid_LTH, SqlWhere.Operator.Equal, product_guid.m_short_form);
                sql.Where.And(MsiFeatureTbl.FeatureName_LTH, SqlWhere.Operator.Equal, feature_name);
                sql.AddFields(columns);
                DataTable dt = sql.ExecuteRows();
                
                if (dt.Rows.Count > 0)
                {
                    return new MsiProductFeature(dt.Rows[0]);
                }
            }
            catch (DbException)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns every stored feature of one product, or an empty list when there are none or a
        /// database exception is raised.
        /// </summary>
        public static List<MsiProductFeature> LookupProductFeatures(Db db, MsiGuid product_guid)
        {
            var features = new List<MsiProductFeature>();
            
            try
            {
                var sql = new Sql<MsiFeatureTbl>(db);
                sql.Where.And(MsiFeatureTbl.ProductGuid_LTH, SqlWhere.Operator.Equal, product_guid.m_short_form);
                sql.AddFields(columns);
                DataTable dt = sql.ExecuteRows();

                foreach (DataRow dr in dt.Rows)
                {
                    features.Add(new MsiProductFeature(dr));
                }
            }
            catch (DbException)
            {
            }

            return features;
        }

        private MsiProductFeature(DataRow row)
        {
            m_product_guid  = new MsiGuid(row[0].ToString());
            m_feature_name = row[1].ToString();
            m_parent_feature_name = row[2].ToString();
            // Restores the state from the integer column, which Store writes as the enum's numeric
            // value.
            m_install_state = (MsiFeatureInstallState)SdConvert.ChangeType<int>(row[3]);
        }

        /// <summary>
        /// Builds a feature from a registry value whose name is the feature and whose text is its
        /// Darwin descriptor, and counts how many of the decoded components exist under the
        /// Components key.
        /// </summary>
        internal MsiProductFeature(MsiGuid product_guid, Win.RegValue value, Win.RegKey components_key)
        {
            m_product_guid = product_guid;
            m_feature_name = value.Name;
            // Must precede the parse below, which overwrites the parent name when the descriptor
            // carries one.
            m_parent_feature_name = "";
            m_install_state = MsiFeatureInstallState.Error;

            // Feature value contents conform to the Darwin Descriptor format
            int installed_components = 0;
            List<MsiGuid> component_guids = ParseDarwinDescriptor(value.ToString());

            if (component_guids != null)
            {
                foreach (var component_guid in component_guids)
                {
                    try
                    {
                        // Components are looked up by short GUID form; a Win32 error on one
                        // component only leaves that one uncounted.
                        using (Alvovio.Diag.Framework.Win.RegKey installed_component_key = components_key.OpenSubkey(component_guid.m_short_form))
                        {
                            if (installed_component_key != null)
                                installed_components++;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
            }
            
            // State rules: unparseable descriptor gives Error, no components gives Indeterminate,
            // none found gives NotInstalled, all found gives Installed, and some found gives
            // PartiallyInstalled; for example 3 components with 2 keys present gives
            // PartiallyInstalled.
            if (component_guids == null)
            {
                // Descriptor could not be parsed; state stays Error
            }
            else if (component_guids.Count == 0)
            {
                // Also reached when the descriptor is empty or every 20-character chunk failed to
                // become a GUID.
                m_install_state = MsiFeatureInstallState.Indeterminate;
            }
            else
            {
                if (installed_components == 0)
                {
                    m_install_state = MsiFeatureInstallState.NotInstalled;
                }
                else
                {
                    if (installed_components == component_guids.Count)
                    {
                        m_install_state = MsiFeatureInstallState.Installed;
                    }
                    else
                    {
                        m_install_state = MsiFeatureInstallState.PartiallyInstalled;
                    }
                }
            }
        }
        
        /// <summary>
        /// Inserts one row with the state both as text and as its integer value; the result is
        /// always true when the insert returns.
        /// </summary>
        internal bool Store(Db db)
        {
            var sql = new Sql<MsiFeatureTbl>(db);
            sql.AddField(MsiFeatureTbl.ProductGuid_LTH, m_product_guid.m_short_form);
            sql.AddField(MsiFeatureTbl.FeatureName_LTH, m_feature_name);
            sql.AddField(MsiFeatureTbl.ParentFeatureName_LTH, m_parent_feature_name);
            sql.AddField(MsiFeatureTbl.InstallState_LTHD, m_install_state.ToString().Append());
            sql.AddField(MsiFeatureTbl.InstallStateI, (int)m_install_state);
            sql.Insert(DbException.Throw.Yes);
            return true;
        }

        public MsiGuid m_product_guid { get; private set; }
        public string m_feature_name { get; private set; }
        public string m_parent_feature_name { get; private set; }
        public MsiFeatureInstallState m_install_state { get; private set; }

        /// <summary>
        /// Maps one descriptor character to a digit 0 to 84: each listed character above which c
        /// lies shifts it down by one, closing the gaps of the skipped characters, then 33 is
        /// subtracted; for example '!' gives 0, and '$' is shifted twice to '"' and gives 1.
        /// </summary>
        private uint DecodeBase85Char(char c)
        {
            // DecodeBase85Char
            if (c > '|')
                c--;
            if (c > '\\')
                c--;
            if (c > '>')
                c--;
            if (c > '<')
                c--;
            if (c > ';')
                c--;
            if (c > ':')
                c--;
            if (c > '/')
                c--;
            if (c > '#')
                c--;
            if (c > '"')
                c--;
            c = (char)(c - 33);
            return c;
        }

        /// <summary>
        /// Reads five digits least significant first, so text[0] is the units digit and text[4] is
        /// multiplied by 85^4.
        /// </summary>
        private uint DecodeBase85Int(string text)
        {
            uint value1 = DecodeBase85Char(text[0]);
            uint value2 = DecodeBase85Char(text[1]);
            uint value3 = DecodeBase85Char(text[2]);
            uint value4 = DecodeBase85Char(text[3]);
            uint value5 = DecodeBase85Char(text[4]);
            // 85^5 exceeds the uint range, so in the default unchecked context the largest
            // five-digit inputs wrap around.
            return value1 + (value2 * 85) + (value3 * 85 * 85) + (value4 * 85 * 85 * 85) + (value5 * 85 * 85 * 85 * 85);
        }

        /// <summary>
        /// Turns a 20-character chunk into the braced, upper-case GUID text, reading four 32-bit
        /// values of five characters each.
        /// </summary>
        private string DecodeBase85(string darwin)
        {
            uint data1 = DecodeBase85Int(darwin.Substring(0, 5));
            // The low 16 bits are the second GUID group and the high 16 bits the third.
            uint data2_3 = DecodeBase85Int(darwin.Substring(5, 5));
            uint data4567 = DecodeBase85Int(darwin.Substring(10, 5));
            uint data89 = DecodeBase85Int(darwin.Substring(15, 5));

            //{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}
            return "{" + string.Format("{0:X8}-{1:X4}-{2:X4}-{3:X2}{4:X2}-{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}",
                                        data1,
                                        data2_3 & 65535, (data2_3 >> 16) & 65535,
                                        data4567 & 255, (data4567 >> 8) & 255, (data4567 >> 16) & 255, (data4567 >> 24) & 255,
                                        data89 & 255, (data89 >> 8) & 255, (data89 >> 16) & 255, (data89 >> 24) & 255) + "}";
        }

        /// <summary>
        /// Splits off the parent feature name after a character with code 2, then decodes the rest
        /// in 20-character chunks; returns null when the remaining length is not a multiple of 20.
        /// </summary>
        private List<MsiGuid> ParseDarwinDescriptor(string darwin_descriptor)
        {
            // ParseDarwinDescriptor
            int parent_index = darwin_descriptor.IndexOf((char)2);
            if (parent_index >= 0)
            {
                m_parent_feature_name = darwin_descriptor.Substring(parent_index + 1);
                darwin_descriptor = darwin_descriptor.Substring(0, parent_index);
            }

            // For example 40 characters give two GUIDs, 45 characters give null, and 0 characters
            // give an empty list.
            if (darwin_descriptor.Length % 20 != 0)
                return null;

            List<MsiGuid> guids = new List<MsiGuid>();
            
            for (int i = 0; i < darwin_descriptor.Length; i += 20)
            {
                string guidPart = darwin_descriptor.Substring(i, 20);
                // A chunk that cannot be decoded or turned into an MsiGuid is dropped, so the list
                // can be shorter than the length divided by 20.
                try
                {
                    string componentGuid = DecodeBase85(guidPart);
                    MsiGuid guid = new MsiGuid(componentGuid);
                    guids.Add(guid);
                }
                catch (ArgumentException)
                {
                }
                catch (Win32Exception)
                {
                }
            }

            return guids;
        }
    }

    /// <summary>
    /// One patch of a product, keyed by product and patch GUID, with an install date parsed from
    /// the registry "Installed" value.
    /// </summary>
    public class MsiProductPatch
    {
        /// <summary>
        /// Read by position in the DataRow constructor: product GUID, patch GUID, name, install
        /// date.
        /// </summary>
        static Field[] columns = 
        { 
            MsiPatchTbl.ProductGuid_LTH,
            MsiPatchTbl.PatchGuid_LTH,
            MsiPatchTbl.PatchName_LTH,
            MsiPatchTbl.Installed_LTH
        };

        /// <summary>
        /// Returns the first row matching both GUIDs, or null when none match; database exceptions
        /// are swallowed and also yield null.
        /// </summary>
        public static MsiProductPatch LookupPatch(Db db, MsiGuid product_guid, MsiGuid patch_guid)
        {
            try
            {
                var sql = new Sql<MsiPatchTbl>(db);

                sql.Where.And(MsiPatchTbl.ProductGuid_LTH, SqlWhere.Operator.Equal, product_guid.m_short_form);
                sql.Where.And(MsiPatchTbl.PatchGuid_LTH, SqlWhere.Operator.Equal, patch_guid.m_short_form);
                sql.AddFields(columns);
                DataTable dt = sql.ExecuteRows();

                if (dt.Rows.Count > 0)
                {
                    return new MsiProductPatch(dt.Rows[0]);
                }
            }
            catch (DbException)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns every stored patch of one product, or an empty list when there are none or a
        /// database exception is raised.
        /// </summary>
        public static List<MsiProductPatch> LookupProductPatches(Db db, MsiGuid product_guid)
        {
            var patches = new List<MsiProductPatch>();

            try
            {
                var sql = new Sql<MsiPatchTbl>(db);

                sql.Where.And(MsiPatchTbl.ProductGuid_LTH, SqlWhere.Operator.Equal, product_guid.m_short_form);
                sql.AddFields(columns);
                DataTable dt = sql.ExecuteRows();

                foreach (DataRow dr in dt.Rows)
                {
                    patches.Add(new MsiProductPatch(dr));
                }
            }
            catch (DbException)
            {
            }

            return patches;
        }

        private MsiProductPatch(DataRow row)
        {
            m_product_guid = new MsiGuid(row[0].ToString());
            m_patch_guid = new MsiGuid(row[1].ToString());
            m_display_name = row[2].ToString();
            m_install_date_string = row[3].ToString();    // also sets m_install_date
        }

        internal MsiProductPatch(MsiGuid product_guid, Win.RegKey patch_key)
        {
            m_product_guid = product_guid;
            // The patch subkey name is taken as the patch GUID.
            m_patch_guid = new MsiGuid(patch_key.Name);
            m_display_name = patch_key.GetStringValue("DisplayName", "");
            // Goes through the same eight-digit parse as products, so a missing or malformed value
            // is stored as the formatted MinValue.
            m_install_date_string = patch_key.GetStringValue("Installed", "");    // also sets m_install_date
        }

        /// <summary>
        /// Inserts one patch row; the result is always true when the insert returns.
        /// </summary>
        internal bool Store(Db db)
        {
            var sql = new Sql<MsiPatchTbl>(db);
            sql.AddField(MsiPatchTbl.ProductGuid_LTH, m_product_guid.m_short_form);
            sql.AddField(MsiPatchTbl.PatchGuid_LTH, m_patch_guid.m_short_form);
            sql.AddField(MsiPatchTbl.PatchName_LTH, m_display_name);
            sql.AddField(MsiPatchTbl.Installed_LTH, m_install_date_string);
            sql.Insert(DbException.Throw.Yes);
            return true;
        }

        public MsiGuid m_product_guid { get; private set; }
        public MsiGuid m_patch_guid { get; private set; }
        public string m_display_name { get; private set; }

        public DateTime m_install_date { get; private set; }
        public string m_install_date_string
        {
            get
            {
                return m_install_date.ToString("yyyyMMdd");
            }
            private set
            {
                m_install_date = DateTime.MinValue;

                try
                {
                    // Must be YYYYMMDD
                    if (Regex.IsMatch(value, @"^[0-9]{8}$"))
                        m_install_date = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6)));
                }
                catch (Exception /* ex */)
                {
                }
            }
        }
    } 

    /// <summary>
    /// Collector that runs one network configuration command chosen by Command.
    /// </summary>
    public class ScNetworkConfig : Framework.Collector
    {
        public NetworkConfigCmd Command { get; set; }

        /// <summary>
        /// Only WinsockShowCatalog does anything; any other command value returns EndOk without
        /// work, and any exception is reported to the database and the debug log and returns
        /// EndError.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                ObjectName objName = new ObjectName(this);

                switch (Command)
                {
                    case NetworkConfigCmd.WinsockShowCatalog:
                        new WinsockShowCatalog(Db).CollectCatalog();
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(Help.ReportException.To.Db, Db);
                DebugLog.Current.Write(DebugLog.EntryType.ExceptionError, ex.Message);
                return SdCmdTbl.Status.EndError;
            }

            return SdCmdTbl.Status.EndOk;
        }

        private void WriteView()
        {
        }
    }
}
