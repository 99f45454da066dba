/*
 * Declares one member, CloseDialog, for UI types to implement.
 */
namespace Alvovio.Diag.Ui
{
    public interface IOpenReportFileUi
    {
        void CloseDialog();
    }
}
