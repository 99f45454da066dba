/*
 * Declares the abstract base for one exception entry to check: its raw Value, exception and
 * expansion kinds, a user-exception flag, and a protected ExpandedValue for subclasses that
 * implement the check against RptExceptions.
 */
namespace Alvovio.Diag.Products
{
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Database.ProdScan;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Framework.Win;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;

    public abstract class ExceptionToCheck
    {
        protected string ExpandedValue;

        public bool TestUserExceptions { get;set; }
        public string Value { get; set; }
        public ExceptionType ExcType { get; set; }
        public ExpandBy ExpandByType { get; set; }

        public abstract void IsSEPException(RptExceptions rptExceptions);
    }
}
