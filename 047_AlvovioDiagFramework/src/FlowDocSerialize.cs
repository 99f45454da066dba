/*
 * Copy of a FlowDocView's row id and name, built for XML serialization of the view.
 */
namespace Alvovio.Diag.Framework
{
	public class FlowDocSerialize
	{
		public long RowId { get; set; }
		public string Name { get; set; }
		
		public FlowDocSerialize()
		{
			//Needed for serialization
		}
		
		public FlowDocSerialize(FlowDocView flowDocView)
		{
			this.RowId	= flowDocView.RowId;
			this.Name 	= flowDocView.Name;
		}
	}
}
