/*
 * Drives a window that builds a Word document in the background and then lets the user save or
 * edit it. When the view loads, CreateDoc runs on a background worker. It loads a document builder
 * from a library beside the executable and stores the builder's result. Progress reports feed
 * ProgressValue, and the completion handler either updates the message or reports the failure. The
 * save and edit commands read the stored result's file path, so they rely on creation having
 * finished. Cancel sets a flag before asking the worker to stop, and the completion handler checks
 * that flag first and closes the window.
 */
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help.Globals;
using Alvovio.Help.Factory;
using SdMessageBox = Alvovio.Diag.Ui.Net3.SdMessageBox;

namespace Alvovio.Diag.Ui.Net4
{
  public class CreateWordDocVM : WindowViewModel<CreateWordDoc>
  {
    #region Public Properties

    public bool IsProgressVisible { get; set; }

    private string _MessageStr;
    public string MessageStr
    {
      get
      {
        return _MessageStr;
      }
      set
      {
        _MessageStr = value;
        OnPropertyChanged("MessageStr");
      }
    }

    private string _Mesg;
    /// <summary>
    /// Why the document could not be made, shown above the message.
    /// </summary>
    public string Mesg
    {
      get
      {
        return _Mesg;
      }
      set
      {
        _Mesg = value;
        OnPropertyChanged("Mesg");
      }
    }

    private int _ProgressValue;
    public int ProgressValue
    {
      get { return _ProgressValue; }
      set
      {
        // Skipping equal values avoids a change notification for every repeated progress report.
        if (_ProgressValue == value)
        {
          return;
        }

        _ProgressValue = value;
        OnPropertyChanged("ProgressValue");
      }
    }

    #endregion

    #region Protected Methods

    protected override void OnLoaded()
    {
      // The returned worker is kept so CancelCmd can call CancelAsync on it.
      _Bw = SdBackgroundWorker.Do(CreateDoc, CreateDocCompleted, CreateDocProgressChanged);
    }

    #endregion

    #region Private Fields

    private bool _IsCanceled;
    private System.ComponentModel.BackgroundWorker _Bw;
    private PsWordDocResult _PsWordDocResult;
    private readonly ProactiveService _ProactiveService;

    #endregion

    #region Constructor

    public CreateWordDocVM(ProactiveService proactiveService)
    {
      _ProactiveService = proactiveService;

      IsProgressVisible = true;
      MessageStr = "Creating the Word Document...";
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Runs on the worker. If the library file is absent or the factory yields null,
    /// _PsWordDocResult stays null, and CreateDocCompleted reports that as an unknown error.
    /// </summary>
    private void CreateDoc(System.ComponentModel.BackgroundWorker bw)
    {
      var dllPath = Path.Combine(BrileRoProperties.Current.ExecutionDir, "SharedUi4.dll");

      // Case in which the library holding the Word document builder is not found
      if (!File.Exists(dllPath))
      {
        return;
      }

      var ipsWordDoc = ObjectFactory.CreateFromFile<IPsWordDoc<PsWordDocResult>>(dllPath, "Alvovio.Diag.Ui.Net4.WordDoc");
      if (ipsWordDoc != null)
      {
        // The worker is passed along to the builder together with the service it reads from.
        _PsWordDocResult = ipsWordDoc.Create(_ProactiveService, bw);
      }
    }

    private void CreateDocCompleted()
    {
      // The flag is checked before the result, so a canceled run closes the window instead of
      // showing an error for an unfinished document.
      if (_IsCanceled)
      {
        CloseWindow();
        return;
      }

      // On failure the progress area stays visible, and the reason goes both to Mesg and to a
      // message box.
      if (_PsWordDocResult == null || _PsWordDocResult.Status != PsResult.StatusType.PASS)
      {
        string status = _PsWordDocResult == null ? "An unknown error occured while trying to create the Word document." : _PsWordDocResult.Mesg;
        Mesg = status;
        SdMessageBox.Show(status);
        return;
      }

      IsProgressVisible = false;
      // The IsProgressVisible setter raises no notification, so it is raised here by hand.
      OnPropertyChanged("IsProgressVisible");

      MessageStr = "The Word document has been created.";
    }

    private void CreateDocProgressChanged(System.ComponentModel.ProgressChangedEventArgs eventArgs)
    {
      ProgressValue = eventArgs.ProgressPercentage;
    }

    #endregion

    #region Save Command

    public ICommand SaveCmd
    {
      get
      {
        return new RelayCommand(o =>
        {
          var sfd = CreateSaveFileDialog();

          var result = sfd.ShowDialog();
          // ShowDialog returns null or false when the dialog is dismissed, so only a confirmed
          // choice copies the file.
          if ((result.GetValueOrDefault()) && (result.HasValue))
          {
            if (CopyFile(sfd.FileName))
            {
              Process.LaunchFileOrURL(sfd.FileName, SystemView.Normal);
            }

            // After a confirmed choice the window closes even when the copy failed, since the
            // error has already been shown.
            CloseWindow();
          }
        });
      }
    }

    private static SaveFileDialog CreateSaveFileDialog()
    {
      return new SaveFileDialog
      {
        DefaultExt = ".docx",
        CheckPathExists = true,
        RestoreDirectory = true,
        Filter = "(*.docx)|*.docx"
      };
    }

    private bool CopyFile(string file)
    {
      try
      {
        // The copy overwrites the chosen target. Any exception is shown to the user and returned
        // as false, so the file is not launched.
        File.Copy(_PsWordDocResult.File, file, true);
        return true;
      }
      catch (System.Exception)
      {
        SdMessageBox.Show("An error occured while trying to copy the file.");

        return false;
      }
    }

    #endregion

    #region Edit Command

    /// <summary>
    /// Opens the document made, in its temporary folder, in the program that edits it.
    /// </summary>
    public ICommand EditWordCmd
    {
      get
      {
        return new RelayCommand(o => Process.LaunchFileOrURL(_PsWordDocResult.File, SystemView.Normal));
      }
    }

    #endregion

    #region Cancel Command

    public ICommand CancelCmd
    {
      get
      {
        return new RelayCommand(o =>
          {
            // The flag is set before CancelAsync so the completion handler sees it whenever it
            // runs.
            _IsCanceled = true;
            MessageStr = "Canceling the Word Document creation...";
            _Bw.CancelAsync();
          });
      }
    }

    #endregion
  }
}
