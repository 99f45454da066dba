namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View model of the PowerEraser page; the scan list in the view makes its own view model.
    /// </summary>
    public class SPEViewModel : UserControlViewModel<SPE>
    {
    }
}
