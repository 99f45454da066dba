/*
 * Creates and caches directory rows for IIS configuration paths, making sure every ancestor exists
 * first so that each row can carry its parent's RowId. Paths are normalized to forward slashes and
 * cached case-insensitively in the collector's IISTree.
 */
using System;
using System.IO;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class IISDir : Alvovio.Diag.Tables.IISDir
    {
        internal IISDir(Db db, long parentId, string path)
        {
            ParentId = parentId;
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            Write(db);
        }

        internal IISDir(IIISCollector iISCollector, Db db, long parentId, string path) :
            this(db, parentId, path)
        {
            iISCollector.IISTree.Add(path.ToLower(), this);
        }

        internal static IISDir GetIISDir(IIISCollector iISCollector, Alvovio.Diag.Framework.Db db, string path)
        {
            string p = path.Replace("\\", "/");

            // special, let's cache the directories.
            IISDir dir = null;
            if (iISCollector.IISTree.TryGetValue(p.ToLower(), out dir))
            {
                return dir;
            }

            // On Windows, Path.GetDirectoryName returns the parent with backslashes, which the
            // recursive call converts back to slashes. A one-segment path such as "MACHINE" has no
            // parent and gets ParentId 0.
            string parentPath = System.IO.Path.GetDirectoryName(p);
            if (string.IsNullOrEmpty(parentPath)) // we are at the top
            {
                return new IISDir(iISCollector, db, 0, p);
            }
            else
            {
                return new IISDir(iISCollector, db, IISDir.GetIISDir(iISCollector, db, parentPath).RowId, p);
            }
        }

    }

}
