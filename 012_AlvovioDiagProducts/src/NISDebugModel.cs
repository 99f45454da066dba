/*
 * Debug model labelled with the current product's short name; the copy constructor lets Clone
 * duplicate it.
 */
namespace Alvovio.Diag.Products
{
	public class NISDebugModel : SelsarexDebugModel
	{		
		public NISDebugModel() : base (EPMP.CurrentProductSettings.Prod_ShortName) { }
		public NISDebugModel (NISDebugModel that) : base (that) {}
		public override Help.DebugModel Clone()
		{
			return new NISDebugModel (this);
		}
	}
}
