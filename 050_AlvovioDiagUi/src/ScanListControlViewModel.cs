/*
 * Models scan checkboxes grouped into UiScanGroups that share one list of groups so they can act
 * on one another. Each item turns changes to its own fields and its group's state into notices for
 * the derived IsEnabled, IsChecked and IsCheckedAndEnabled properties. Selecting an item can clear
 * its siblings (item exclusivity), mark every other group deselected (group exclusivity), or mark
 * a set of items mastered so they show checked but grayed out; clearing it releases those effects.
 * UiProductScan ties an item to one scan category, and Run reports that category to enable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui {
    [Framework.Language.Localize]
    public abstract class UiScanItem : NotifyPropertyChanged {
        private bool _IsDisplayed;
        private bool _CanEnable;
        private bool _IsSelected;
        private bool _IsMastered;

        public abstract bool Run (out ProdScan.CategoryType[] scans_to_enable);

        protected UiScanItem () { }

        protected UiScanItem (UiScanGroup group) {
            // Init registers the item with its group.
            Init (group);
        }

        protected void Init (UiScanGroup group) {
            // The self handler is attached before the item joins its group, so later field changes
            // already raise their derived notices.
            this.PropertyChanged += SelfPropertyChanged;
            Parent = group;

            // A missing group is replaced by an untitled group that has its own list of groups, so
            // Parent is never null afterwards.
            if (Parent == null)
                Parent = new UiScanGroup ("", null);

            Parent.PropertyChanged += ParentPropertyChanged;
            Parent.ScanItems.Add (this);
        }

        //UI Text
        public LtString             Name            { get; set; }
        public LtString             Description     { get; set; }
        //Ui Scan Group
        public UiScanGroup          Parent          { get; internal set; }
        //Exclusivity
        public bool                 IsItemExclusive { get; set; } //is this scan exclusive to other scans
        public bool                 IsGroupExclusive { get; set; } //if true, only exclusive scans in this list are possible
        public IEnumerable<UiScanItem>    MastersGroup    { get; set; } //if this is a master, what's in the group

        /// <summary>
        /// Turns a raw field change into notices for the properties computed from it; IsSelected
        /// also runs the exclusivity and mastery rules before IsChecked is raised.
        /// </summary>
        private void SelfPropertyChanged (object sender, PropertyChangedEventArgs e) {
            OnSelfPropertyChanged (e.PropertyName);

            switch (e.PropertyName) {
                case "CanEnable":
                    OnPropertyChanged ("IsEnabled");
                    break;
                case "IsMastered":
                    OnPropertyChanged ("IsEnabled");
                    OnPropertyChanged ("IsChecked");
                    break;
                case "IsSelected":
                    OnSelectedChanged ();
                    OnPropertyChanged ("IsChecked");
                    break;
                case "IsEnabled":
                case "IsChecked":
                    OnPropertyChanged ("IsCheckedAndEnabled");
                    break;
            }
        }

        protected virtual void OnSelfPropertyChanged (string name) { }

        private void ParentPropertyChanged (object sender, PropertyChangedEventArgs e) {

            OnParentPropertyChanged (e.PropertyName);

            // A group's disabled or deselected state feeds each item's IsEnabled and IsChecked, so
            // those notices are passed on.
            switch (e.PropertyName) {
                case "IsDisabled":
                    OnPropertyChanged ("IsEnabled");
                    break;
                case "IsDeselected":
                    OnPropertyChanged ("IsChecked");
                    OnPropertyChanged ("IsEnabled");
                    break;
                default:
                    break;
            }
        }

        protected virtual void OnParentPropertyChanged (string name) {
        }

        //diplayed, used for scan icons and columns of text, center of the list element
        public virtual bool         IsDisplayed     {
            get { return _IsDisplayed; }
            set { _IsDisplayed = value; OnPropertyChanged ("IsDisplayed"); }
        }


        public virtual bool         CanEnable       {
            get { return _CanEnable; }
            set { _CanEnable = value; OnPropertyChanged ("CanEnable"); }
        }
        public virtual bool         IsEnabled       {
            get {
                if (_CanEnable) {
                    // A mastered item is grayed out unless its group is deselected; for example
                    // CanEnable true, mastered and group active gives false, but the same item in
                    // a deselected group is enabled when the group is not disabled.
                    if (!_IsMastered || Parent.IsDeselected) {
                        return !Parent.IsDisabled;
                    }
                }
                return false;
            }
            set {
                //stub
            }
        }

        //the actual toggle state of the checkbox
        public virtual bool         IsChecked       {
            // Checked when selected or mastered, but never while the group is deselected.
            get { return (_IsMastered || _IsSelected) && !Parent.IsDeselected; }
            set { IsSelected = value; }
        }

        //underlying data field for get and set
        public virtual bool         IsSelected       {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged ("IsSelected"); }
        }
        //used to see both are true, operation of checkbox
        public bool                 IsCheckedAndEnabled { get { return IsChecked && IsEnabled; } }

        //used to see if it can be checked
        public bool                 WouldBeChecked { get { return _CanEnable && _IsSelected; } }

        //mastery, grayed out, disabled but with disabled on
        protected bool              IsMastered       {
            get { return _IsMastered; }
            private set { _IsMastered = value; OnPropertyChanged ("IsMastered"); }
        }
        private bool                IsGroupMaster { get { return MastersGroup != null; } }

        private void OnSelectedChanged () {
            if (_IsSelected) {

                // Choosing an enabled item in a deselected group takes the choice back: a
                // non-master clears its siblings, and exclusive choices in the other groups are
                // cleared.
                if (IsEnabled && Parent.IsDeselected) {
                    if (!IsGroupMaster)
                        ApplyExclusivity ();
                    Parent.ForceCancelExclusivity ();
                }

                // Group exclusivity deselects every other group; item exclusivity clears siblings;
                // a master marks the rest of its MastersGroup.
                if (IsGroupExclusive)
                    Parent.ApplyExclusivity ();
                if (IsItemExclusive)
                    ApplyExclusivity ();

                if (IsGroupMaster)
                    ApplyMastery ();

            } else {
                if (IsGroupMaster)
                    ReleaseMastery ();

                // Exclusivity is released only when no other group-exclusive item in this group is
                // still checked and enabled.
                if (IsGroupExclusive && !Parent.IsGroupExclusiveItemActive)
                    Parent.ReleaseExclusivity ();
            }
        }

        private void ApplyExclusivity () {
            foreach (var item in Parent.ScanItems) {
                if (!object.ReferenceEquals (this, item))
                    item.IsSelected = false;
            }
        }
        private void ApplyMastery () {
            foreach (var item in MastersGroup) {
                if (!object.ReferenceEquals (item, this))
                    item.IsMastered = true;
            }
        }
        private void ReleaseMastery () {
            foreach (var item in MastersGroup) {
                // Clears every item in the master's group, including the master itself.
                item.IsMastered = false;
            }
        }
    }

    public class UiProductScan : UiScanItem {
        public ProdScan.CategoryType Category { get; set; }

        public UiProductScan (bool isSelected, string isoTitle, string DescriptionLtid, ProdScan.CategoryType category, UiScanGroup group)
            : base (group) {
            Name = isoTitle;
            Description = DescriptionLtid;
            Category = category;
            // Starts disabled; only a Diag scan with at least one installed product becomes
            // enabled and selected.
            CanEnable = false;

            switch (category) {
                case ProdScan.CategoryType.Diag:
                    SelectSelfIfAnyProductInstalled ();
                    break;
                default:
                    break;
            }
        }

        public override bool Run (out ProdScan.CategoryType[] scans_to_enable) {
            // Always succeeds and asks for exactly this item's category.
            scans_to_enable = new ProdScan.CategoryType[] { Category };
            return true;
        }

        private void SelectSelfIfAnyProductInstalled () {
            bool installed = false;
            foreach (var product in AppUi.Current.ProductList) {
                if (product.Status == ProductStatus.Installed) {
                    installed = true;
                    // Every installed product in the application's product list is checked as a
                    // side effect.
                    product.IsChecked = true;
                }
            }
            if (installed) {
                CanEnable = true;
                IsSelected = true;
            }
        }
        /// <summary>
        /// Linear search for the first item with the category; null if none matches.
        /// </summary>
        public static UiProductScan Find (IList<UiProductScan> list, ProdScan.CategoryType category) {
            foreach (var item in list) {
                if (item.Category == category)
                    return item;
            }
            return null;
        }
    }

    public class UiProductScans {
        public List<ProdScan.CategoryType> Checked { get; private set; }
        public UiProductScans () {
            Checked = new List<ProdScan.CategoryType> ();
        }
        public void AddToChecked (ProdScan.CategoryType scanType) {
            // Find gives the matching entry, or the enum's default value when none matches;
            // scanType is added only when that result equals None.
            if (Checked.Find (delegate (ProdScan.CategoryType p) { return p.Equals (scanType); }) == ProdScan.CategoryType.None)
                Checked.Add (scanType);
        }
    }

    public abstract class UiPropertyChange : NotifyPropertyChanged {
        public void SetTextForProperty (DbLang dbLang, string propertyName, string isoName) {
            // Looks up a public property by name and sets it to the text for isoName in the
            // application's current language, then raises the change for that property.
            var x = GetType ().GetProperty (propertyName);
            x.SetValue (this, dbLang.Text (isoName, App.Current.Iso), null);
            OnPropertyChanged (propertyName);
        }
    }

    //A group of UiScanItems Products, Categories, etc translated to all isos
    [Framework.Language.Localize]
    public class UiScanGroup : NotifyPropertyChanged, IEnumerable<UiScanItem> {
        private ICollection<UiScanGroup> _Collection;

        /// <summary>
        /// Every group adds itself to the shared list so exclusivity can reach its peers; without a
        /// list the group stands alone.
        /// </summary>
        public UiScanGroup (string title_ltid, ICollection<UiScanGroup> group_list) {
            if (group_list == null)
                group_list = new List<UiScanGroup> ();
            _Collection = group_list;

            group_list.Add (this);

            Title = title_ltid;
            NotifyTextStrs = new List<LtString> ();
            ScanItems = new List<UiScanItem> ();
            UncheckOnDeselect = true; //by default, need to set to override
        }

        public IEnumerator<UiScanItem> GetEnumerator () {
            return ScanItems.GetEnumerator ();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
            return GetEnumerator ();
        }

        //Info
        public LtString Title { get; set; }

        [Framework.Language.Localize]
        public List<LtString> NotifyTextStrs { get; set; }

        //List items
        [Framework.Language.Localize]
        public List<UiScanItem> ScanItems { get; set; }

        private bool _IsDisabled;
        internal bool IsDisabled {
            get { return _IsDisabled; }
            set { _IsDisabled = value; OnPropertyChanged ("IsDisabled"); }
        }
        private bool _IsDeselected;
        internal bool IsDeselected {
            get { return _IsDeselected; }
            // Items are cleared before the IsDeselected notice goes out, so listeners see the
            // unchecked state; setting it back to false does not reselect anything.
            set { _IsDeselected = value; OnDeselectChanged (); OnPropertyChanged ("IsDeselected"); }
        }
        public bool UncheckOnDeselect { get; set; }

        private void OnDeselectChanged () {
            if (_IsDeselected && UncheckOnDeselect) {
                foreach (var item in ScanItems) {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Uses what is actually shown; WouldHaveGroupExclusiveItemActive below uses WouldBeChecked
        /// instead, because items in a deselected group report unchecked.
        /// </summary>
        internal bool IsGroupExclusiveItemActive {
            get {
                foreach (var item in ScanItems) {
                    if (item.IsGroupExclusive && item.IsCheckedAndEnabled)
                        return true;
                }
                return false;
            }
        }
        internal bool WouldHaveGroupExclusiveItemActive {
            get {
                foreach (var item in ScanItems) {
                    if (item.IsGroupExclusive && item.WouldBeChecked)
                        return true;
                }
                return false;
            }
        }
        internal void ReleaseExclusivity () {
            if (IsDeselected)
                return;

            // If another group still holds a selected, enableable exclusive item, control passes
            // to it: this group becomes deselected and that one is restored. For groups A and B
            // where B holds such an item, releasing A deselects A and restores B; with no such
            // group, every group is restored.
            foreach (var item in _Collection) {
                if (!object.ReferenceEquals (item, this) && item.WouldHaveGroupExclusiveItemActive) {
                    IsDeselected = true;

                    item.IsDeselected = false;
                    return;
                }
            }
            foreach (var item in _Collection) {
                item.IsDeselected = false;
            }
        }
        /// <summary>
        /// Deselects every other group in the shared list; with UncheckOnDeselect set this also
        /// clears their items.
        /// </summary>
        internal void ApplyExclusivity () {
            foreach (var item in _Collection) {
                if (!object.ReferenceEquals (item, this))
                    item.IsDeselected = true;
            }
        }
        /// <summary>
        /// Clears selected group-exclusive items in every other group, which lets those items
        /// release their own exclusivity.
        /// </summary>
        internal void ForceCancelExclusivity () {
            foreach (var item in _Collection) {
                if (!object.ReferenceEquals (item, this)) {
                    foreach (var scan in item.ScanItems) {
                        if (scan.IsGroupExclusive && scan.WouldBeChecked)
                            scan.IsSelected = false;
                    }
                }
            }
        }
    }
}
