using System;
using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;

using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Os
{
    // ScRegKey --> ScRegKeyPermission
    public class ScRegKeyPerm : ScriptItem
    {
        /// <summary>
        /// o.k. registry path of interest
        /// </summary>
        public string Key { get; set; } // 1), F / required
        /// <summary>
        /// probably obsolete
        /// </summary>
        public List<string> ExpandedPaths { get; set; } // 2), G
        /// <summary>
        /// MISNOMER this should be a CollectType object not CollectType of ScRegKey
        /// </summary>
        public ScRegKey.CollectType Collect { get; set; } // 3), E
        /// <summary>
        /// optional registry expansion
        /// </summary>
        public ExpandBy ExpandBy { get; set; } // 4), G
        // implicit to ScRegKeyPermission Command
        public SystemView SystemView { get; set; } // 5), E
        /// <summary>
        /// SystemVariable means both views; permissions are read once per view with the same
        /// collect type.
        /// </summary>
        internal void CollectKey(RegistryCollector reg)
        {
            if (SystemView == SystemView.SystemVariable)
            {
                CollectKeyPerm(reg, SystemView.Native, Collect);
                CollectKeyPerm(reg, SystemView.Wow6432Node, Collect);
            }
            else
            {
                CollectKeyPerm(reg, SystemView, Collect);
            }
        }

        private void CollectKeyPerm(RegistryCollector reg, SystemView view, ScRegKey.CollectType collectType)
        {
            try
            {
                // The key may expand to several paths with % wildcards; a null result collects
                // nothing.
                List<string> keyPaths = Expand.ValueSet(reg.Db, ExpandBy, Key, "%", "%");
                if ( keyPaths != null )
                {
                    foreach (string p in keyPaths)
                        reg.CollectKeyPermissions(p, view, collectType);
                }
            }
            catch (System.Exception)
            {
            }
        }
    } // end class ScRegKeyPerm 
}
