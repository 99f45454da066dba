/*
 * Holds four integer counters named for running and stopped states. They are readable and settable
 * only within the assembly and start at zero, and the class has no logic of its own.
 */
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products.Product;
using Alvovio.Diag.Database;
using Alvovio.Diag.Products.Report.Selsarex;


namespace Alvovio.Diag.Products
{
    using Alvovio.Diag.Reporting;
    using Alvovio.Diag.Ui;

    class CorruptedLicDrivers
    {
        internal int Running { get; set; }
        internal int Stopped { get; set; }
        internal int StoppedIssue { get; set; }
        internal int StoppedExit31 { get; set; }

    }
}
