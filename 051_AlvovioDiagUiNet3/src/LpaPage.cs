/*
 * Navigation page whose content is the view of a new LoadPointViewModel; the constructor stores
 * the instance in the static Current property and builds that view through Update.
 */
namespace Alvovio.Diag.Ui.Net3
{
    public class LpaPage : NavBarPage
    {
        LoadPoint _Ui = null;

        internal static LpaPage Current { get; private set; }

        public const string Name = "LoadPoint_LT";

        public LpaPage()
        {
            base.Name = Name;

            Current = this;
            Update();
        }

        internal void Update()
        {
            LoadPointViewModel vm = new LoadPointViewModel();
            PageContent = _Ui = vm.View;
        }
    }
}
