using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Determines which file objects are displayed in Slim Doctor
    /// </summary>
    public abstract class ViewFiles : SdvView
    {
        #region Implementation
        public override object XmlObject
        {
            get { return this; }
        }

        public override string XmlAssembly
        {
            // Names the assembly that holds these view types when they are serialized.
            get { return "FileSystem.dll"; }
        }
        #endregion Implementation

        protected ViewFiles() : base() { }
    }
}
