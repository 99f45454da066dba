using System;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

// ReSharper disable once CheckNamespace
namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Page View Model for any Proactive Service
    /// </summary>
    public class PsNavBarPage : NavBarPage
    {
        public PsNavBarPage(ProactiveService proactiveService, IPsWordDoc iPsWordDoc)
        {
            Name = proactiveService.UiTabTitle;
            // Any failure while building the tab is swallowed, so the page keeps its name but
            // PageContent stays null.
            try
            {
                PageContent = new ProactiveServiceTabVm(proactiveService, iPsWordDoc).View;
            }
            catch (Exception)
            {
            }
        }
    }
}
