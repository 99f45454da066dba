/*
 * Marks product scan rows in SdProdScanTbl as due to run. Public entry points pick rows by title,
 * by category, or by category and product. The category paths first queue the initial scan, then
 * widen the chosen category with the categories it depends on through scan_dependencies. Each
 * matching row is reset by SetToRun, which writes ToRun to the scan row and to the script file
 * rows that point at it. EnableNewProductScan also inserts a scan row when a product has none for
 * the category, and NonSelfHelpScans counts completed scans outside four categories.
 */
using System.Data;
using System;
using System.Linq;
using Alvovio.Diag.Database;
using System.Collections.Generic;

namespace Alvovio.Diag.Tables
{
    using Framework;

    public class SdProdScan
    {
        #region Scan Dependencies

        /// <summary>
        /// Maps a category to the categories that must be enabled with it, followed transitively.
        /// DriversServices and ProcessHang point at each other, so any walk over this map needs a
        /// visited check.
        /// </summary>
        private static Dictionary<ProdScan.CategoryType, ProdScan.CategoryType[]> scan_dependencies =
            new Dictionary<ProdScan.CategoryType, ProdScan.CategoryType[]>() {
            {ProdScan.CategoryType.Shortcuts, new ProdScan.CategoryType[]{
                ProdScan.CategoryType.InstallFiles,
                ProdScan.CategoryType.Prerequisites,
                ProdScan.CategoryType.ProcessHang
            }},
            {ProdScan.CategoryType.Drivers_WDM, new ProdScan.CategoryType[]{
                ProdScan.CategoryType.Drivers_General,
                ProdScan.CategoryType.Shortcuts
            }},
            {ProdScan.CategoryType.Drivers_General, new ProdScan.CategoryType []{
                ProdScan.CategoryType.Event_App,
                ProdScan.CategoryType.Prerequisites,
                ProdScan.CategoryType.DriversServices,
                ProdScan.CategoryType.Drivers_Property
            }},
            {ProdScan.CategoryType.DriversServices, new ProdScan.CategoryType[]{
                ProdScan.CategoryType.Files,
                ProdScan.CategoryType.ProcessHang
            }},
            {ProdScan.CategoryType.ProcessHang, new ProdScan.CategoryType[]{
                ProdScan.CategoryType.DriversServices
            }}
        };

        #endregion

        #region Enable Scans

