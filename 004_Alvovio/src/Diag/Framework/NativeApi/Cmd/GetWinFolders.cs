using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// The Windows special folders, named as Environment.SpecialFolder names them, read in the NativeApi host
    /// so that a 32-bit caller gets the folders of the native (64-bit) view.
    /// </summary>
    public class GetWinFolders : NativeApiCmd
    {
        [Serializable]
        public class WinFolderInfo
        {
            public string Name { get; set; }
            public string Path { get; set; }
        }

        /// <summary>Each special folder that has a path on this system, once per name.</summary>
        protected override object Execute(object parameter)
        {
            var list = new List<WinFolderInfo>();
            var seen = new HashSet<string>();
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string name = folder.ToString();
                string path = Environment.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(path) && seen.Add(name))
                    list.Add(new WinFolderInfo { Name = name, Path = path });
            }
            return list;
        }
    }
}
