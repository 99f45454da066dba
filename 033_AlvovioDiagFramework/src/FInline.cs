/*
 * Abstract inline element whose subclasses supply their text from a Db instance.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Markup;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Framework
{
    public abstract class FInline : Inline
    {
        public abstract string GetText(Db db);

    }
}
