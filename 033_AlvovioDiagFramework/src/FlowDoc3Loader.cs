/*
 * Loads a stored flow document by name from the current user database and converts its saved XAML
 * into a FlowDocument, with no template parsing or build step.
 */
using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Markup;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public sealed class FlowDoc3Loader : FlowDoc3
    {
        private readonly string _Name;
        public FlowDoc3Loader(string name)
        {
            _Name = name;
        }

        public FlowDocument Load()
        {
            // Load returns whatever Convert produced, which is null when the stored XAML cannot be
            // read.
            CreateDoc();
            return FlowDocument;
        }

        public override void CreateDoc()
        {
            using (Db _db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
            {
                // If the lookup returns null, the Doc access on the next line throws and Load does
                // not catch it.
                FlowDocDb = Tables.FlowDoc.Lookup(_db, _Name);
                FlowDocument = Convert(FlowDocDb.Doc);
            }
        }

    }

}
