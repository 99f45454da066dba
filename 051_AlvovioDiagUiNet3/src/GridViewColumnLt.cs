/*
 * A GridView column whose header shows a translated label next to a small sort-direction arrow.
 * The constructor builds the header as a horizontal panel holding a TextBlock and a 10x5 canvas
 * with two triangles. The Sort setter decides which triangle is visible, and FlipSort drives the
 * setter. The header text comes from an LtString that is translated again on each UI language
 * change, using the local language database. PropertyName falls back to the path of the column's
 * DisplayMemberBinding, so sorting code can find the bound member.
 */
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using System.Windows.Shapes;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    public class GridViewColumnLT : GridViewColumn
    {
        private TextBlock _HeaderTextBlock;
        private Polygon _DownTriangle;
        private Polygon _UpTriangle;
        /// <summary>
        /// Current sort shown by the arrows; None hides both.
        /// </summary>
        private SortOrder _Sort;
        private string _PropertyName;
        private LtString _HeaderLT;

        public string HeaderLTID
        {
            get { return this.HeaderLT.Id; }
            // Relies on the implicit string-to-LtString conversion, so assigning an id string
            // creates a new header label and refreshes the header text.
            set { this.HeaderLT = value; }
        }

        public SortOrder Sort
        {
            get { return this._Sort; }
            set
            {
                this._Sort = value;
                // LastSort keeps the most recent real direction, so clearing the sort to None
                // leaves it in place for the next FlipSort.
                if (value != SortOrder.None)
                { this.LastSort = value; }
                this._UpTriangle.Visibility = this._Sort == SortOrder.Ascending ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this._DownTriangle.Visibility = this._Sort == SortOrder.Descending ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public ItemSortType SortType { get; set; }

        public string PropertyName
        {
            get
            {
                // Derived lazily from DisplayMemberBinding; for example, a Binding with path
                // "Name" yields "Name". When the column has no Binding the result stays null and
                // is looked up again on each read.
                if (this._PropertyName == null)
                { this._PropertyName = GetBindingName(); }
                return this._PropertyName;
            }
            set { this._PropertyName = value; }
        }

        public LtString HeaderLT
        {
            get { return this._HeaderLT; }
            set
            {
                this._HeaderLT = value;

                // Translation runs only when an application exists; without one the header shows
                // the LtString's Text as it stands.
                if (App.Current != null)
                { IsoChanged(App.Current.Iso); }
                this._HeaderTextBlock.Text = this._HeaderLT.Text;
            }
        }

        public SortOrder LastSort { get; private set; }

        public GridViewColumnLT()
        {
            this._HeaderTextBlock = new TextBlock();

            this._DownTriangle = new Polygon();
            // WPF y grows downward, so (0,0),(5,5),(10,0) puts the apex at the bottom; the up
            // triangle mirrors it. Both fit the 10x5 canvas and overlap there, and the Sort setter
            // keeps at most one of them visible.
            this._DownTriangle.Points.Add(new System.Windows.Point(0, 0));
            this._DownTriangle.Points.Add(new System.Windows.Point(5, 5));
            this._DownTriangle.Points.Add(new System.Windows.Point(10, 0));
            this._DownTriangle.Points.Add(new System.Windows.Point(0, 0));
            this._DownTriangle.Fill = System.Windows.Media.Brushes.LightGray;
            this._DownTriangle.Visibility = System.Windows.Visibility.Collapsed;

            this._UpTriangle = new Polygon();
            this._UpTriangle.Points.Add(new System.Windows.Point(0, 5));
            this._UpTriangle.Points.Add(new System.Windows.Point(5, 0));
            this._UpTriangle.Points.Add(new System.Windows.Point(10, 5));
            this._UpTriangle.Points.Add(new System.Windows.Point(0, 5));
            this._UpTriangle.Fill = System.Windows.Media.Brushes.LightGray;
            this._UpTriangle.Visibility = System.Windows.Visibility.Collapsed;

            // Subscribes only when App.Current exists, which matches the guard in the HeaderLT
            // setter.
            if (App.Current != null)
            {
                Help.UiProperties.Current.IsoChanged += IsoChanged;
            }

            var sortPresenter = new Canvas()
            {
                Width = 10,
                Height = 5,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(5, 0, 0, 0)
            };

            sortPresenter.Children.Add(this._UpTriangle);
            sortPresenter.Children.Add(this._DownTriangle);

            var headerPresenter = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };

            headerPresenter.Margin = new System.Windows.Thickness(3, 0, 3, 0);

            headerPresenter.Children.Add(this._HeaderTextBlock);
            headerPresenter.Children.Add(sortPresenter);

            this.Header = headerPresenter;
        }

        public void FlipSort()
        {
            // With no active sort only the remembered direction flips and no arrow appears; for
            // example, LastSort Ascending becomes Descending while Sort stays None. Otherwise Sort
            // flips, which also updates LastSort and the arrows. If LastSort is still None, Flip
            // leaves it None.
            if (this.Sort == SortOrder.None)
            {
                this.LastSort = Flip(this.LastSort);
            }
            else
            {
                this.Sort = Flip(this.Sort);
            }
        }

        private SortOrder Flip(SortOrder original)
        {
            switch (original)
            {
                case SortOrder.Ascending:
                    return SortOrder.Descending;
                case SortOrder.Descending:
                    return SortOrder.Ascending;
                default:
                    return original;
            }
        }

        private void IsoChanged(string iso)
        {
            // The language database is opened for each change and disposed once the header has
            // been translated again.
            using (var local = App.Current.OpenDbLang(TranslationContext.LocalSql))
            {
                IsoChanged(iso, local, null);
            }
        }

        private void IsoChanged(string iso, DbLang local, DbLang sdb)
        {
            this.HeaderLT.SetTranslation(iso, local);
            this._HeaderTextBlock.Text = this.HeaderLT.Text;
        }

        private string GetBindingName()
        {
            // Only a plain Binding has a single path; any other kind of binding yields null.
            var b = this.DisplayMemberBinding as System.Windows.Data.Binding;
            if (b != null)
            {
                return b.Path.Path;
            }
            return null;
        }

        public enum ItemSortType
        {
            Default,
            String,
            StringInsensitive
        }

        public enum SortOrder
        {
            None,
            Ascending,
            Descending,
        }
    }
}
