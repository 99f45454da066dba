/*
 * Holds one two-column report line whose cells are LtString values; both cells are translated into
 * the same language together, and the line can be written to a clipboard buffer as label and
 * value.
 */
using System.Text;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Windows;



namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class LineModel : NotifyPropertyChanged
    {
        public LtString Col0 { get; set; }

        [LocalizeFromCollected]
        public LtString Col1 { get; set; }

        public LineModel(string col0, string col1)
        {
            Col0 = new LtString(col0);
            Col1 = new LtString(col1);
        }

        public void SetTranslation(string isoLang, DbLang dbLang)
        {
            Col0.SetTranslation(isoLang, dbLang);
            Col1.SetTranslation(isoLang, dbLang);
        }

        public void CopyToClipboard(StringBuilder clipBoardData)
        {
            // Appends one line per model as "Col0: Col1", for example "Version: 3"; callers
            // collect many lines in the same builder.
            clipBoardData.AppendLine(Col0.Text + ": " + Col1.Text);
        }

    }
}
