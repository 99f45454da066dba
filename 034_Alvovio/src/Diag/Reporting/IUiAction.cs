/*
 * UI action record: the mode, the activity and a scan category.
 */
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    public interface IUiAction
    {
        UiModeType Mode { get; set; }
        UiActivityType Activity { get; set; }
        ProdScan.CategoryType Category { get; set; }
    }
}
