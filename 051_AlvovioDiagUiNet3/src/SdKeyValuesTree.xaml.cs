/*
 * Displays key/value data grouped as MainSection entries, each holding SdKeyValueLT rows and
 * SubSection groups with their own rows. The control makes itself the binding source of its
 * LayoutRoot, so the XAML reads MAINSECTIONS and the two header background brushes from this
 * instance. Both brushes default to transparent. GetSdKeyValueLTList loads rows for a product and
 * a numbered lookup name from a Db and wraps each one as a localizable SdKeyValueLT.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Ui.Net3
{
    public partial class SdKeyValuesTree : UserControl
    {
        /// <summary>
        /// This default list is one shared instance, so the constructor gives every SdKeyValuesTree
        /// its own MAINSECTIONS list to add to through the getter.
        /// </summary>
        public static readonly DependencyProperty MAINSECTIONSProperty =
               DependencyProperty.Register(
                 "MAINSECTIONS",
                 typeof(List<MainSection>),
                 typeof(SdKeyValuesTree), new PropertyMetadata(new List<MainSection> { }));

        public List<MainSection> MAINSECTIONS
        {
            get
            {
                return GetValue(MAINSECTIONSProperty) as List<MainSection>;
            }
            set
            {
                SetValue(MAINSECTIONSProperty, value);
            }
        }

        public static readonly DependencyProperty MainSectionHeaderBGColorProperty =
           DependencyProperty.Register(
             "MainSectionHeaderBGColor", typeof(Brush),
             typeof(SdKeyValuesTree),
              new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.Transparent)));

        public Brush MainSectionHeaderBGColor
        {
            get
            {
                return (Brush)GetValue(MainSectionHeaderBGColorProperty);
            }
            set { SetValue(MainSectionHeaderBGColorProperty, value); }
        }

        public static readonly DependencyProperty SubSectionHeaderBGColorProperty =
           DependencyProperty.Register(
             "SubSectionHeaderBGColor", typeof(Brush),
             typeof(SdKeyValuesTree),
              new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.Transparent)));

        public Brush SubSectionHeaderBGColor
        {
            get
            {
                return (Brush)GetValue(SubSectionHeaderBGColorProperty);
            }
            set { SetValue(SubSectionHeaderBGColorProperty, value); }
        }

        public SdKeyValuesTree()
        {
            // The per-instance list is assigned before InitializeComponent, so it exists before
            // the XAML tree is built.
            SetValue(MAINSECTIONSProperty, new List<MainSection>());
            InitializeComponent();
            // Only LayoutRoot gets this control as DataContext, so the control's own DataContext
            // stays inherited from its parent for bindings set on it by a host.
            LayoutRoot.DataContext = this;
        }

        public static ICollection<SdKeyValueLT> GetSdKeyValueLTList(Db db, string productName, string lookup, int index)
        {
            // The index is appended directly to the lookup name, and quotes in both strings are
            // doubled. For example, lookup "Sec" with index 2 matches LookupName 'Sec2', and a
            // product a'b becomes 'a''b'.
            string where = string.Format("Product = '{0}' AND LookupName = '{1}{2}'", EscapeSql(productName), EscapeSql(lookup), index);
            var sdKeyValueList = SdKeyValue.LookupList(db, new SqlWhere(where));
            var sdKeyValueLTList = new List<SdKeyValueLT>();
            foreach(var sdKeyValue in sdKeyValueList)
            {
                // Each database row is copied into a new SdKeyValueLT, so the returned list is
                // separate from the looked-up list.
                sdKeyValueLTList.Add(new SdKeyValueLT(sdKeyValue.Product, sdKeyValue.LookupName, sdKeyValue.Key, sdKeyValue.Value, sdKeyValue.Status));
            }
            return sdKeyValueLTList;
        }

        static string EscapeSql(string value)
        {
            // A null input stays null instead of throwing.
            return value == null ? null : value.Replace("'", "''");
        }

    }

    [Localize]
    public class SdKeyValueLT : SdKeyValue
    {
        [Localize]
        public LtString Key_LT { get; set; }
        [Localize]
        public LtString Value_LT { get; set; }
        public SdKeyValueLT(string product, string lookup, string key, string value, SdKeyValueTbl.Status status = SdKeyValueTbl.Status.Unknown) : base(product, lookup, key, value, status)
        {
            // These assignments rely on LtString accepting a plain string, so the raw key and
            // value become the text to localize.
            Key_LT = key; 
            Value_LT = value;
        }
    }

    [Localize]
    public class SubSection : NotifyPropertyChanged
    {
        [Localize]
        public LtString SubSectionHeader { get; set; }
        [Localize]
        public LtString SubSectionFootNote { get; set; }
        private List<SdKeyValueLT> _subSectionInfo;
        [Localize]
        public List<SdKeyValueLT> SubSectionInfo
        {
            get { return _subSectionInfo; }
            set
            { _subSectionInfo = value; }
        }
        public SubSection()
        {
            // The list starts empty rather than null, so items can be added right after
            // construction.
            _subSectionInfo = new List<SdKeyValueLT>();
        }
    }

    [Localize]
    public class MainSection : NotifyPropertyChanged
    {
        [Localize]
        public LtString MainSectionHeader { get; set; }
        private List<SdKeyValueLT> _mainSectionInfo;
        [Localize]
        public List<SdKeyValueLT> MainSectionInfo
        {
            get { return _mainSectionInfo; }
            set
            { _mainSectionInfo = value; }
        }

        private List<SubSection> _policySections;
        [Localize]
        public List<SubSection> SubSections
        {
            get { return _policySections; }
            set
            { _policySections = value; }
        }
        public MainSection()
        {
            _mainSectionInfo = new List<SdKeyValueLT>();
            // SubSections is stored in _policySections. Both lists start empty, so they are
            // non-null until a setter assigns something else.
            _policySections = new List<SubSection>();
        }
    }
}
