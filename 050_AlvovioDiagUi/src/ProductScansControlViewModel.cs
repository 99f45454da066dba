/*
 * Holds the shared plumbing around product scan UI: a plugin base class that is loaded from an
 * assembly by class name and builds its own view models, the three-level debug choice used by
 * selection lists, and a binding list that sorts by a property. Load picks a type by name, sets
 * its ProductWrite and scan categories, then calls CreateUi; the instance's CreateUiViewModel
 * later builds the view model named by DebugUiExt and adds its control to UiUserControlList.
 * SortableBindingList hands each sort to SortComparer, and EnumerableConverter lets a sequence of
 * a derived type be read as its base type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using System;
using Alvovio.Diag.Framework.Language;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
    /// <summary>
    /// Product-specific UI plugin; ShortName, DisplayName and Status all read through ProductWrite,
    /// so ProductWrite must be set before any of them is used.
    /// </summary>
    public abstract class ScanUiExt {
        private ViewModel _UiViewModel;

        [ObsoleteAttribute ("Use IProductPlugin and the UiCategories instead")]
        public  UiProductScans UiProductScan  { get; set; }
        public IEnumerable<ProdScan.CategoryType> UiCategories { get; set; }
        public ProductWrite ProductWrite    { get; set; }
        public virtual string ShortName         { get { return ProductWrite.ShortName; } }
        public virtual string DisplayName       { get { return ProductWrite.Name; } }
        public virtual ProductStatus Status     { get { return ProductWrite.Status; } }

        public abstract void    CreateUi ();
        public virtual void     UiSettingsCancel () { }
        public abstract void    UiSettingsSave ();
        public abstract void    UiSettingsRestore ();
        public abstract void    UiSettingsClear ();
        public virtual void     HostWindowResized (double new_width) { }

        public abstract void    SetTranslation (string iso, Framework.DbLang dbLang);

        public ViewModel UiViewModel {
            get { return _UiViewModel; }
            // Each assignment appends the new view model's control, so assigning twice leaves both
            // controls in UiUserControlList.
            set { _UiViewModel = value; UiUserControlList.Add (value.Control); }
        }
        public List<object> UiUserControlList { get; private set; }

        /// <summary>
        /// The control list exists from construction, so the UiViewModel setter can always append
        /// to it.
        /// </summary>
        public ScanUiExt () {
            UiUserControlList = new List<object> ();
        }

        virtual public bool EnableScans (Db db) { return true; }

        public WizPageViewModel WizPageVM { get; set; }

        public DebugUiExt       DebugUiExt { get; set; }

        //during product ui retooling phase, debugui views are optional
        public void             CreateUiViewModel () {
            // DebugUiExt must be set and its UiViewModelType must build a ViewModel; the view
            // model is attached before UiSettingsRestore so the restore has a view to fill.
            var viewModel = Activator.CreateInstance (DebugUiExt.UiViewModelType) as ViewModel;
            UiViewModel = viewModel;
            UiSettingsRestore ();
        }
        public IDebugUi     CreateUiViewModel (DebugModel debug_settings) {
            var viewModel = Activator.CreateInstance (DebugUiExt.UiViewModelType) as ViewModel;
            UiViewModel = viewModel;
            var idebugui = viewModel as IDebugUi;
            // The view model receives a clone, so edits in the debug UI do not change the caller's
            // DebugModel until they are copied back.
            idebugui.DebugConfig = debug_settings.Clone ();
            return idebugui;
        }

        [ObsoleteAttribute ("Use IProductPlugin and Load(string dll, string fullClassName, ProductWrite productWrite, IEnumerable<ProdScan.CategoryType> uiCategories) instead")]
        public static void Load (string dll, string fullClassName, ProductWrite productWrite, UiProductScans uiProductScan) {
            try {
                // The dll name is resolved against the application's execution directory; any
                // failure while loading, looking up the type, creating it or running CreateUi is
                // caught and the call returns normally.
                var assembly     = Framework.VerifiedAssembly.LoadFile (Path.Combine (App.Current.ExecutionDir, dll));
                var type         = assembly.GetType (fullClassName);
                var scanUiExt    = Activator.CreateInstance (type) as ScanUiExt;
                scanUiExt.ProductWrite  = productWrite;
                scanUiExt.UiProductScan = uiProductScan;
                scanUiExt.CreateUi ();
            } catch (Exception) {
            }
        }
        public static void Load (string dll, string fullClassName, ProductWrite productWrite, IEnumerable<ProdScan.CategoryType> uiCategories) {
            try {
                var assembly     = Framework.VerifiedAssembly.LoadFile (Path.Combine (App.Current.ExecutionDir, dll));
                var type         = assembly.GetType (fullClassName);
                var scanUiExt    = Activator.CreateInstance (type) as ScanUiExt;
                scanUiExt.ProductWrite  = productWrite;
                scanUiExt.UiCategories  = uiCategories;
                // CreateUi runs last so it sees ProductWrite and UiCategories already in place.
                scanUiExt.CreateUi ();
            } catch (Exception) {
            }
        }
    }

    public class SimpleDebug {
        public enum StateType {
            Disabled,
            Enabled,
            Advanced,
            // the select-product grid's name for the simple (enabled) level
            Default = Enabled,
        }
        public StateType        State { get; set; }
        public string           Name { get { return State.ToString (); } }

        public string DisabledToolTip = LtStringEx.Translate ("SimpleDebug_AllDebugOff_LT");

        public SimpleDebug (StateType state) {
            State = state;
        }
        /// <summary>
        /// Looks the name up among the states in Create's order (Disabled 0, Enabled 1, Advanced
        /// 2), ignoring case; for example "advanced" gives 2, and a name that matches nothing gives
        /// -1.
        /// </summary>
        public static int GetIndex (string simpleDebugStr) {
            List<SimpleDebug> list = Create ();
            SimpleDebug simpleDebug = list.Find (delegate (SimpleDebug p) { return p.Name.Equals (simpleDebugStr, StringComparison.OrdinalIgnoreCase); });
            return list.IndexOf (simpleDebug);
        }
        public static List<SimpleDebug> Create () {
            return new List<SimpleDebug> { 
                new SimpleDebug (StateType.Disabled),
                new SimpleDebug (StateType.Enabled),
                new SimpleDebug (StateType.Advanced),
            };
        }
        public static List<SimpleDebug> CreateDisabledOnly () {
            return new List<SimpleDebug> { 
                new SimpleDebug (StateType.Disabled),
            };
        }

        public static bool IsAnyDebugStr (string str1, string str2) {
            // True when either string names something other than Disabled.
            return IsAnyDebugStr (str1) || IsAnyDebugStr (str2);
        }
        public static bool IsAnyDebugStr (string str1) {
            // Only the exact, case-sensitive text of Disabled counts as off; any other string,
            // including "disabled", counts as a debug setting.
            if (!str1.Equals (StateType.Disabled.ToString ()))
                return true;

            return false;
        }
    }

    internal class SortComparer<T> : IComparer<T> {
        private PropertyDescriptor _PropDesc;
        private ListSortDirection _Direction;

        public SortComparer (PropertyDescriptor propDesc, ListSortDirection direction) {
            _PropDesc = propDesc;
            _Direction = direction;
        }

        /// <summary>
        /// Reads the sort property from both items and orders them by its values.
        /// </summary>
        int IComparer<T>.Compare (T x, T y) {
            object xValue = _PropDesc.GetValue (x);
            object yValue = _PropDesc.GetValue (y);

            return CompareValues (xValue, yValue, _Direction);
        }

        private int CompareValues (object xValue, object yValue, ListSortDirection direction) {
            int retValue = 0;

            // If only y is comparable, its result is negated so the order still reads x against y;
            // for example x null and y 5 gives -(5.CompareTo(null)) = -1, so null sorts first in
            // ascending order.
            if (xValue is IComparable)
                retValue = ((IComparable)xValue).CompareTo (yValue);
            else if (yValue is IComparable)
                retValue = -((IComparable)yValue).CompareTo (xValue);
            else if (!object.Equals (xValue, yValue))
                retValue = string.Compare (Convert.ToString (xValue), Convert.ToString (yValue));

            if (direction == ListSortDirection.Ascending)
                return retValue;
            // Descending order flips the sign of the ascending result.
            return retValue * -1;
        }
    }

    public class SortableBindingList<T> : BindingList<T> {
        private bool _Sorted;
        private ListSortDirection _SortDirection;
        private PropertyDescriptor _SortProperty;

        public SortableBindingList () { }

        public SortableBindingList (IList<T> list) : base (list) { }

        protected override bool SupportsSortingCore { get { return true; } }

        protected override bool IsSortedCore { get { return _Sorted; } }

        protected override ListSortDirection SortDirectionCore { get { return _SortDirection; } }

        protected override PropertyDescriptor SortPropertyCore { get { return _SortProperty; } }

        /// <summary>
        /// The sort property and direction are recorded even when the sort itself cannot run.
        /// </summary>
        protected override void ApplySortCore (PropertyDescriptor prop, ListSortDirection direction) {
            _SortDirection = direction;
            _SortProperty = prop;
            _Sorted = true;

            var itemsList = Items as List<T>;

            // The sort only runs when the wrapped items are a List<T>; with any other IList it is
            // skipped and no reset is raised.
            if (itemsList == null)
                return;
            SortComparer<T> propComparer = new SortComparer<T> (prop, direction);
            itemsList.Sort (propComparer);

            // A Reset with index -1 tells bound views that the whole list has changed and must be
            // redrawn.
            OnListChanged (new ListChangedEventArgs (ListChangedType.Reset, -1));
        }
    }

    public abstract class ToolEventArgs : EventArgs {
        protected ToolEventArgs () { }
    }

    public class EnumerableConverter<T, S> : IEnumerable<S> where T : S {
        private IEnumerable<T> _source_collection;

        public EnumerableConverter (IEnumerable<T> source_collection) {
            _source_collection = source_collection;
        }

        /// <summary>
        /// Items are cast to S lazily, on each enumeration of the source.
        /// </summary>
        public IEnumerator<S> GetEnumerator () {
            foreach (var item in _source_collection) {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
            return this.GetEnumerator ();
        }
    }
}
