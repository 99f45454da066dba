#region

using System.IO;
using Microsoft.Win32;
using Alvovio.Diag.Tables;

#endregion

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Value type. A default instance has a null Path and a null InstanceName.
    /// </summary>
    public struct PathMap
    {
        /// <summary>
        /// Path from Alvovio Diagnostic Framework Root
        /// </summary>
        public string Path;

        /// <summary>
        /// Instance name as set in Instance table
        /// </summary>
        public string InstanceName;

        public PathMap(string path, string instancename=null)
        {
            Path = path;
            InstanceName = instancename;
        }

        public override string ToString()
        {
            // Prints only the path. The instance name is left out.
            return Path;
        }
    }
}
