using System;
using System.Xml.Serialization;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A script is responsible for collecting the As-Found local files that will be stored in the bundle
    /// by the Dcm Processor when this script object is finally sent back to the SymDiag server.  The intent
    /// of this interface is that the collect time possible executable and is converted to text and 
    /// stored as a script-temporary file which will not be executed by the Dcm Processor.  We want users
    /// to decide if they want to repair the possible executable issue or manually fix after viewing the
    /// possible executable converted to text form.  
    /// </summary>
    public interface ICollectSdTempFile
    {
        /// <summary>
        /// Controls whether executables are collected; per the summary, they are stored as text
        /// temp files.
        /// </summary>
        bool AllowExecutables { get; set; }
        /// <summary>
        /// Returns a long, likely a row id, for the archived file.
        /// </summary>
        long Archive(String file);
    }
}
