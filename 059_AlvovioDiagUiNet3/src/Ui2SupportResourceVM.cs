/*
 * Builds the support-resources widget and its tiles, each of which opens a menu of help links or,
 * for one tile, a file collection dialog. Ui2SupportResources adds six tiles; a tile with a set
 * Brand is visible only while the UI shows that product brand. A click on a link tile looks up
 * every stored link for the tile's key. If there are none, it opens one generic URL; otherwise it
 * builds a context menu with "all products" entries and one entry per product. Each chosen entry,
 * or the direct open, sends a usage ping whose product and activity come from parsing the dotted
 * resource string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Ui;
using System.Runtime.CompilerServices;

namespace Alvovio.Diag.Ui.Net3
{
	public class Ui2SupportResources : Ui2WidgetVM
	{
		public Ui2SupportResources()
			: base("SupportResources_LT")
		{
			// Tiles with no Brand set keep ProductBrand.Undefined from the constructor, while the
			// case and contact tiles are limited to Enterprise or Selsarex.
			Col.Add(new Ui2SupportResourceVM("SearchKB_LT", BrileRoLink.Key.SearchKb, "SearchKb.jpg", "SearchKBTip_LT").View);
			Col.Add(new Ui2SupportResourceVM("BrowseForums_LT", BrileRoLink.Key.BrowseForums, "Forums.jpg", "BrowseForumsTip_LT").View);
			Col.Add(new Ui2SupportResourceVM("OpenaCaseOnline_LT", BrileRoLink.Key.OpenUpdateCase, "OpenCase.jpg", "OpenaCaseOnlineTip_LT") { Brand = ProductBrand.Enterprise }.View);
			// The collect-files tile is an action tile: its Clicked opens the scan options dialog
			// instead of a link menu.
			Col.Add(new Ui2SupportActionVM("CollectAndUploadFiles_LT", "CollectFiles.png", "CollectAndUploadFilesTip_LT").View);
			Col.Add(new Ui2SupportResourceVM("ContactSelsarexSupport_LT", BrileRoLink.Key.ContactSelsarexSupport, "Contact.jpg", "ContactSelsarexSupportTip_LT") { Brand = ProductBrand.Selsarex }.View);
			Col.Add(new Ui2SupportResourceVM("ContactTechnicalSupport_LT", BrileRoLink.Key.ContactTechSupport, "Contact.jpg", "ContactTechnicalSupportTip_LT") { Brand = ProductBrand.Enterprise }.View);
		}
	}

	[Localize]
	public class Ui2SupportResourceVM : UserControlViewModel<Ui2SupportResource>
	{
		private const string ImagesPath = "/CalsaNo;component/Images/";

		public LtString Text { get; set; }
		public LtString ToolTip { get; set; }
		public BrileRoLink.Key Link { get; set; }

		private string _ImageFile;

		public string ImageSource
		{
			// The pack URI prefix resolves the file name against this assembly's embedded images,
			// for example "/CalsaNo;component/Images/Forums.jpg".
			get { return ImagesPath + _ImageFile; }
		}

		public ProductBrand Brand { get; set; }
		/// <summary>
		/// Evaluated on each read, so the binding picks up brand display changes once IsVisible is
		/// raised again.
		/// </summary>
		public bool IsVisible
		{
			get { return UiProperties.Current.IsUiProductDisplayed(Brand); }
		}

		public Ui2SupportResourceVM(string text, BrileRoLink.Key link, string imageFile, string toolTip)
		{
			Text = text;
			Link = link;
			_ImageFile = imageFile;
			ToolTip = toolTip;
			Brand = ProductBrand.Undefined;
			// Any property change on UiProperties.Current raises IsVisible, because brand
			// visibility is kept there.
			UiProperties.Current.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Current_PropertyChanged);
		}

		void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged("IsVisible");
		}

		internal virtual void Clicked()
		{
			LaunchUrlSet(Link);
		}

		/// <summary>
		/// Returns the brand of the product plugin registered under this name, or Undefined when no
		/// plugin matches.
		/// </summary>
		private static ProductBrand GetBrand(string product)
		{
			IProductPlugin plugin;
			if (App.Current.ProductPlugins.TryGetValue(product, out plugin))
			{
				return plugin.Brand;
			}
			return ProductBrand.Undefined;
		}

		/// <summary>
		/// Holds the most recently built context menu; each LaunchUrlSet call with stored links
		/// replaces it.
		/// </summary>
		private ContextMenu menu;

		/// <summary>
		/// Orders links by their ForProduct text with string CompareTo, so the order depends on the
		/// culture.
		/// </summary>
		static Comparison<BrileRoLink> cmp = (BrileRoLink a, BrileRoLink b) => {return a.ForProduct.CompareTo(b.ForProduct);};

		/// <summary>
		/// Pops up context menu of links and launches one after choosing from popup.
		/// </summary>
		/// <param name="link">Type of link to look up.</param>
		public void LaunchUrlSet(BrileRoLink.Key link)
		{
			try
			{
				using (var db = App.Current.Sdb.OpenDb())
				{
					// Loads every stored link whose key equals the clicked tile's link type.
					List<BrileRoLink> linkList = new List<BrileRoLink>
						(BrileRoLink.LookupList(db, new SqlWhere().And(BrileRoLinksTbl.Key_LTH, SqlWhere.Operator.Eq, (int)link)));
					if (linkList.Count > 0)
					{
						string sAll = "AllEnterpriseProducts_LT";
						string sAllSelsarex = "AllSelsarexProducts_LT";
						string Selsarex = "Selsarex";

						using (var ldb = App.Current.OpenDbLang(TranslationContext.Ui))
						{
							// The two "all products" labels come from the UI translation context,
							// while product names below are translated with the Sdb language
							// database.
							sAll = sAll.Translate(ldb);
							sAllSelsarex = sAllSelsarex.Translate(ldb);
						}

						using (var ldb = App.Current.Sdb.OpenDbLang())
						{
							foreach (var l in linkList)
							{
								l.ForProduct = l.ForProduct.Translate(ldb);
							}
						}

						menu = new ContextMenu();

						// Add the universal link.

						if (UiProperties.Current.IsUiProductDisplayed(ProductBrand.Enterprise))
						{
							menu.Items.Add(CreateMenuItem(sAll, CreateCedUrl(link, ""), OnMenuClick, ResourceClicked.CreateError(link, "")));
						}

						if (UiProperties.Current.IsUiProductDisplayed(ProductBrand.Selsarex))
						{
							menu.Items.Add(CreateMenuItem(sAllSelsarex, CreateCedUrl(link, Selsarex), OnMenuClick, ResourceClicked.CreateError(link, Selsarex)));
						}

						// Sorting happens after translation, so product entries appear in order of
						// their translated names.
						linkList.Sort(cmp);

						// Add the product specific links.

						foreach (var l in linkList)
						{
							if (UiProperties.Current.IsUiProductDisplayed((ProductBrand)l.Brand))
							{
								// For a knowledge-base search in a non-English UI, except the two
								// listed CED ids, the tag is the link itself; OnMenuClick then
								// opens the in-app search dialog instead of a URL.
								if (link == BrileRoLink.Key.SearchKb && App.Current.Iso != "en" && !l.CedId.Equals("DLP.0") && !l.CedId.Equals("VipAccessDesktop.0"))
								{
									menu.Items.Add(CreateMenuItem(l.ForProduct, CreateCedUrl(link, l.CedId), OnMenuClick, l, false));
								}
								else
								{
									menu.Items.Add(CreateMenuItem(l.ForProduct, CreateCedUrl(link, l.CedId), OnMenuClick, ResourceClicked.CreateError(link, l.CedId), false));
								}
							}
						}

						menu.IsOpen = true;
					}
					else
					{
						// With no stored links, the ping and the generic URL use an empty CED id,
						// the same target as the Enterprise "all products" entry.
						SendUiResourceActionPing(ResourceClicked.CreateError(link, string.Empty));
						new CedUrlClicked(CreateCedUrl(link, ""), Alvovio.Diag.Reporting.KbClickType.Help).Display();
					}
				}
			}
			catch
			{
				// Any failure while looking up, translating or building the menu ends in this
				// localized error box, and no menu is shown.
				LtMessageBox.Show("Ui2SupportResourceVM_ErrOpenLink_LT", null, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Create a CED URL string for the input parameters.
		/// </summary>
		/// <param name="link">The BrileRoLink key.</param>
		/// <param name="cedid">The CED id of the product.</param>
		/// <returns></returns>
		private string CreateCedUrl(BrileRoLink.Key link, string cedid)
		{
			// The URL carries the same resource string that the menu items use as their ping tag.
			return CED.UrlForCed("kbclick", ResourceClicked.CreateError(link, cedid));
		}

		/// <summary>
		/// Execute whatever happens from the context menu selection
		/// </summary>
		/// <param name="sender">Menu Item that was clicked.</param>
		/// <param name="e">Event arguments</param>
		private void OnMenuClick(object sender, RoutedEventArgs e)
		{
			// Tag is either a BrileRoLink (in-app search) or a ResourceClicked string; DataContext
			// holds the URL built by CreateCedUrl.
			if ((sender as MenuItem).Tag is BrileRoLink)
			{
				SendUiResourceActionPing(ResourceClicked.CreateError(((sender as MenuItem).Tag as BrileRoLink).WhichLink, string.Empty));
				new KbSearchVM(sender as MenuItem).ShowDialog();
			}
			else
			{
				SendUiResourceActionPing((sender as MenuItem).Tag.ToString());
				new CedUrlClicked((sender as MenuItem).DataContext.ToString(), Alvovio.Diag.Reporting.KbClickType.Help).Display();
			}
		}

		/// <summary>
		/// Sends ping with product shortname that had its kb link clicked.
		/// </summary>
		/// <param name="link"> parameter holding product shortname of kb link clicked.</param>
		internal static void SendUiResourceActionPing(string link)
		{
			try
			{
				// The segment after the first dot names the UiActivityType; if there is no such
				// segment or no matching item, the exception is reported and no ping is sent.
				string[] linkSplit = link.Split('.');

				Alvovio.Help.Reporting.UiActivityType activity = SdConvert.GetEnumItem<Alvovio.Help.Reporting.UiActivityType>(linkSplit[1]);
				string prod = string.Empty;
				// For custom scans that use shortnames you must get the full shortname following the dot.
				if (activity == Alvovio.Help.Reporting.UiActivityType.CustomScan || activity == Alvovio.Help.Reporting.UiActivityType.QuickScan)
				{
					// Only for custom and quick scans: two segments mean all products, otherwise
					// the third segment is the product short name.
					prod = linkSplit.Length == 2 ? "All" : linkSplit[2];
				}
				List<Alvovio.Help.Reporting.IProductReporting> prodList = GetReportingProduct(prod);
				Alvovio.Help.Pings.JsonPing.Send<Alvovio.Help.Reporting.UiActionResource>(
					new Alvovio.Help.Reporting.UiActionResource()
					{
						Activity = activity,
						Mode = Alvovio.Help.Reporting.UiModeType.Support,
						Products = prodList,
						Link = link
					});
			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
			}
		}

		private static List<Alvovio.Help.Reporting.IProductReporting> GetReportingProduct(string shortname)
		{
			using (var db = App.Current.Sdb.OpenDb())
			{
				// An unknown short name, including "All" or an empty one when not stored, gives an
				// empty product list, so the ping is still sent.
				SdProd sdProd = SdProd.Lookup(db, shortname);
				if (sdProd != null)
				{
					return new List<Alvovio.Help.Reporting.IProductReporting>() { new Alvovio.Diag.Product(sdProd) };
				}
			}
			return new List<Alvovio.Help.Reporting.IProductReporting>();
		}

		/// <summary>
		/// The URL goes into DataContext and the ping data into Tag, which is where OnMenuClick
		/// reads them; no caller here passes true, so no item is bold.
		/// </summary>
		private MenuItem CreateMenuItem(string name, object data, RoutedEventHandler eventfn, object resourceClickedTag, bool is_default = false)
		{
			var item = new MenuItem();
			item.Header = name;
			item.DataContext = data;
			item.Tag = resourceClickedTag;
			item.Click += eventfn;

			if(is_default)
			{
				item.FontWeight = FontWeights.Bold;
			}

			return item;
		}
	}

	[Localize]
	public class Ui2SupportActionVM : Ui2SupportResourceVM
	{
		public Ui2SupportActionVM(string text, string imageFile, string toolTip) :
			base(text, BrileRoLink.Key.OpenUpdateCase, imageFile, toolTip)
		{
		}

		/// <summary>
		/// Replaces the link menu with a scan options dialog limited to custom files.
		/// </summary>
		internal override void Clicked()
		{
			new ScanOptions2(ScanOptions2.Mode.CustomFilesOnly).ShowDialog();
		}
	}
}
