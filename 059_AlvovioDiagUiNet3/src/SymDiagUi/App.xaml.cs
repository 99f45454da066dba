using System.Windows;
using Alvovio.Diag.Ui;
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

        public App()
        {
            _Startup = new DalreLinStartup(this);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
#if SYMDIAGUI3
            _Startup.AppStartup(sender, e, UiDotNet.DotNet3);
#else
            _Startup.AppStartup(sender, e, UiDotNet.DotNet4);
#endif
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _Startup.OnExit(e);
        }
    }
}