        /// <summary>
        /// Matches rows by exact title across all products and resets every match, including rows
        /// already HasRun; no dependencies or initial scan are added.
        /// </summary>
        public static void EnableProductScan(Db db, string title)
        {
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            try
            {
                sql.AddFields(SdProdScanTbl.RowId);
                sql.Where.And(SdProdScanTbl.Title_LTHD, SqlWhere.Operator.Equal, title);
                DataTable rows = sql.ExecuteRows();

                foreach (DataRow item in rows.Rows)
                {
                    SetToRun(db, Convert.ToInt64(item.ItemArray[0].ToString()));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enables a scan only for a specific product in a specific category. Used for diagmeBO-U to be able to run scans for others components when needed.
        /// </summary>
        public static void EnableSpecificScan(Db db, ProdScan.CategoryType category, string product)
        {
            // Expands the category with its dependencies for this one product but skips the
            // initial scan; rerun is false, so rows already HasRun are left alone.
            _EnableScans(db, category, new[] { product }, false);
        }

        public static void EnableProductScans(Db db, ProdScan.CategoryType category, string product, Set<ProdScan.CategoryType> disabled_scans=null)
        {
            // Wraps the single product's disabled set in a dictionary keyed by that product so the
            // list overload can filter it; a null set means nothing is filtered.
            Dictionary<string, Set<ProdScan.CategoryType>> disabled = null;
            if(disabled_scans != null)
                disabled = new Dictionary<string, Set<ProdScan.CategoryType>>{{product, disabled_scans}};
           
            EnableProductScans(db, category, new[] { product }, disabled);
        }

        public static void EnableProductScans(Db db, ProdScan.CategoryType category, IEnumerable<string> products=null, Dictionary<string, Set<ProdScan.CategoryType>> disabled_scans=null)
        {
            // The initial scan is queued before the requested category and its dependencies.
            EnableInitialScans(db, category);
            _EnableScans(db, category, products, disabled_scans:disabled_scans);
        }

        public static void EnableProductScanAlways(Db db, ProdScan.CategoryType category, string shortName)
        {
            // rerun is true here, so the category and its dependencies are reset for this product
            // even when they have already run.
            EnableInitialScans(db, category);
            _EnableScans(db, category, new[] { shortName }, true);
        }

        private static void EnableInitialScans(Db db, ProdScan.CategoryType category)
        {
            // Skipped when InitialScan itself was requested, since _EnableScans enables it then;
            // the null name targets the initial scan rows of every product.
            if (category != ProdScan.CategoryType.InitialScan)
            {
                _EnableScan(db: db, shortName: null, category: ProdScan.CategoryType.InitialScan);
            }
        }

        /// <summary>
        /// True only when the product has an entry whose set is non-null and contains the category;
        /// a null dictionary, a missing product or a null set filters nothing.
        /// </summary>
        private static bool IsFilteredOut(Dictionary<string, Set<ProdScan.CategoryType>> disabled_scans, string product, ProdScan.CategoryType category)
        {
            if (disabled_scans == null)
                return false;

            Set<ProdScan.CategoryType> disabled_types;
            if (disabled_scans.TryGetValue(product, out disabled_types))
            {
                if (disabled_types != null && disabled_types.Contains(category))
                    return true;
                return false;
            }
            else
                return false;
        }

        private static void _EnableScans(
            Db db,
            ProdScan.CategoryType category, 
            IEnumerable<string> products = null,
            bool rerun = false,
            Dictionary<string, Set<ProdScan.CategoryType>> disabled_scans = null)
        {
            // Starts from the requested category and grows the set in place with all transitive
            // dependencies before any row is touched.
            var types_to_enable = new Set<ProdScan.CategoryType>{category};
            AddDependencyCategoriesToSet(types_to_enable);

            foreach (var enable_type in types_to_enable)
            {
                // With no product list, every row of the category is enabled whatever its product,
                // and the disabled filter is not consulted.
                if (products == null)
                    _EnableScan(db, null, enable_type, rerun: rerun);
                else
                {
                    foreach (var product in products)
                    {
                        if(IsFilteredOut(disabled_scans, product, enable_type))
                            continue;
                        _EnableScan(db, product, enable_type, rerun: rerun);
                    }
                }
            }
        }

        public static void AddDependencyCategoriesToSet(Set<ProdScan.CategoryType> categories)
        {
            // Depth-first walk with an explicit stack seeded from a copy of the input, so adding
            // to categories does not disturb the walk. Example: {Shortcuts} pushes InstallFiles,
            // Prerequisites, ProcessHang; ProcessHang adds DriversServices, which adds Files and
            // pushes ProcessHang again, skipped as visited; Prerequisites and InstallFiles follow.
            var stack = new Stack<ProdScan.CategoryType>(categories);
            var visited = new Set<ProdScan.CategoryType>();

            while (stack.Count > 0)
            {
                var category = stack.Pop();
                if (visited.Contains(category))
                    continue;
                visited.Add(category);
                categories.Add(category);

                if (scan_dependencies.ContainsKey(category))
                {
                    foreach (var dependency in scan_dependencies[category])
                        stack.Push(dependency);
                }
            }
        }

        /// <summary>
        /// Selects RowId of scan rows in the category, narrowed to the product's RowId when a
        /// product is found, and resets each through SetToRun.
        /// </summary>
        private static void _EnableScan(Db db, string shortName, ProdScan.CategoryType category, bool rerun = false)
        {
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            try
            {
                SdProd product = null;
                if (shortName != null)
                    product = SdProd.Lookup(db, shortName);
                
                sql.AddFields(SdProdScanTbl.RowId);
                if (product != null)
                    sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, product.RowId);
                sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)category);
                // Without rerun, rows already HasRun are excluded, so finished scans are not
                // queued again.
                if (!rerun)
                    sql.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.NotEqual, (int)SdProdScanTbl.StatusType.HasRun);
                DataTable rows = sql.ExecuteRows();

                foreach (DataRow item in rows.Rows)
                {
                    // Column 0 is RowId, the only field selected.
                    SetToRun(db, Convert.ToInt64(item.ItemArray[0].ToString()));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both updates are needed; resetting the scan row alone would leave its script files in
        /// their old status. Script rows take the scan's StatusType codes because their Status
        /// column uses the same enum.
        /// </summary>
        private static void SetToRun(Db db, long rowId)
        {
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            sql.AddField(SdProdScanTbl.StatusI, (int)SdProdScanTbl.StatusType.ToRun);
            sql.AddField(SdProdScanTbl.Status_LTHD, SdProdScanTbl.StatusType.ToRun.Append(Language.Type.Text));

            sql.Where.And(SdProdScanTbl.RowId, SqlWhere.Operator.Equal, rowId);
            sql.Update();

            // reset the scripts of this scan so they run again (e.g. after being canceled)
            Sql<SdProdScriptFileTbl> sqlScript = new Sql<SdProdScriptFileTbl>(db);
            sqlScript.AddField(SdProdScriptFileTbl.StatusI, (int)SdProdScanTbl.StatusType.ToRun);
            sqlScript.AddField(SdProdScriptFileTbl.Status_LTHD, SdProdScanTbl.StatusType.ToRun.Append(Language.Type.Text));

            sqlScript.Where.And(SdProdScriptFileTbl.ProdScanRowIdFK, SqlWhere.Operator.Equal, rowId);
            sqlScript.Update();
        }

        internal static void EnableNewProductScan(Db db, string shortName, string title, ProdScan.CategoryType category)
        {
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            bool found = false;
            SdProd product = null;
            try
            {
                product = SdProd.Lookup(db, shortName);
                // Selects RowId and StatusI, so ItemArray[1] below is the status code.
                sql.AddFields(SdProdScanTbl.RowId, SdProdScanTbl.StatusI);
                sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, product.RowId);
                sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)category);
                DataTable rows = sql.ExecuteRows();

                foreach (DataRow item in rows.Rows)
                {
                    // Any existing row counts as found and prevents the insert below, even one
                    // that is not reset.
                    found = true;
                    // if install scan, or if not ran (e.g. canceled) then re-run
                    // for other categories don't run again - will just start running to fix less important issues
                    // and complete scans that have already ran.
                    if (category == ProdScan.CategoryType.Install || Convert.ToInt32(item.ItemArray[1].ToString()) != (int)SdProdScanTbl.StatusType.HasRun)
                        SetToRun(db, Convert.ToInt64(item.ItemArray[0].ToString()));
                }
            }
            #region catch
            catch
            {
            }
            #endregion

