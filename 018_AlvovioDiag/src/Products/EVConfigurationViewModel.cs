/*
 * Holds the labels, tooltips and version choices for the EV configuration view. Every title and
 * tooltip is set from a localisation key, and the version list gets three fixed entries. The combo
 * box is hidden when the view model is built in support mode. UpdateIsoText runs last, after every
 * LtString property has been assigned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// View model for EVConfiguration
    /// </summary>
    [Localize]
    public class EVConfigurationViewModel : Alvovio.Diag.Ui.Net3.UserControlViewModel<EVConfiguration>
    {
        public LtString TitleEVVersion { get; set; }
        public LtString TitleInstruct { get; set; }
        public LtString TitleSQL { get; set; }
        public LtString TitleExchange { get; set; }
        public LtString TitleSharepoint { get; set; }
        public LtString TitleFileServer { get; set; }
        public LtString TitleFileShare { get; set; }
        public LtString TitleEMC { get; set; }
        public List<string> EVVersion { get; set; }
        public LtString EVVersionToolTip { get; set; }
        public bool FromSupport { get; set; }
        public Visibility ComboBoxVisibility { get; set; }
        public LtString TxtToolTip { get; set; }

        /// <summary>
        /// Takes no view and calls the base class's parameterless constructor, unlike the policy
        /// view models, which pass their view in.
        /// </summary>
        public EVConfigurationViewModel(bool isSupport)
        {
            // A plain string key is assigned straight to an LtString property, so each title holds
            // a key rather than finished text.
            TitleEVVersion = "LblEVVersion_LT";
            TitleInstruct = "LblInstruct_LT";
            TitleSQL = "LblSQL_LT";
            TitleExchange = "LblExchange_LT";
            TitleSharepoint = "LblSharepoint_LT";
            TitleFileServer = "LblFileServer_LT";
            TitleFileShare = "LblFileShare_LT";
            TitleEMC = "LblEMC_LT";
            EVVersionToolTip = "ToolTipVersion_LT";
            TxtToolTip = "TxtToolTip_LT";

            EVVersion = new List<string>();
            // The versions are listed newest first, so "11" is the first choice.
            EVVersion.AddRange(new string[] {"11", "10", "9"});
            // A true isSupport collapses the combo box so that it takes no layout space. A false
            // value shows it.
            if (isSupport)
            {
                ComboBoxVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ComboBoxVisibility = System.Windows.Visibility.Visible;
            }
            
            UpdateIsoText();
        }
    }
}
