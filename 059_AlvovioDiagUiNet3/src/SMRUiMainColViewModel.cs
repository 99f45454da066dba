/*
 * Wraps one home-page button for binding. IsScanRootKit reads and writes through the button's
 * SmrScan. When the button has a check box, CheckBoxUpdated re-raises IsScanRootKit so the view
 * refreshes.
 */
using System;
using System.Windows;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class SMRUiMainColViewModel : ViewModel
    {
        private SMRHomePageButton _Model;
        public SMRHomePageButton Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
            }
        }

        public bool IsScanRootKit
        {
            get { return Model.SmrScan.IsScanRootKit; }
            set { Model.SmrScan.IsScanRootKit = value; }
        }

        public void OnChanged(SMRHomePageButton model)
        {
            Model = model;
            OnPropertyChanged("Model");
            // Only buttons with a check box are subscribed; for others, IsScanRootKit gets no
            // change notifications.
            if (Model.HasCheckBox)
                Model.CheckBoxUpdated += new EventHandler(Model_CheckBoxUpdated);
        }

        void Model_CheckBoxUpdated(object sender, EventArgs e)
        {
            OnPropertyChanged("IsScanRootKit");
        }

        internal void Clicked()
        {
        }
    }
}