            // A new row is inserted only when the product was found and has no row in this
            // category. Its status and category text are the enum name plus _LT, e.g. Install
            // becomes Install_LT.
            if (product != null && !found)
            {
                sql = new Sql<SdProdScanTbl>(db);
                sql.AddField(SdProdScanTbl.ProdRowIdFK, product.RowId);
                sql.AddField(SdProdScanTbl.StatusI, (int)SdProdScanTbl.StatusType.ToRun);
                sql.AddField(SdProdScanTbl.Status_LTHD, SdProdScanTbl.StatusType.ToRun.ToString() + "_LT");
                sql.AddField(SdProdScanTbl.Title_LTHD, title);
                sql.AddField(SdProdScanTbl.CategoryI, (int)category);
                sql.AddField(SdProdScanTbl.Category_LTHD, category.ToString() + "_LT");
                sql.Insert();
            }
        }

        /// <summary>
        /// Returns the number of Scans with Category other than Files, DriversServices, InitialScan or Drivers_Property
        /// that are in HasRun status for the specified Db.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static int NonSelfHelpScans(Db db)
        {
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            // Counts rows across all products, not for one product.
            sql.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.HasRun);
            sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEqual, (int)ProdScan.CategoryType.Files);
            sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEqual, (int)ProdScan.CategoryType.DriversServices);
            sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEqual, (int)ProdScan.CategoryType.InitialScan);
            sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.NotEqual, (int)ProdScan.CategoryType.Drivers_Property);
            return sql.RowCount();
        }

        #endregion
    }
}
