/*
 * Keeps the menu buttons, keyed by their Button text and listed by Order, and puts the chosen
 * button's control into the shared window's Panel. OnButtonClick is the single selection path.
 * SelectionChanging listeners may veto a change through CancelSelection, and each accepted click
 * that is not a history step is appended to _History. HistoryBackClicked and HistoryForwardClicked
 * move _HistoryIndex and replay a stored name through OnButtonClick. The back and forward flags
 * and brushes are derived from that index.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using App = Alvovio.Diag.Framework.App;

    [Localize]
    public class MenuButtonsViewModel : UserControlViewModel<MenuButtons>
    {
        #region Member Variables

        /// <summary>
        /// One-based position of the current entry in _History: 0 while the history is empty,
        /// otherwise 1 to _History.Count.
        /// </summary>
        private int _HistoryIndex;
        private Dictionary<string, MenuButton> _MenuButtonDictionary = new Dictionary<string, MenuButton>();
        private List<string> _History = new List<string>();
        private MenuButton _SelectedMenuButton;

        #endregion Member Variables

        public LtString ToolTipBackStr { get; set; }
        public LtString ToolTipForwardStr { get; set; }
        public ObservableCollection<MenuButton> MenuButtonList { get; private set; }
        public MenuButton SelectedMenuButton { get => _SelectedMenuButton; set => _SelectedMenuButton = value; }

        public bool IsHistoryBackEnabled => _HistoryIndex > 1;

        public Brush BackStroke
        {
            get
            {
                if (!IsHistoryBackEnabled)
                {
                    return Brushes.Gray;
                }

                return Brushes.White;
            }
        }

        public bool IsHistoryForwardEnabled => _HistoryIndex < _History.Count;

        public Brush ForwardStroke
        {
            get
            {
                if (!IsHistoryForwardEnabled)
                {
                    return Brushes.Gray;
                }

                return Brushes.White;
            }
        }

        public event ViewModelEventHandler SelectionChanging;

        /// <summary>
        /// A SelectionChanging handler sets this to true to reject the pending selection;
        /// OnButtonClick resets it.
        /// </summary>
        public bool CancelSelection { get; set; }

        public bool IsHistoryDisplayed => true;

        #region Constructors

        public MenuButtonsViewModel(MenuButtons view)
            : base(view)
        {
            ToolTipBackStr = (LtString)"Backward_LT";
            ToolTipForwardStr = (LtString)"Forward_LT";
            MenuButtonList = new ObservableCollection<MenuButton>();
            CancelSelection = false;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Returns the old selection when vetoed, otherwise the looked-up button, which is null for
        /// an unknown name. Clicking the already selected button only returns it.
        /// </summary>
        public MenuButton OnButtonClick(string name, bool isHistoryButton = false)
        {
            var menuButton = GetMenuButton(name);
            if (menuButton != null &&
                (!ReferenceEquals(menuButton, SelectedMenuButton)))
            {
                if (SelectionChanging != null)
                {
                    SelectionChanging(this, menuButton);
                }

                if (CancelSelection)
                {
                    CancelSelection = false;
                    return SelectedMenuButton;
                }

                if (SelectedMenuButton != null)
                {
                    SelectedMenuButton.IsSelected = false;
                }

                SelectedMenuButton = menuButton;

                if (IsHistoryDisplayed)
                {
                    // History steps replay a stored entry, so they do not append it again. A new
                    // click appends after any entries beyond the current position and moves the
                    // index to the end, so those entries stay in the history.
                    if (!isHistoryButton)
                    {
                        // Uses the same Button.ToString() key as Add, so every entry can be looked
                        // up again.
                        _History.Add(SelectedMenuButton.Button.ToString());
                        _HistoryIndex = _History.Count;
                    }

                    OnPropertyChanged("IsHistoryBackEnabled");
                    OnPropertyChanged("BackStroke");
                    OnPropertyChanged("IsHistoryForwardEnabled");
                    OnPropertyChanged("ForwardStroke");
                }

                // IsEnabled is forced on even after DisableAll. The Panel assignment below
                // requires AppUi.Current to be an AppUi3 whose BrileRoViewModel is a
                // SharedWindowViewModel.
                SelectedMenuButton.IsSelected = true;
                SelectedMenuButton.IsEnabled = true;
                ((AppUi.Current as AppUi3).BrileRoViewModel as SharedWindowViewModel).Panel = SelectedMenuButton.ViewModel.Control as System.Windows.UIElement;
            }

            return menuButton;
        }

        public bool IsPresent(string name)
        {
            return GetMenuButton(name) != null;
        }

        /// <summary>
        /// Inserts before the first button with a higher Order, so equal Orders keep arrival order.
        /// Example: Orders 1, 3, 5 plus a new 3 gives 1, 3, new 3, 5. A duplicate key makes
        /// Dictionary.Add throw, and the empty catch then leaves the button out of both
        /// collections.
        /// </summary>
        internal void Add(MenuButton menuButton)
        {
            try
            {
                _MenuButtonDictionary.Add(menuButton.Button.ToString(), menuButton);

                int count = 0;
                bool isInserted = false;
                foreach (MenuButton button in MenuButtonList)
                {
                    if (button.Order > menuButton.Order)
                    {
                        MenuButtonList.Insert(count, menuButton);
                        isInserted = true;
                        break;
                    }
                    else
                    {
                        ++count;
                    }
                }

                if (!isInserted)
                {
                    MenuButtonList.Add(menuButton);
                }

                OnPropertyChanged("MenuButtonList");
            }
            catch (System.Exception)
            {
            }
        }

        public void DisableAll()
        {
            SetIsEnabled(false);
        }

        public void EnableAll()
        {
            SetIsEnabled(true);
        }

        #endregion Public Methods

        #region Private Methods

        private void SetIsEnabled(bool isEnabled)
        {
            foreach (var button in MenuButtonList)
            {
                button.IsEnabled = isEnabled;
            }
        }

        private MenuButton GetMenuButton(string name)
        {
            MenuButton menuButton;
            if (_MenuButtonDictionary.TryGetValue(name, out menuButton))
            {
                return menuButton;
            }

            return null;
        }

        /// <summary>
        /// Steps back unless the index is already 1, then replays entry index-1. At the first entry
        /// this replays the current button, which OnButtonClick ignores. At least one history entry
        /// must exist.
        /// </summary>
        internal void HistoryBackClicked()
        {
            if (_HistoryIndex > 1)
            {
                --_HistoryIndex;
            }

            OnButtonClick(_History[_HistoryIndex - 1], true);
        }

        /// <summary>
        /// Mirrors HistoryBackClicked: at the last entry it replays the current button, which
        /// changes nothing.
        /// </summary>
        internal void HistoryForwardClicked()
        {
            if (_HistoryIndex < _History.Count)
            {
                ++_HistoryIndex;
            }

            OnButtonClick(_History[_HistoryIndex - 1], true);
        }

        #endregion Private Methods
    }
}
