using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Os
{
    /// <summary>
    /// View record listing keys and values selected by Groups.
    /// </summary>
    public class ViewRegKeyList : SdvView
    {
        // dervies from  SdvView
        // needs all of the things we guessed in case SdvView object wasn't set

        /// <summary>
        /// Required
        /// What Groups to associate with this entry, order of application not defined
        /// in Windows Platform
        /// </summary>
        public List<string> Groups { get; set; } // 1), D / required - array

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
            // '/SDV/ve:SdvData[ve:Data/ve:RegKeyValueList]//ve:SdvData[ve:Data/ve:RegLDValueList]'
            get { return "SdvData.RegKeyValueList"; }
        }


        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ViewRegKeyList()
        {
            // Groups starts empty so XAML can add items; it is required, and an empty list selects
            // no group.
            Groups = new List<string>();
            
            // the item we are recording, need to name it once
            // will be the same in all instances of this class in one command
            Source = new ObjectName();
        }
    }
}
