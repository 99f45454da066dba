namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The Help menu's feedback: the was-this-helpful dialog on the tool, which the user opened
    /// and so may cancel.
    /// </summary>
    public class FeedbackViewModel : HowHelpfulVM
    {
        public FeedbackViewModel()
        {
            IsCancelAllowed = true;
        }
    }
}
