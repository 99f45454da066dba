/*
 * Fills tables in a Word document with rows read from a database. DocX<T> casts the given element
 * to its own element type and passes the document to OnModify. DocXTable finds the table whose
 * description matches the element's table name, queries the rows, and appends one document row per
 * data row.
 */
using Novacode;
using System;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Globals;
using System.Data;
using System.Linq;
using System.Text;
using Table = Novacode.Table;

namespace Alvovio.Diag.Ui.Net4
{
  internal abstract class DocX<T> : IDocX where T : PsElement
  {
    protected T Element { get; set; }

    public void Modify(DocX docX, PsElement psElement)
    {
      // The cast throws when psElement is not a T.
      Element = (T)psElement;
      OnModify(docX);
    }

    protected abstract void OnModify(DocX docX);
  }

  internal class DocXTable : DocX<PsSqlTable>
  {
    protected override void OnModify(DocX docX)
    {
      // Only the first table whose description equals TableName is used. With no match, the
      // document is left unchanged and no query runs.
      var table = GetTable(docX);
      if (table == null)
      {
        return;
      }

      DataTable dt = null;
      using (var sdb = UserSdb.Current.OpenDb())
      {
        try
        {
          // A non-empty Sql is used as given; otherwise every column of SqlTable is selected.
          var sql = string.IsNullOrEmpty(Element.Sql) ? 
                string.Format("select * from {0}", Element.SqlTable) :
                Element.Sql;

          dt = sdb.ExecuteRows(sql);
        }
        catch (Exception ex)
        {
          // A failed query is reported and dt stays null, which Update treats the same as an empty
          // result.
          ex.ReportTo(ReportException.To.Error);
        }
      }

      Update(table, dt);
    }

    #region Private Methods

    private string GetListOfTables(DocX docX)
    {
      var builder = new StringBuilder();

      foreach (var t in docX.Tables)
      {
        if (!string.IsNullOrEmpty(t.TableDescription))
        {
          builder.AppendLine(t.TableDescription);
        }
      }

      return builder.ToString();
    }

    private Table GetTable(DocX docX)
    {
      foreach (var t in docX.Tables)
      {
        if (!string.IsNullOrEmpty(t.TableDescription) && 
          t.TableDescription == Element.TableName)
        {
          return t;
        }
      }

      return null;
    }

    private void Update(Table table, DataTable dt)
    {
      if (dt == null || dt.Rows.Count == 0)
      {
        AddNoData(table);
        return;
      }

      foreach (DataRow dr in dt.Rows)
      {
        Update(table, dr);
      }
    }

    private void AddNoData(Table table)
    {
    }

    private void Update(Table table, DataRow dr)
    {
      // Each data row adds a new row at the end of the document table.
      var row = table.InsertRow();

      var i = 0;
      foreach (var columnValue in dr.ItemArray)
      {
        // Values past the table's column count are dropped: a row of 5 values in a 3-column table
        // fills only the first 3 cells.
        if (i >= table.ColumnCount)
        {
          return;
        }

        row.Cells[i++].Paragraphs.First().Append(columnValue.ToString());
      }
    }

    #endregion
  }
}
