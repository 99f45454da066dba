/*
 * Navigation page that builds an SPEViewModel once in its constructor and shows that model's View
 * as page content.
 */
namespace Alvovio.Diag.Ui.Net3
{
    public class SpePage : NavBarPage
    {
        SPE _Ui = null;

        public const string Name = "PowerEraser_LT";

        public SpePage()
        {
            base.Name = Name;

            SPEViewModel vm = new SPEViewModel();
            PageContent = _Ui = vm.View;
        }
    }
}
