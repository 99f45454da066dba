/*
 * Hosts the threat analysis report page, registering its menu button and picking which content to
 * show. Update chooses by ThreatScanSettings.Current.WasRepDbAvailable: the full report view when
 * the reputation database was available, otherwise the no-reputation view. That view holds this
 * object so it can call Update after it completes the report.
 */
#pragma warning disable 1591 //Ignores warnings for missing xml comments.

using System;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    class ThreatAnalysisReportMenuArgs : EventArgs { }
    [Localize]
    public class ThreatAnalysisReportVM : UserControlViewModel<ThreatAnalysisReport>
    {
        public ThreatAnalysisReportVM()
        {
            new MenuButton<ThreatAnalysisReportMenuArgs>(this, 3, AppUi.Button.ThreatAnalysisReport, "/SharedUi3;component/Images/Reports_reflective_24.png", "/SharedUi3;component/Images/Reports_reflective_24_gray.png");
            Init();
        }

        private void Init()
        {
            Update();
        }

        /// <summary>
        /// An existing complete view is refreshed in place rather than rebuilt. The no-reputation
        /// view is only created when it is not already shown, because its constructor starts a new
        /// status test.
        /// </summary>
        internal void Update()
        {
            if (ThreatScanSettings.Current.WasRepDbAvailable)
            {
                if (View.Content is ThreatAnalysisReportComplete)
                {
                    (View.Content as ThreatAnalysisReportComplete).Update();
                }
                else
                {
                    View.Content = new ThreatAnalysisReportCompleteVM().View;
                }
            }
            else
            {
                if (!(View.Content is ThreatAnalysisReportNoRep))
                {
                    View.Content = new ThreatAnalysisReportNoRepVM(this).View;
                }
            }
        }
    }
}
