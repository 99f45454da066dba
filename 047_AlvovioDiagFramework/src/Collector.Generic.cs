using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Collector lists the complete file system and/or the complete registration, no filtering is done.
    /// 
    /// Collector is used to update a table which is used by the SDE to create the FileExplorerDoc or the RegExplorerDoc.  Each row of a
    /// collector table is a file or folder.
    /// 
    /// Attributes which make it possible for SDE to display specific data is written by Data Formatters.
    /// </summary>
    [ContentProperty("Items")]
    public abstract class Collector<TItem> : Collector where TItem : ScriptItem
    {
        /// <summary>
        /// Item elements written in XAML land here through the ContentProperty attribute.
        /// </summary>
        public List<TItem> Items { get; set; }

        public Collector() : base()
        {
            // Begins empty and never null, so XAML content can be added without a null check.
            this.Items = new List<TItem>();
        }

    }
    /// <summary>
    /// Collector lists the complete file system and/or the complete registration, no filtering is done.
    ///
    /// Collector is used to update a table which is used by the SDE to create the FileExplorerDoc or the RegExplorerDoc.  Each row of a
    /// collector table is a file or folder.
    ///
    /// Attributes which make it possible for SDE to display specific data is written by Data Formatters.
    /// </summary>
    public abstract class Collector<TItem, TView> : Collector<TItem> where TItem : ScriptItem
                                                                     where TView : SdvView
    {
        public List<TView> Views { get; set; }

        public Collector()
            : base()
        {
            // Begins empty, so WriteViews writes nothing until views are added.
            Views = new List<TView>();
        }

        /// <summary>
        /// Writes each view to this command's Db in list order; an empty list writes nothing.
        /// </summary>
        protected virtual void WriteViews()
        {
            foreach (var view in Views)
            {
                view.Write(Db);
            }
        }
    }
}
