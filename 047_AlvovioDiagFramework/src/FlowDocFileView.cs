/*
 * Names a flow document file; it shares FlowDocView's display name and is serialized through
 * FlowDocFileSerialize.
 */
namespace Alvovio.Diag.Framework
{

	public class FlowDocFileView : SdvView
	{
		public override string DisplayedBy 
		{
			get { return "SdvData.FlowDoc"; }
		}

		public string FileName { get; set; }
		public override object XmlObject 
		{
			get { return new FlowDocFileSerialize(this); }
		}

		public override string XmlAssembly 
		{
			get { return "ScriptEngine.dll"; }
		}
}
}
