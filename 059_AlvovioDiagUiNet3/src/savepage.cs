/*
 * Nav-bar page that opens the save overlay as a small, right-aligned panel. It supports one
 * subcommand, UpdateCase, which queues the overlay and then calls its UpdateCase directly.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    public class SavePage : NavBarOverlayPage<SaveOverlayVM>
    {
        public const string Name = "SaveReport_LT";

        public SavePage()
            : base()
        {
            // The constant hides the inherited Name, so base is needed to assign the inherited
            // property.
            base.Name = Name;
            IsRightAligned = true;
            IsSmall = true;
        }

        public override void ExecuteSubcommand(string command)
        {
            switch(command)
            {
            case "UpdateCase":
                  // The overlay is shown and goes on to the case.
                  var overlay = CreateOverlayPage();
                  AppUi3.Current.QueueOverlay(overlay);
                  overlay.UpdateCase();
                  break;

            default:
                  break;
            }
        }

        protected override SaveOverlayVM CreateOverlayPage()
        {
            return new SaveOverlayVM();
        }
    }
}
