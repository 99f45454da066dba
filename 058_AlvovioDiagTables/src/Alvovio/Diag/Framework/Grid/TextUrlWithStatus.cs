/*
 * Link-bearing text cell with an optional status. The display text is the status text, a space,
 * then the TextUrl text.
 */
using Alvovio.Diag.Framework;
#region


#endregion

namespace Alvovio.Diag.Framework.Grid
{
    public class TextUrlWithStatus : TextUrl
    {
        public StatusCell Status { get; set; }

        public TextUrlWithStatus(StatusCell status, string text)
            : base(text)
        {
            Status = status;
        }

        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            string text = base.GetCellText(local, sdb, translate);
            {
                // A null status leaves the TextUrl text unchanged.
                if (Status != null)
                    text = Status.GetCellText(local, sdb, translate) + " " + text;
            }
            return text;
        }
    }
}
