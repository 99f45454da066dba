/*
 * Describes a report through its category, row id, short name, product, status, title and source,
 * plus a Write method that takes a Db and returns a long.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Tables
{
    public interface ISdRpt
    {
        CategoryType Category { get; set; }
        long RptInfoRowId { get; set; }
        string ShortName { get; set; }
        string ForProduct { get; set; }
        SdRptTbl.StatusType Status { get; set; }
        string Title { get; set; }
        ObjectName Source { get; set; }
        long Write(Db db);
    }
}
