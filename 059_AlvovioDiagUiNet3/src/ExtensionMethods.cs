/*
 * Tests single bits of a SfdcUploadVM.SessionType flags value, so a combined value such as Both
 * counts as each type.
 */
using System.ComponentModel;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
	[DesignerCategory("Code")]
	public static class ExtensionMethods
	{
        public static bool IsSFDC(this SfdcUploadVM.SessionType login_type)
        {
            // Both is 3 and 3 & 1 == 1, so true; MFT alone is 2 and 2 & 1 == 0, so false.
            return ((login_type & SfdcUploadVM.SessionType.SymAccount) == SfdcUploadVM.SessionType.SymAccount);
        }

        public static bool IsMFT(this SfdcUploadVM.SessionType login_type)
        {
            return ((login_type & SfdcUploadVM.SessionType.MFT) == SfdcUploadVM.SessionType.MFT);
        }
    }
}
