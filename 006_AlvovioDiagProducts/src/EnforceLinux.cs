/*
 * Linux flavour of the Enforce product plugin: during collection it maps the log location under
 * "Enforce.LogPath", and it reports the database as present when the /opt/oracle directory exists.
 */
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
	public class EnforceLinux : ServerLinux<Enforce>, IEnforceProduct
	{
		public EnforceLinux(Enforce productWrite) : base(productWrite) { }

		public bool IsEnforceDbPresentFromOs
		{
			get
			{
				// Any exception while checking the directory is reported as absent rather than
				// thrown; IsOracleDataSaved returns this same result.
				try
				{
					return Directory.Exists("/opt/oracle");
				}
				catch
				{
					return false;
				}
			}
		}

		public void EnableUiMenus() { }

		public void OnCollectProduct() { ProductWrite.MapDir(SystemView.LocalSystem, LogLocation, "Enforce.LogPath"); }

		public IAdvancedScanOptionsUi OnCreateAdvancedScanOptionsUi() { return null; }

		public void OnInitUiExtForNet2() { }

		public bool IsOracleDataSaved() { return IsEnforceDbPresentFromOs; }

		public void OnDisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories) { }
	}
}
