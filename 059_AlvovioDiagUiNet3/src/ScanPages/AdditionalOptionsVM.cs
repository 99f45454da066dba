/*
 * Base for additional-option scan pages. It creates or receives the page control of type T and
 * builds the page-X-of-Y text, hiding it when the step has at most one visible page. A silent run
 * does the same work as Apply.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Alvovio.Diag.Framework.Language.Localize]
    public abstract class AdditionalOptionsVM<T> : ScanStepPageVM<AdditionalOptions>, IAdditionalOptionsVM where T : System.Windows.Controls.UserControl, new()
    {
        /// <summary>
        /// Creates the page with T's parameterless constructor, which the new() constraint
        /// guarantees.
        /// </summary>
        public AdditionalOptionsVM()
        {
            Page = new T();
        }

        protected AdditionalOptionsVM(T page)
        {
            Page = page;
        }

        public string PageCountStr
        {
            get
            {
                return LtString.Format("PageXOfY_LT", Ordinal, Step.CountVisiblePages);
            }
        }

        public bool IsPageCountVisible
        {
            get
            {
                return Step.CountVisiblePages > 1;
            }
        }

        public string PageTitle { get; set; }

        protected override void OnLoaded()
        {
            OnPropertyChanged("PageCountStr");
            OnPropertyChanged("IsPageCountVisible");
        }

        public T Page { get; private set; }

        public abstract void Apply();

        public override void RunSilent()
        {
            Apply();
        }
    }
}
