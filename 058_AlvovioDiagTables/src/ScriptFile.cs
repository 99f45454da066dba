/*
 * Builds script-file rows for a product scan and either stores them or re-queues a stored copy.
 * The constructors fill the resource, level, description and weight, and start the status at
 * NotRun, or at ToRun when asked. Both Write overloads set the product row id, scan row id and
 * product name, then hand off to the inherited Write(db). The category overload first resolves
 * those ids, creating the scan if its query fails. Enable and EnableAlways look the script up by
 * resource file and name, then either write it or change the stored row's status.
 */
using System;
using System.Data;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class ScriptFile : SdProdScriptFile
    {
        /// <summary>
        /// Every constructor chains here, so a new instance is NotRun unless the ToRun flag below
        /// overrides it.
        /// </summary>
        public ScriptFile()
        {
            this.Status = SdProdScanTbl.StatusType.NotRun;
        }

        public ScriptFile(string resourceFile, string resourceName, int level, string description, double weight) : this()
        {
            this.ResourceFile = resourceFile;
            this.ResourceName = resourceName;
            this.Level = level;
            this.Description = description;
            this.ProgressWeight = weight;
        }

        public ScriptFile(string resourceFile, string resourceName, int level, string description, double weight, bool ToRun)
            : this()
        {
            this.ResourceFile = resourceFile;
            this.ResourceName = resourceName;
            this.Level = level;
            this.Description = description;
            this.ProgressWeight = weight;
            // With false the status stays at the NotRun set by the chained constructor.
            if (ToRun)
                this.Status = SdProdScanTbl.StatusType.ToRun;
        }

        /// <summary>
        /// Takes both ids as given without checking them, unlike the category overload below.
        /// </summary>
        public void Write(Db db, long prodRowIdFK, long scanRowId, string forProduct)
        {
            this.ProdRowId = prodRowIdFK;
            this.ProdScanRowId = scanRowId;
            this.ForProduct = forProduct;

            this.Write(db);
        }

        /// <summary>
        /// Resolves the product row and the scan row for the given category, creating the scan if
        /// it cannot be read, then writes the row; when either row cannot be resolved nothing is
        /// written.
        /// </summary>
        public void Write(Db db, string forProduct, ProdScan.CategoryType forScan)
        {
            // Get int value for ForProduct
            try
            {
                // A missing product row makes the .RowId access throw, which the outer catch turns
                // into a silent return.
                this.ProdRowId = SdProd.Lookup(db, forProduct).RowId;
                try
                {
                    Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
                    sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, this.ProdRowId);
                    sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)forScan);
                    sql.AddField(SdProdScanTbl.RowId);
                    // Any exception from this query sends control to the catch below, which
                    // creates the scan and runs the same query again.
                    this.ProdScanRowId = sql.ExecuteScalar<long>();
                }
                catch
                {
                    SdProdScan.EnableNewProductScan(db, forProduct, "AutomaticallyCreated_LT", forScan);
                    Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
                    sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, this.ProdRowId);
                    sql.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)forScan);
                    sql.AddField(SdProdScanTbl.RowId);
                    // If the retry also throws, the outer catch returns and nothing is written.
                    this.ProdScanRowId = sql.ExecuteScalar<long>();
                }
            }
            catch { return; }

            // Reached only when both ids resolved, so ForProduct is set only on a row that is
            // about to be written.
            this.ForProduct = forProduct;

            this.Write(db);
        }

        /// <summary>
        /// Writes the script if no row matches its resource file and name; otherwise only a row
        /// whose status is NotRun or Canceled is set back to ToRun.
        /// </summary>
        public void Enable(Db db, string forProduct, ProdScan.CategoryType forScan)
        {
            SdProdScriptFile file = null;

            try
            {
                // Only a NullReferenceException is taken as not found; any other exception from
                // the lookup reaches the caller.
                file = SdProdScriptFile.LookupByResourceName(db, this.ResourceFile, this.ResourceName);
            }
            catch (NullReferenceException)
            { }

            if (file == null)
            {
                Write(db, forProduct, forScan);
            }
            else
            {
                if (file.Status == SdProdScanTbl.StatusType.NotRun || file.Status == SdProdScanTbl.StatusType.Canceled)
                {
                    // The status is changed on the stored row found above, not on this instance.
                    file.UpdateStatus(db, SdProdScanTbl.StatusType.ToRun);
                }
            }
        }

        /// <summary>
        /// Differs from Enable only in the else branch: an existing row goes to ToRun whatever its
        /// current status.
        /// </summary>
        public void EnableAlways(Db db, string forProduct, ProdScan.CategoryType forScan)
        {
            SdProdScriptFile file = null;

            try
            {
                file = SdProdScriptFile.LookupByResourceName(db, this.ResourceFile, this.ResourceName);
            }
            catch (NullReferenceException)
            { }

            if (file == null)
            {
                Write(db, forProduct, forScan);
            }
            else
            {
                file.UpdateStatus(db, SdProdScanTbl.StatusType.ToRun);
            }
        }
    }
}
