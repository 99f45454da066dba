/*
 * Linux flavour of the Detection product plugin: during collection it registers the base class's
 * log location under the "Detection.LogPath" key for the local system, and it adds no advanced
 * scan options UI and no extra UI.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
	public class DetectionLinux : ServerLinux<Detection>, IDetectionProduct
	{
		public DetectionLinux(Detection productWrite) : base(productWrite) { }
		public void OnCollectProduct() { ProductWrite.MapDir(SystemView.LocalSystem, LogLocation, "Detection.LogPath"); }
		public Alvovio.Help.IAdvancedScanOptionsUi OnCreateAdvancedScanOptionsUi() { return null; }
		public void OnDisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories) { }
	}
}
