using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// This provides a collection of file objects to be collected - a logical order, but not collection order
    /// </summary>
    public abstract class ViewFileList : ViewFiles
    {
        public ViewFileList() : base() 
        {
            // Starts with an empty list, so a view never holds a null Groups.
            Groups = new List<string>();
        }

        /// <summary> Collect these groups only as specified by a file expectation</summary>
        public List<String> Groups { get; set; }
    }

    /// <summary>
    /// Determines which file objects are displayed in Slim Doctor
    /// </summary>
    public class ViewBinaryFileList : ViewFileList
    {
        public FormatType        Format      { get; set; }

        // overrides SdvView
        public override string           DisplayedBy { get { return "SdvData.BinaryFileList"; } }

        /// <summary>
        /// Source starts as an empty ObjectName rather than null.
        /// </summary>
        public ViewBinaryFileList() : base() { Source = new ObjectName(); }
    }
}
