namespace Alvovio.Diag.Ui
{
    using Alvovio.Diag.Framework.Win.SMR;

    /// <summary>
    /// A program the SPE scan found, as a list item: the combined item built from the program
    /// alone, which keeps the program for the remove, restore and undo actions.
    /// </summary>
    public class SpeSmrItem : CombinedSmrItem
    {
        public SpeSmrItem(SmrProgram program)
            : base(program)
        {
        }
    }
}
