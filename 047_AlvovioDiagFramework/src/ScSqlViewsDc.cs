/*
 * A collector that turns each listed ScSqlView into a SQL query and stores it as a ScGridView.
 * Markup children fill ScSqlViews through the content property. Run handles them in list order and
 * returns Done; an empty list writes nothing.
 */
using System.Windows.Markup;
using System.Collections.Generic;

using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    [ContentProperty ("ScSqlViews")]
    public class ScSqlViewsDc : Collector
    {
        public List<ScSqlView> ScSqlViews { get; private set; }

        public override string ProgressOperation {
            get { return LtStringEx.Translate("CreatingViews_LT"); }
        }
        protected override bool AddNameToSource {
            get { return true; }
        }

        public ScSqlViewsDc() : base()
        {
            this.ScSqlViews = new List<ScSqlView>();
        }
        public override SdCmdTbl.Status Run()
        {
            //First create the sql query and populate the sdview with xml
            foreach(ScSqlView scSqlView in this.ScSqlViews)
            {
                // A new Sql per entry keeps one view's clauses out of the next.
                Sql sql = new Sql(this.Db, scSqlView.SqlTable);
                sql.AddFields(SdString.ToArray(scSqlView.SqlSelectFields));
                if (scSqlView.SqlOrderBy != null) //Null implies do not orderby. Empty sql would imply default orderby
                {
                    sql.OrderByList.Add(scSqlView.SqlOrderBy);
                }
                sql.Join(scSqlView.SqlJoin);
                sql.Where = new SqlWhere (scSqlView.SqlWhere);
                // Each view takes its source from its own ViewSource, not from this collector's
                // name.
                new ScGridView(sql, new ObjectName(scSqlView.ViewSource), scSqlView.Path).Write(this.Db);
            }  
            return SdCmdTbl.Status.Done;
        }
    }
}
