/*
 * Links a definition directory with a product that uses it. The two-argument constructor only
 * holds the pair. The constructor that takes a HawkingDef also inserts a SyvenorDefUsage row for
 * the def type, product and directory UID, unless IsCollected finds that exact triple already
 * stored. Creating the same usage twice therefore adds one row.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class HawkingDefUsage
    {
        #region Public Properties

        public IDirectoryInfo Dir { get; private set; }

        public string Product { get; private set; }
        #endregion

        #region HawkingDefUsage Constructor

        public HawkingDefUsage(IDirectoryInfo dir, string product)
        {
            Dir         = dir;
            Product     = product;
        }

        public HawkingDefUsage(HawkingDef hawkingDef, IDirectoryInfo dir, string product) : this(dir, product)
        {
            // The duplicate check uses Product and Dir, which the chained constructor has already
            // set.
            if (IsCollected(hawkingDef) == false)
            {
                SyvenorDef  SyvenorDef = new SyvenorDef();

                SyvenorDef.Type        = hawkingDef.Type;

                Sql<Tables.SyvenorDefUsageTbl> sql = new Sql<Tables.SyvenorDefUsageTbl>(hawkingDef.Db);

                sql.AddField(Tables.SyvenorDefUsageTbl.DefTypeIFK, (int) hawkingDef.Type);

                sql.AddField(Tables.SyvenorDefUsageTbl.Product_LTH, Product);

                sql.AddField(Tables.SyvenorDefUsageTbl.DirUidFK, Dir.UID);

                sql.Insert();
            }
        }


        /// <summary>
        /// True when a row already matches all three of def type, product and directory UID. A
        /// differing product or directory counts as a new usage.
        /// </summary>
        private bool IsCollected(HawkingDef hawkingDef)
        {
           Sql<Tables.SyvenorDefUsageTbl> sql = new Sql<Tables.SyvenorDefUsageTbl>(hawkingDef.Db);

           sql.Where.And(Tables.SyvenorDefUsageTbl.DefTypeIFK, SqlWhere.Operator.Equal, (int) hawkingDef.Type);
           sql.Where.And(Tables.SyvenorDefUsageTbl.Product_LTH, SqlWhere.Operator.Equal, Product);
           sql.Where.And(Tables.SyvenorDefUsageTbl.DirUidFK, SqlWhere.Operator.Equal, Dir.UID);

           return sql.IsRowsReturned();
        }

        #endregion
    }
}
