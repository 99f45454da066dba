/*
 * A view pointing at a flow document, picked either by its database row id or by its name.
 * SdvView.Write stores it, with XmlObject handing over a FlowDocSerialize copy of both fields.
 */
namespace Alvovio.Diag.Framework
{
	public class FlowDocView : SdvView
	{
        public override string DisplayedBy {
            get { return "SdvData.FlowDoc"; }
        }

        public long RowId { get; set; }
        public string Name { get; set; }

        public override object XmlObject
        {
			get { return new FlowDocSerialize(this); }
        }
        public override string XmlAssembly {
            get { return "ScriptEngine.dll"; }
        }

        /// <summary>
        /// Both public source/path constructors chain here, so the field they don't set stays 0 or
        /// empty.
        /// </summary>
        private FlowDocView(ObjectName source, string path) : base(source, path)
        {
            this.RowId    = 0;
            this.Name     = string.Empty;
        }

        public FlowDocView(ObjectName source, string path, long rowId) :
			this(source, path)
        {
            this.RowId	= rowId;
        }
        public FlowDocView(ObjectName source, string path, string name) :
			this(source, path)
        {
            this.Name      = name;
        }

        /// <summary>
        /// With no arguments, SdvView's parameterless constructor supplies the default profile and
        /// an empty source.
        /// </summary>
        public FlowDocView()
        {
            this.RowId    = 0;
            this.Name     = string.Empty;
        }


    }
}
