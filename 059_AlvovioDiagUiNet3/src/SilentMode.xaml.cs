/*
 * View for SilentModeVM; its constructor only loads the markup through InitializeComponent.
 */
#region using List

using System.Collections.Generic;

using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

#endregion


namespace Alvovio.Diag.Ui.Net3
{
    public partial class SilentMode
    {
        public SilentMode()
        {
            InitializeComponent();
        }
  
    }
}
