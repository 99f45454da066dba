/*
 * Text cell with an optional status whose translated text goes first, followed by a space.
 */
using Alvovio.Diag.Framework;
#region


#endregion

namespace Alvovio.Diag.Framework.Grid
{
    public class TextWithStatus : TextCell
    {
        public StatusCell Status { get; set; }

        public TextWithStatus(StatusCell status, string text)
            : base(text)
        {
            Status = status;
        }

        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            // With no ShText the text is "", so a status alone yields its text plus a trailing
            // space.
            string text = ShText != null ? translate.TranslateString(ShText.Text, sdb) : "";

            if (Status != null)
                text = Status.GetCellText(local, sdb, translate) + " " + text;

            return text;
        }
    }
}
