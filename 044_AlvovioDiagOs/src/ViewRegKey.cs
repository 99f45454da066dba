using System.Windows.Markup;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Os
{
    /// <summary>
    /// View record for one key; ScRegKey sets RegPath to the expanded key before writing.
    /// </summary>
    public class ViewRegKey : SdvView
    {

        public string RegPath { get; set; }

        public override object XmlObject
        {
            get { return this; }
        }
        public override string XmlAssembly
        {
            get { return "Registry.dll"; }
        }
        public override string DisplayedBy
        {
            // '/SDV/ve:SdvData[ve:Data/ve:RegExp]//ve:SdvData[ve:Data/ve:RegExp]'
            get { return "SdvData.RegExp"; }
        }

        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ViewRegKey()
        {
            // the item we are recording, need to name it once
            // will be the same in all instances of this class, in one command
            Source = new ObjectName();
        }
    }
}
