/*
 * Menu item model for WPF menus, kept as a DependencyObject so that names, commands, check state
 * and visibility can be bound. An item shows only when IsVisible is true, when the application's
 * open-report status shares a flag with VisibleForReportFileStatuses, and, if the item has
 * children, when at least one child shows. A flip raises a private VisibilityChanged that the
 * parent listens to, so recomputation climbs the tree. Product menu blocks are ordered by
 * ShowAfterProducts before becoming items. The file also holds the language menu and localized
 * report status labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfControls = System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.UI;


namespace Alvovio.Diag.Ui.Net3
{
	[Localize]
	public class SdMenuItem: DependencyObject, IOnPropertyChanged
	{

		#region IOnPropertyChanged
		private LtString _Name = null;
		public LtString Name { get { return _Name; } set { _Name = value; OnPropertyChanged("Name"); } }
		/// <summary>
		/// ID is a plain field, not a dependency property, so changing it raises no notification.
		/// The Action&lt;string&gt; constructor reads it when the command runs.
		/// </summary>
		private string _ID = null;
		public string ID { get { return _ID; } set { _ID = value; } }
		/// <summary>
		/// The property argument is ignored: every call rewrites the read-only DisplayName from the
		/// current Name, or sets it to null when Name is null.
		/// </summary>
		public void OnPropertyChanged(string property)
		{
			if (_Name == null)
			{
				SetValue(DisplayNamePropertyKey, null);
			}
			else
			{
				SetValue(DisplayNamePropertyKey, _Name.Text);
			}
		}
		#endregion IOnPropertyChanged

		#region Command
		public System.Windows.Input.ICommand Command
		{
			get
			{
				return (GetValue(CommandProperty)) as System.Windows.Input.ICommand;
			}
			set
			{
				SetValue(CommandProperty, value);
			}
		}
		#endregion Command

		#region IsCheckable
		public bool IsCheckable
		{
			get
			{
				return (bool)GetValue(IsCheckableProperty);
			}
			set
			{
				SetValue(IsCheckableProperty, value);
			}
		}
		#endregion IsCheckable

		#region IsChecked
		public bool IsChecked
		{
			get
			{
				return (bool)GetValue(IsCheckedProperty);
			}
			set
			{
				SetValue(IsCheckedProperty, value);
			}
		}
		#endregion IsChecked

		#region IsEnabled
		public bool IsEnabled
		{
			get
			{
				return (bool)GetValue(IsEnabledProperty);
			}
			set
			{
				SetValue(IsEnabledProperty, value);
			}
		}
		#endregion IsEnabled

		#region IsVisible
		public bool IsVisible
		{
			get
			{
				return (bool)GetValue(IsVisibleProperty);
			}
			set
			{
				SetValue(IsVisibleProperty, value);
			}
		}
		/// <summary>
		/// This callback is registered with IsVisibleProperty, so both direct sets and bound values
		/// (see CreateMenuItem) reach UpdateVisibility.
		/// </summary>
		private static void IsVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SdMenuItem mi = o as SdMenuItem;
			if (mi != null)
			{
				mi.UpdateVisibility();
			}
		}
		#endregion IsVisible
		#region VisibleForReportFileStatuses

        /// <summary>
        /// This is a plain field that defaults to AnyStatus; setting it recomputes visibility only
        /// when the value actually changes.
        /// </summary>
        private OpenReportFileStatus _VisibleForReportFileStatuses = OpenReportFileStatus.AnyStatus;
		public OpenReportFileStatus VisibleForReportFileStatuses
		{
			get
			{
                return _VisibleForReportFileStatuses;
			}
			set
			{
                if (value != _VisibleForReportFileStatuses)
				{
                    _VisibleForReportFileStatuses = value;
					UpdateVisibility();
				}
			}
		}
		#endregion VisibleForReportFileStatuses

		#region hiding/showing based on visibility
		/// <summary>
		/// Holds the last computed visibility. It starts true to match the Visible default of the
		/// Visibility key, so UpdateVisibility writes the key and raises VisibilityChanged only
		/// when the result flips.
		/// </summary>
		bool _isactuallyvisible = true;
		private bool HasVisibleChildren()
		{
			return HasVisibleChildren(Children);
		}
		/// <summary>
		/// Checks SdMenuItem entries and recurses into the collection of any CollectionContainer.
		/// Other elements, such as Separator, never count, so a submenu holding only separators and
		/// hidden items has no visible children.
		/// </summary>
		private bool HasVisibleChildren(IEnumerable children)
		{
			if (children != null)
			{
				foreach (object element in children)
				{
					var item = element as SdMenuItem;
					if (item != null)
					{
						if (item._isactuallyvisible)
						{
							return true;
						}
						continue;
					}
					var group = element as System.Windows.Data.CollectionContainer;
					if (group != null && HasVisibleChildren(group.Collection))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Example: with IsVisible true and a matching status mask, but two children that are both
		/// collapsed, HasVisibleChildren returns false, so this item collapses too and tells its
		/// parent. The children check is skipped when Children is empty, so a leaf depends only on
		/// IsVisible and the status.
		/// </summary>
		private void UpdateVisibility()
		{
			bool visible = IsVisible;
			// This is a bitwise test: the item stays visible only if the current open-report
			// status and its mask have at least one set bit in common.
			visible = visible && ((AppUi3.Current.OpenReportFileStatus & VisibleForReportFileStatuses) != 0);
			if (visible && Children.Count > 0)
			{
				visible = visible && HasVisibleChildren();
			}
			if (visible != _isactuallyvisible)
			{
				_isactuallyvisible = visible;
				SetValue(VisibilityPropertyKey, visible ? Visibility.Visible : Visibility.Collapsed);
				if (VisibilityChanged != null)
				{
					VisibilityChanged(this, null);
				}
			}
		}
		#endregion hiding/showing based on visibility

		#region children manipulation
		/// <summary>
		/// Raised after this item's effective visibility flips; parents subscribe to it through
		/// HookMenuItems.
		/// </summary>
		private event EventHandler VisibilityChanged;
		[Localize]
		public virtual System.Collections.IList Children
		{
			get
			{
				return _Children;
			}
		}
		private ObservableCollection<object> _Children = new ObservableCollection<object>();
		/// <summary>
		/// Every other constructor chains here, so Children is watched before any item is added,
		/// and each later Add passes through Children_CollectionChanged, which hooks the new item.
		/// The handler on AppUi3.Current recomputes visibility whenever the open-report status
		/// changes.
		/// </summary>
		public SdMenuItem()
		{
			HookCollectionChanged(Children);
			AppUi3.Current.OpenReportFileStatusChanged += new EventHandler(OpenReportFileStatusChanged);
			UpdateVisibility();
		}
		/// <summary>
		/// Removing the handler before adding it keeps it from being attached twice when the same
		/// collection is hooked again.
		/// </summary>
		private void HookCollectionChanged(IEnumerable collection)
		{
			var notifyCollectionChanged = collection as INotifyCollectionChanged;
			if (notifyCollectionChanged != null)
			{
				notifyCollectionChanged.CollectionChanged -= Children_CollectionChanged;
				notifyCollectionChanged.CollectionChanged += Children_CollectionChanged;
			}
			HookMenuItems(collection);
		}
		private void UnhookCollectionChanged(IEnumerable collection)
		{
			UnhookMenuItems(collection);
			var notifyCollectionChanged = collection as INotifyCollectionChanged;
			if (notifyCollectionChanged != null)
			{
				notifyCollectionChanged.CollectionChanged -= Children_CollectionChanged;
			}
		}
		/// <summary>
		/// Subscribes to each child's VisibilityChanged. For an ObservableCollectionContainer, it
		/// subscribes to the relayed changes and then, recursively, to the items inside. Null
		/// input, such as the OldItems or NewItems of an action that has none, does nothing.
		/// </summary>
		private void HookMenuItems(IEnumerable collection)
		{
			if (collection != null)
			{
				foreach (object element in collection)
				{
					var item = element as SdMenuItem;
					if (item != null)
					{
						item.VisibilityChanged -= ChildVisibilityChanged;
						item.VisibilityChanged += ChildVisibilityChanged;
						continue;
					}
					var collectionContainer = element as ObservableCollectionContainer;
					if (collectionContainer != null)
					{
						collectionContainer.ContainedCollectionChanged -= Children_CollectionChanged;
						collectionContainer.ContainedCollectionChanged += Children_CollectionChanged;
						HookMenuItems(collectionContainer.Collection);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors HookMenuItems and removes the same subscriptions, so removed children stop
		/// driving this item's visibility.
		/// </summary>
		private void UnhookMenuItems(IEnumerable collection)
		{
			if (collection != null)
			{
				foreach (object element in collection)
				{
					var item = element as SdMenuItem;
					if (item != null)
					{
						item.VisibilityChanged -= ChildVisibilityChanged;
						continue;
					}
					var collectionContainer = element as ObservableCollectionContainer;
					if (collectionContainer != null)
					{
						UnhookMenuItems(collectionContainer.Collection);
						collectionContainer.ContainedCollectionChanged -= Children_CollectionChanged;
					}
				}
			}
		}
		private void OpenReportFileStatusChanged(object sender, EventArgs e)
		{
			UpdateVisibility();
		}
		/// <summary>
		/// A Reset comes either from a container whose Collection was replaced, with the new
		/// collection as sender, or from Children itself, and both are handled by hooking the
		/// sender's current items. Other actions carry OldItems and NewItems, which are unhooked
		/// and hooked before visibility is recomputed.
		/// </summary>
		private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				// this is the additional action setting up a collection container, all other actions would trigger the ContainedCollectionChanged trigger!
				HookMenuItems(sender as IEnumerable);
			}
			else
			{
				UnhookMenuItems(e.OldItems);
				HookMenuItems(e.NewItems);
			}
			UpdateVisibility();
		}
		/// <summary>
		/// Recomputing here can in turn raise this item's own VisibilityChanged, which carries the
		/// change up to its parent.
		/// </summary>
		private void ChildVisibilityChanged(object sender, EventArgs e)
		{
			UpdateVisibility();
		}
		public SdMenuItem(string ltid, SdAction action) : this()
		{
			Name = ltid;
			Command = new RelayCommand(o => action());
		}
		/// <summary>
		/// The action receives ID as it stands when the command executes; ID starts out equal to
		/// ltid.
		/// </summary>
		public SdMenuItem(string ltid, Action<string> action) : this()
		{
			ID = ltid;
			Name = ltid;
			Command = new RelayCommand(o => action(ID));
		}
		/// <summary>
		/// Null entries become Separator objects; this is how AddCustomMenuOptions marks breaks
		/// between blocks.
		/// </summary>
		public SdMenuItem(string ltid, IEnumerable<SdMenuItem> menu_items) : this()
		{
			Name = ltid;
			foreach (var item in menu_items)
			{
				if (item == null)
				{
					Children.Add(new Separator());
				}
				else
				{
					Children.Add(item);
				}
			}
		}
		#endregion children manipulation

		#region custom menu options
		/// <summary>
		/// Returns menuItems unchanged when it is not null; the menu is built from source only when
		/// the list is null.
		/// </summary>
		protected static List<SdMenuItem> CreateCustomMenuOptions(List<SdMenuItem> menuItems, List<Alvovio.Help.ICustomMenuItems> source)
		{
			return menuItems == null ? AddCustomMenuOptions(new List<SdMenuItem>(), source) : menuItems;
		}
		/// <summary>
		/// Blocks are taken in dependency order, and a block with no menu items adds nothing, not
		/// even its separator. A separate block is preceded by a null, and null entries inside a
		/// block are kept; both become separators once the list reaches the submenu constructor.
		/// </summary>
		protected static List<SdMenuItem> AddCustomMenuOptions(List<SdMenuItem> menuItems, List<Alvovio.Help.ICustomMenuItems> source)
		{
			var sortedBlocks = SortCustomBlocks(source);
			foreach (var menus in sortedBlocks)
			{
				if (menus.MenuItems != null && menus.MenuItems.Count > 0)
				{
					if (menus.SeparateFromOtherProducts)
					{
						menuItems.Add(null);
					}
					foreach (var menu in menus.MenuItems)
					{
						if (menu == null)
						{
							menuItems.Add(null);
						}
						else
						{
						    var mi = CreateMenuItem(menu, menus.RunAction);
							menuItems.Add(mi);
						}
					}
				}
			}

			return menuItems;
		}
		/// <summary>
		/// Sorts source in place by Product, so the caller's list is reordered. A block is ready
		/// when none of its ShowAfterProducts is still in remainingProducts. Separate blocks are
		/// held back and their products removed at once, so normal blocks never wait for them.
		/// Afterwards those products are put back, so separate blocks are ordered among themselves
		/// and appended last. Example: A, B (after C) and C give A, then C, with B deferred and
		/// then placed by AddBlocks: A, C, B.
		/// </summary>
		private static List<Alvovio.Help.ICustomMenuItems> SortCustomBlocks(List<Alvovio.Help.ICustomMenuItems> source)
		{
			var dest = new List<Alvovio.Help.ICustomMenuItems>();
			var blocksWithDependencies = new List<Alvovio.Help.ICustomMenuItems>();
			var blocksSeparate = new List<Alvovio.Help.ICustomMenuItems>();
			Set<string> remainingProducts = new Set<string>();
			source.Sort((a, b) => a.Product.CompareTo(b.Product));

			foreach (var menu in source)
			{
				remainingProducts.Add(menu.Product);
			}
			foreach (var menu in source)
			{
				if (menu.SeparateFromOtherProducts)
				{
					blocksSeparate.Add(menu);
					remainingProducts.Remove(menu.Product);
				}
				else if (ReadyToShow(menu, remainingProducts))
				{
					dest.Add(menu);
					remainingProducts.Remove(menu.Product);
				}
				else
				{
					blocksWithDependencies.Add(menu);
				}
			}
			AddBlocks(dest, blocksWithDependencies, remainingProducts);
			foreach (var menu in blocksSeparate)
			{
				remainingProducts.Add(menu.Product);
			}
			AddBlocks(dest, blocksSeparate, remainingProducts);
			return dest;
		}
		/// <summary>
		/// Makes repeated passes over source until a pass places nothing; iMenu-- keeps the loop on
		/// the element that RemoveAt shifted into the current index. A block that is left over can
		/// never become ready, for example when two blocks wait on each other or a block lists its
		/// own product, and the exception names the product of the first leftover.
		/// </summary>
		private static void AddBlocks(List<Alvovio.Help.ICustomMenuItems> dest, List<Alvovio.Help.ICustomMenuItems> source, Set<string> remaining_products)
		{
			bool progress = false;
			do
			{
				progress = false;
				for (int iMenu = 0; iMenu < source.Count; iMenu++)
				{
					var menu = source[iMenu];
					if (ReadyToShow(menu, remaining_products))
					{
						dest.Add(menu);
						remaining_products.Remove(menu.Product);
						progress = true;
						source.RemoveAt(iMenu);
						iMenu--;
					}
				}
			}
			while (progress);

			if (source.Count != 0)
			{
				throw new InvalidOperationException("Circular reference in custom menus involving " + source[0].Product);
			}
		}
		/// <summary>
		/// A null ShowAfterProducts means no dependency. A listed product that is not in
		/// remaining_products, whether already placed or absent from every block, counts as
		/// satisfied.
		/// </summary>
		private static bool ReadyToShow(Alvovio.Help.ICustomMenuItems block, Set<string> remaining_products)
		{
			if (block.ShowAfterProducts == null)
			{
				return true;
			}
			return !block.ShowAfterProducts.TrueForAny(p => remaining_products.Contains(p));
		}
		/// <summary>
		/// Works recursively: an item with sub items becomes a submenu of their converted items and
		/// gets no command, while a leaf gets a command that calls action with its LTID. In both
		/// cases Mode becomes the item's report-status mask.
		/// </summary>
		private static SdMenuItem CreateMenuItem(Alvovio.Help.CustomMenuItem item, Action<string> action)
		{
			List<SdMenuItem> subItems = null;
			SdMenuItem sdMenuItem = null;
			if (item.SubMenuItems != null && item.SubMenuItems.Count > 0)
			{
				subItems = new List<SdMenuItem>();
				foreach (var subItem in item.SubMenuItems)
				{
					subItems.Add(CreateMenuItem(subItem, action));
				}
				sdMenuItem = new SdMenuItem(item.LTID, subItems)
				{
					VisibleForReportFileStatuses = item.Mode
				};
			}
			else
			{
				sdMenuItem = new SdMenuItem(item.LTID, action)
				{
					VisibleForReportFileStatuses = item.Mode
				};
			}

			// With a brand, visibility needs the UI display-mode flags and the item's own
			// IsVisible together; IsEnabled then follows the item. For all brands neither is
			// bound.
			if (item.Brand != Alvovio.Help.ProductBrand.All)
			{
                var visibleBinding = new System.Windows.Data.MultiBinding();
                visibleBinding.Converter = new MultiBoolAndConverter();
                visibleBinding.Bindings.Add(new System.Windows.Data.Binding
                    {
                        Source = Alvovio.Help.UiProperties.Current,
                        Path = new System.Windows.PropertyPath("UiProductDisplayMode"),
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        Converter = new HasFlagsConverter(null),
                        ConverterParameter = item.Brand
                    });
                visibleBinding.Bindings.Add(new System.Windows.Data.Binding
                    {
                        Source = item,
                        Path = new System.Windows.PropertyPath("IsVisible"),
                        Mode = System.Windows.Data.BindingMode.OneWay,
                    });

                // Because IsVisibleProperty has a change callback, each new value this binding
                // produces runs UpdateVisibility.
                System.Windows.Data.BindingOperations.SetBinding(sdMenuItem, IsVisibleProperty, visibleBinding);

                System.Windows.Data.BindingOperations.SetBinding(sdMenuItem, IsEnabledProperty,
                    new System.Windows.Data.Binding
                    {
                        Source = item,
                        Path = new System.Windows.PropertyPath("IsEnabled"),
                        Mode = System.Windows.Data.BindingMode.OneWay
                    });
			}

			return sdMenuItem;
		}
		#endregion custom menu options

		#region DependencyProperty Readonly
		public static readonly DependencyPropertyKey DisplayNamePropertyKey = DependencyProperty.RegisterReadOnly("DisplayName", typeof(string), typeof(SdMenuItem), new PropertyMetadata());
		#endregion DependencyProperty Readonly
		#region DependencyProperty Command
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(SdMenuItem));
		#endregion DependencyProperty Command
		#region DependencyProperty IsCheckable
		public static readonly DependencyProperty IsCheckableProperty = DependencyProperty.Register("IsCheckable", typeof(bool), typeof(SdMenuItem));
		#endregion DependencyProperty IsCheckable
		#region DependencyProperty IsChecked
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(SdMenuItem));
		#endregion DependencyProperty IsChecked
		#region DependencyProperty IsEnabled
		/// <summary>
		/// IsEnabled and IsVisible default to true; IsCheckable and IsChecked take the bool
		/// default, false.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(SdMenuItem), new PropertyMetadata(true));
		#endregion DependencyProperty IsEnabled
		#region DependencyProperty IsVisible
		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(SdMenuItem), new PropertyMetadata(true, IsVisibleChanged));
		#endregion DependencyProperty IsVisible
		#region DependencyProperty Readonly
		/// <summary>
		/// Written only by UpdateVisibility; its Visible default agrees with _isactuallyvisible
		/// starting true.
		/// </summary>
		public static readonly DependencyPropertyKey VisibilityPropertyKey = DependencyProperty.RegisterReadOnly("Visibility", typeof(Visibility), typeof(SdMenuItem), new PropertyMetadata(Visibility.Visible));
		#endregion DependencyProperty Readonly
	}
	/// <summary>
	/// The language items are created once in the static constructor, and the same list is passed
	/// to every LangMenu, so all instances share the same LanguageMenuItem objects.
	/// </summary>
	public class LangMenu: SdMenuItem
	{
		private static string[] m_languages = { "EN", "DE", "ES", "FR", "IT", "PT", "JA", "ZH", "RU", "SV" };
		private static List<SdMenuItem> m_items = new List<SdMenuItem>();
		public LangMenu() : base("Lang_LT", m_items) { }
		static LangMenu()
		{
			LangMenuNames langMenuNames = new LangMenuNames();
			string dbLang;
			foreach (string lang in m_languages)
			{
				dbLang = langMenuNames.Find(lang);
                m_items.Add(new LanguageMenuItem(dbLang, lang));
			}
		}
	}

	/// <summary>
	/// The command sets UiProperties.Current.Iso to the lower-case code. IsChecked is bound one-way
	/// to Iso through EqualityConverter, with that same lower-case code as the parameter.
	/// </summary>
	internal class LanguageMenuItem : SdMenuItem
	{
		private string _IsoName;

		public LanguageMenuItem(string display_name, string iso_name)
		{
			Name = display_name;
			// The lambda reads _IsoName when it runs, so assigning the field on the next line
			// happens in time.
			Command = new RelayCommand(o => UiProperties.Current.Iso = _IsoName);
			_IsoName = iso_name.ToLower();
			System.Windows.Data.BindingOperations.SetBinding(this, SdMenuItem.IsCheckedProperty, new System.Windows.Data.Binding
			{
				Source = UiProperties.Current,
				Path = new System.Windows.PropertyPath("Iso"),
				Mode = System.Windows.Data.BindingMode.OneWay,
				Converter = new EqualityConverter(),
				ConverterParameter = _IsoName,
			});
		}
	}

	/// <summary>
	/// Holds five report status labels as LtString keys; SetTranslation applies the same language
	/// to each of them.
	/// </summary>
	internal class ReportStatusLt
	{
		internal LtString Error { get; private set; }
		internal LtString Warning { get; private set; }
		internal LtString Ok { get; private set; }
		internal LtString NoData { get; private set; }
		internal LtString Unknown { get; private set; }

		internal ReportStatusLt()
		{
			Error = "RequiresAttention_LT";
			Warning = "Warning_LT";
			Ok = "Ok_LT";
			NoData = "Inconclusive_LT";
			Unknown = "Unknown_LT";
		}

		public void SetTranslation(string isoLang, DbLang dbLang)
		{
			Error.SetTranslation(isoLang, dbLang);
			Warning.SetTranslation(isoLang, dbLang);
			Ok.SetTranslation(isoLang, dbLang);
			NoData.SetTranslation(isoLang, dbLang);
			Unknown.SetTranslation(isoLang, dbLang);
		}
	}
}
