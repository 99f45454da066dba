/*
 * View model for the upload-completed dialog. It holds localized label keys and the file location.
 */
using Alvovio.Diag.Framework;
namespace Alvovio.Diag.Ui.Net3
{
  [Language.Localize]
  class UploadCompletedViewModel : WindowViewModel<UploadCompleted>
  {
    public LtString UploadedStr { get; set; }
    public LtString FileLocStr { get; set; }
    public LtString OkStr { get; set; }
    public string Location { get; set; }

    internal UploadCompletedViewModel(UploadCompleted dialog) : base(dialog)
    {
      UploadedStr = "FileUploaded_LT";
      FileLocStr = "ReportFileLoc_LT";
      OkStr = "Ok_LT";
    }

    internal static void ShowDialog(string location)
    {
      // The nested initializer sets Location on the existing ViewModel, so DataContext must
      // already hold one once the constructor finishes.
      new UploadCompleted { ViewModel = { Location = location } }.ShowDialog();
    }
  }
}
