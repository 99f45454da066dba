/*
 * A support resource whose click runs a supplied delegate instead of opening links, reporting any
 * exception from it rather than rethrowing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    public class SupportResourceAction : SupportResource
    {
        private SdAction _Action;
        public SupportResourceAction(SdAction action, object icon, string name, string tooltip, BrileRoLink.Key key, ProductBrand brand = ProductBrand.kAll)
            : base (icon, name, tooltip, key, brand)
        {
            _Action = action;
        }

        public override ICommand Clicked 
        {
            get
            {
                // Each read of Clicked builds a new RelayCommand that calls DoAction.
                return new RelayCommand(
                    o =>
                    {
                        DoAction();
                    }
                    );
            }
        }

        private void DoAction()
        {
            // A null action makes the click do nothing. An exception is reported under the
            // SupportResourceAction source and is not rethrown to the click handler.
            try
            {
                if (_Action != null)
                {
                    _Action();
                }
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio("Error executing action", "SupportResourceAction");
            }
        }
    }
}
