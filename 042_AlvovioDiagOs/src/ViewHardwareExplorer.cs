/*
 * Declares a view that returns itself as its XML object, names Os.dll as its assembly and names
 * "SdvData.DeviceExp" as its display.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class ViewHardwareExplorer : SdvView
    {
        public override object XmlObject
        {
            get { return this; }
        }

        public override string XmlAssembly
        {
            get { return "Os.dll"; }
        }

        public override string DisplayedBy
        {
            get { return "SdvData.DeviceExp"; }
        }

        public ViewHardwareExplorer()
        {
            Source = new ObjectName();    
        }
    }
}
