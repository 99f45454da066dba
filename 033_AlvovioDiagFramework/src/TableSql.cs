using System;
using System.Data;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A table of the rows SqlStr selects from the session database. Setting SqlStr runs nothing:
    /// the query runs once the table is in a document (Initialized), before TableDataTable fills
    /// its rows on Loaded. Headers (DisplayHeaders) are the column names, translated as
    /// LocalizeHeadersFrom says, with "_LT" added first when IsLtAddedToHeader.
    /// </summary>
    public class TableSql : TableDataTable
    {
        public string SqlStr { get; set; }
        public bool IsLtAddedToHeader { get; set; }
        public FlowDoc3.LocalizeType LocalizeHeadersFrom { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (String.IsNullOrEmpty(SqlStr))
                return;

            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    DataTable = Sql.ExecuteRows(db, SqlStr, DbException.Throw.No);
                }
                if (DataTable == null || !DisplayHeaders || LocalizeHeadersFrom == FlowDoc3.LocalizeType.DoNotLocalize)
                    return;

                TranslationContext tc = LocalizeHeadersFrom == FlowDoc3.LocalizeType.Local ? TranslationContext.Local : TranslationContext.FlowDoc;
                using (DbLang dbLang = App.Current.OpenDbLang(tc))
                {
                    foreach (DataColumn column in DataTable.Columns)
                    {
                        string id = IsLtAddedToHeader ? column.ColumnName + "_LT" : column.ColumnName;
                        column.ColumnName = dbLang.Text(id, App.Current.Iso);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
