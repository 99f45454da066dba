/*
 * Asks the user, with a yes/no dialog, whether to go ahead with a data-collection option that adds
 * time, size or both. The warning kind and the minutes are fixed at construction. DoesUserAccept
 * picks the message from them and returns true only when the answer is Yes.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Products
{
    public class BeOptionWarn : BeOption
    {
        public enum WarnType { Time, Size, Both };
        private int minsToWait { get; set; }
        private WarnType WarningType { get; set; }


        public BeOptionWarn(OptionType type, string text, string resourcename, string resourcefile, WarnType warnType, int mins) :
            base(type, text, resourcename, resourcefile)
        {
            WarningType = warnType;
            minsToWait = mins;
        }

        public override bool DoesUserAccept()
        {
            string lt_string = "";
            // Time and Both put minsToWait into their message; Size is shown without an argument.
            switch (WarningType)
            {
                case WarnType.Time:
                    lt_string = LtString.Format("AddMinToComplete_LT", minsToWait);
                    break;
                case WarnType.Size:
                    lt_string = "ItemIncreaseSize_LT";
                    break;
                case WarnType.Both:
                    lt_string = LtString.Format("ItemIncreaseSizeAndTime_LT", minsToWait);
                    break;
            }

            if (LtMessageBox.Show(lt_string, "DataCollectionWarning_LT", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

    }
}
