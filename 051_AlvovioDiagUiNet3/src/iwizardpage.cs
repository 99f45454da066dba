/*
 * A wizard page exposes its control, step and ordinal, flags that drive the navigation buttons,
 * extra buttons, and confirm hooks for navigating, cancelling and exiting.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Through ISelectable a page also carries IsSelected and the Selected and Deselected events.
    /// </summary>
    public interface IWizardPage : IPropertyChanged, INotifyPropertyChanged, IOnPropertyChanged, ISelectable
    {
        object Control { get; }
        WizardStep Step { get; set; }

        int Ordinal { get; set; }

        bool IsBackAllowed { get; }
        bool IsNextAllowed { get; }
        bool IsNextEnabled { get; }
        bool IsCancelShown { get; }
        bool IsRebootShown { get; }
        bool IsVisible { get; }

        string NextButtonLabel { get; }

        IEnumerable<ButtonItem> AddButtons { get; }

        bool ConfirmNavigateTo();
        bool ConfirmNavigateFrom();
        void OnNavigationCanceled();
        bool ConfirmCancel();
        bool ConfirmExit();

        void Hide();
        void Show();

        void RunSilent();
    }
}
