/*
 * Builds one debug-options UI for each checked product with a plugin that supplies one, and loads
 * it from that product's current settings. OkCmd accepts and closes the dialog. SaveTo then copies
 * each UI's settings onto every product whose short name it claims.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	internal class AdvDebugOptsVM : WindowViewModel<AdvDebugOpts>
	{
		private List<IAdvancedDebugOptionsUi> _ProductOptions = new List<IAdvancedDebugOptionsUi>();

		public List<IAdvancedDebugOptionsUi> ProductOptions
		{
			get { return _ProductOptions; }
		}

		public string WindowTitle
		{
			get { return UiNames.ThisApp; }
		}

		public AdvDebugOptsVM(IEnumerable<ProductItem> products)
		{
			foreach (var p in products)
			{
				if (p.IsChecked == true && p.Plugin != null)
				{
					var opts = p.Plugin.CreateAdvancedDebugOptionsUi();
					if (opts != null)
					{
						opts.LoadFrom(p.EnabledDebugSettings);
						ProductOptions.Add(opts);
					}
				}
			}
		}

		public void SaveTo(IEnumerable<ProductItem> products)
		{
			foreach (var pd in ProductOptions)
			{
				foreach (var p in products)
				{
					// If several option UIs claim the same short name, the one later in
					// ProductOptions wins.
					if (pd.IsForProduct(p.ShortName))
						p.EnabledDebugSettings = pd.DebugSettings;
				}
			}
		}

		public ICommand OkCmd
		{
			get
			{
				return new RelayCommand(o =>
				                        	{
				                        		View.DialogResult = true;
				                        		Close(this);
				                        	});
			}
		}
	}
}
