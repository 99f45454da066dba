/*
 * Abstract base for IIS collectors: it keeps the database the collected rows go to and a
 * string-keyed IISDir tree, and makes subclasses enumerate one website or all of them.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public abstract class IIISCollector
    {
        protected Db Database;

        public abstract void EnumerateWebsite(string adsiPath);
        public abstract void EnumerateAllWebsites();

        public Dictionary<string, IISDir> IISTree { get; set; }

        public IIISCollector(Db db)
        {
            Database = db;
            // A null database throws here, so subclasses can use Database without checking it.
            if (Database == null)
                throw new System.ArgumentNullException("cmd.Db");
            IISTree = new Dictionary<string, IISDir>();
        }
    }
}
