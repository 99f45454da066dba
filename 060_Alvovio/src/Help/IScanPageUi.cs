/*
 * Lets scan code drive the wizard page by toggling Next, advancing, and enabling or disabling
 * scanning per product and category.
 */
using System.Windows.Forms;

namespace Alvovio.Help
{
    public interface IScanPageUi
    {
        bool EnableNextButton { set; }
        void MoveNext();

        void SetScanEnableStatus
        (
            bool            enable,
            string          product,
            Diag.Database.ProdScan.CategoryType    category
        );
    }
}
