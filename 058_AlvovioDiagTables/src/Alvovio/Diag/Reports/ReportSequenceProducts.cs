/*
 * Defines ReportSequence, a DbVarClass subclass that names its Dll and starts with an empty
 * SequenceList, and Products, the entries that list holds, each pairing a product name, a report
 * sequence id and a report name.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Reports
{
    public class ReportSequence : Tables.DbVarClass<ReportSequence>
    {
        protected override string Dll { get { return "ValreFen.dll"; } }

        public List<Products> SequenceList { get; set; }
        public ReportSequence()
        {
            SequenceList = new List<Products>();
        }
    }
    public class Products
    {
        public String ProductName { get; set; }
        public int ReportSeqId { get; set; }
        public String ReportName { get; set; }

        public Products()
        {
            // Empty strings and zero rather than null, so an entry built with no arguments can be
            // read without null checks.
            ProductName = String.Empty;
            ReportSeqId = 0;
            ReportName = String.Empty;
        }

        public Products(String xiProductName, int xiReportSeqId, String xiReportName)
        {
            ProductName = xiProductName;
            ReportSeqId = xiReportSeqId;
            ReportName = xiReportName;
        }
    }
}
