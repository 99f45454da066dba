/*
 * A section that, on its first Loaded event, opens the database, adds a paragraph for the registry
 * key named by Key in View, and passes the key object that paragraph resolved to AddRegValues. The
 * base AddRegValues adds a TableRegValues limited to Values, or nothing when the key is null;
 * subclasses override it to change the table.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;

using Alvovio.Help;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework
{
    public class RegKey : Section
    {
        public string Key { get; set; }
        public SystemView View { get; set; }

        public List<string> Values { get; set; }

        public RegKey() : base()
        {
            this.Values = new List<string>();
            Loaded += new RoutedEventHandler(RegKey_Loaded);
        }

        void RegKey_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= RegKey_Loaded;

            using (Db d = App.Current.Sdb.OpenDb())
            {
                AddRegValues(DisplayRegKey(d));
            }
        }

        protected Alvovio.Diag.Os.StRegKey DisplayRegKey(Db db)
        {
            ParagraphRegKey p = new ParagraphRegKey(db, this.Key, this.View);
            this.Blocks.Add(p);

            return p.RegKey;
        }

        protected virtual void AddRegValues(Alvovio.Diag.Os.StRegKey regKey)
        {
            if(regKey != null)
            {
                this.Blocks.Add(new TableRegValues(regKey, this.Values));
            }
        }

    }
}
