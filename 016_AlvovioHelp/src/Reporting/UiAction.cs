/*
 * Pairs a UI mode with an activity; when unset, they read Ui and HealthCheck.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class UiAction : IUiAction
    {
        public UiModeType Mode { get; set; }
        public UiActivityType Activity { get; set; }
    }
}
