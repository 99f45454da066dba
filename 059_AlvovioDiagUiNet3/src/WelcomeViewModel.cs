/*
 * Runs the wizard's first page, which greets the user and shows text keys for the intro and for
 * the no-supported-products message. Next stays disabled when no products are installed. When Next
 * is pressed, the expand-all scan category is passed to the UI extensions. On the pass after a
 * reboot, the Loaded handler may start a toast helper program and then moves to the next page
 * without waiting for the user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class WelcomeViewModel : WizPageViewModel <Welcome>
    {
        public override bool IsBackEnabled
        {
            get
            {
                return false;
            }
        }

        public override string DisplayName
        {
            get
            {
                return LtStringEx.Translate
                (
                    "WelcomeViewModel_DisplayName_LT"
                );
            }
        }

        public override string Title
        {
            get
            {
                // The product name is put into the translated title text.
                return LtString.Format
                (
                    "WelcomeViewModel_Title_LT", 
                    "Alvovio Help"
                );
            }
        }
    
        /// <summary>
        /// Both properties are given resource keys by the constructor, which converts plain strings
        /// to LtString.
        /// </summary>
        public LtString WelcomeVarIntro      { get; set; }
        public LtString WelcomeVarNoSupProds { get; set; }       

        public override SdScrollBarVisibility HorizontalScrollBar
        {
            get
            {
                return SdScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// Read live from the installed product list each time, so the constructor's check sees the
        /// count at the moment the page is made.
        /// </summary>
        public int ProductCount
        {
            get
            {
                return AppUi.Current.InstalledProductList.Count;
            }
        }

        private bool _IsNextEnabled = true;
        public override bool IsNextEnabled
        {
            get
            {
                return _IsNextEnabled;
            }
        }

        public override bool IsNextPageOk
        {
            get
            {
                // Propagate the expand all settings.
                var uiProductScans = new UiProductScans ();
                uiProductScans.AddToChecked ( ProdScan.CategoryType.ExpandAll );
                AppUi.Current.OnDisplayUiExt ( UiProperties.UiDotNetType.Dotnet4, uiProductScans );
                return true;
            }
        }

        internal WelcomeViewModel()
        {
            this.Loaded += WelcomeViewModel_Loaded;

            if ( ProductCount == 0 )
            {
                _IsNextEnabled = false;
            }
			
            WelcomeVarIntro       = "WelcomeViewModel_WelcomeVarIntro_LT";
            WelcomeVarNoSupProds  = "WelcomeViewModel_WelcomeVarNoSupProds_LT";
        }

        private void WelcomeViewModel_Loaded ( object sender, object eventArgs )
        {
            if ( AppUi.Current.RebootState == AppUi.RebootType.DiagAfter )
            {
                // If we are in a reboot scenario, do nto show the user the
                // welcome screen, just display the Auto present screen and go from there.
                if (( System.Environment.OSVersion.Version.Major > 6 )
                    || (   ( System.Environment.OSVersion.Version.Major == 6 ) 
                         && ( System.Environment.OSVersion.Version.Minor >= 2 )))
                {   
                    // The helper starts only on x64, so the ternary inside always picks the x64
                    // file name.
                    if ( App.Current.Architecture == SdOs.OsArchitecture.x64)
                    {
                        string fileName = App.Current.Architecture == SdOs.OsArchitecture.x64 
                                        ? "ToastUi45x64.exe" : "ToastUi45x86.exe";
                        LaunchToastUi ( fileName );
                    }
                }
                Wiz.NextButton ();
            }
        }

        private void LaunchToastUi ( string file )
        {
            try
            {
                // The helper is started from the execution directory. It gets the whole command
                // line of this process and the current working directory.
                ProcessStartInfo startInfo = new ProcessStartInfo
                                             (
                                                    Path.Combine ( App.Current.ExecutionDir, file )
                                             );
                startInfo.Arguments         = Environment.CommandLine;
                startInfo.WorkingDirectory  = Directory.GetCurrentDirectory ();
                Process process = Process.Start ( startInfo );
                try
                {
                    // Waits at most one second for the helper to exit, then goes on whether it has
                    // exited or not. Errors from starting it or waiting on it are caught and
                    // ignored, so the wizard still moves on.
                    process.WaitForExit ( 1000 );
                }
                catch ( Exception )
                {
                }
            }
            catch ( Exception )
            {
            }
        }
    }
}
