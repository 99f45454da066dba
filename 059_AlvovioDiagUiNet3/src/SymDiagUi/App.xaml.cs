using System.Windows;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace SymDiagUi
{
    /// <summary>
    /// The diagnostic UI program (SymDiagUi4.exe, and SymDiagUi3.exe for .NET 3.5, the names the
    /// launcher starts): DalreLinStartup does its start-up, its run modes and its exit.
    /// </summary>
    public partial class App : Application
    {
        private readonly DalreLinStartup _Startup;
        private bool _DllsValid = true;

        public App()
        {
            _Startup = new DalreLinStartup(this);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // As AutofixUi3's App: the DLLs are verified first; a failure is shown and the program
            // ends without its start, and its exit releases nothing.
            try
            {
                DllVerify.VerifyAll();
            }
            catch (DllVerifyException ex)
            {
                _DllsValid = false;
                Alvovio.Diag.Ui.Net3.SdMessageBox.Show(ex.GetAlertString());
                Shutdown();
                return;
            }
#if SYMDIAGUI3
            _Startup.AppStartup(sender, e, UiDotNet.DotNet3);
#else
            _Startup.AppStartup(sender, e, UiDotNet.DotNet4);
#endif
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_DllsValid)
                _Startup.OnExit(e);
        }
    }
}
