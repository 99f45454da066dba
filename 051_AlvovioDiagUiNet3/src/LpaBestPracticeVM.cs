/*
 * View model for LpaBestPractice that adds nothing to its base class.
 */
namespace Alvovio.Diag.Ui.Net3
{
    class LpaBestPracticeVM : UserControlViewModel<LpaBestPractice>
    {
        internal LpaBestPracticeVM(LpaBestPractice lpaBestPractice) : base(lpaBestPractice)
        {
        }
    }
}
