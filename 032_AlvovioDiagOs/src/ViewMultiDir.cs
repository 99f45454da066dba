using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Determines which file objects are displayed in Slim Doctor
    /// </summary>
    public class ViewMultiDir : ViewFiles
    {
        public List<string> Groups {get; set;}
        public bool FilterFilesByGroup {get; set;}
        public bool FilterSubdirsByGroup {get; set;}

        // overrides SdvView
        public override string       DisplayedBy { get { return "SdvData.FileExp"; } }

        public ViewMultiDir() : base() 
        { 
            Source = new ObjectName(); 
            // Starts with an empty list, so the group filters never see null.
            Groups = new List<string>();
        }
    }
}
