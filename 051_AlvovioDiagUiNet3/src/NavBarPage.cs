using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Navigation bar Page View Model
    /// </summary>
    public class NavBarPage : NotifyPropertyChanged
    {
        private string _Name;

        /// <summary>
        /// Gets or sets the tab title.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        /// <remarks>
        /// NavBarPage labels need GlobalizationInfo.CurrentCulture
        /// </remarks>
        public string Name 
        { 
            // Labels must be set under GlobalizationInfo.CurrentCulture to show in the right
            // language.
            get
            { return _Name; }
            set
            {
                _Name = value; 
                OnPropertyChanged("Name");
            }
        }

        private object _PageContent;

        /// <summary>
        /// Gets or sets the content of the page.
        /// </summary>
        /// <value>
        /// The content of the page.
        /// </value>
        /// <remarks>
        /// Reset needed to get proper language
        /// </remarks>
        public object PageContent 
        { 
            get
            { return _PageContent; }
            // Setting this again after a language change is what refreshes the content.
            set
            {
                _PageContent = value;
                OnPropertyChanged("PageContent");
            }
        }

        private bool _IsSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="NavBarPage"/> is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="NavBarPage"/> is small.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is small; otherwise, <c>false</c>.
        /// </value>
        public bool IsSmall { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="NavBarPage"/> is right aligned.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is right aligned; otherwise, <c>false</c>.
        /// </value>
        public bool IsRightAligned { get; set; }

        /// <summary>
        /// Gets the dock side.
        /// </summary>
        /// <value>
        /// The dock side.
        /// </value>
        public Dock DockSide { get { return IsRightAligned ? Dock.Right : Dock.Left; } } 

        /// <summary>
        /// Gets the alignment.
        /// </summary>
        /// <value>
        /// The alignment.
        /// </value>
        public System.Windows.HorizontalAlignment Alignment { get { return IsRightAligned ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left; } }

        /// <summary>
        /// Execute Page Sub Command
        /// </summary>
        public virtual void ExecuteSubcommand(string command)
        {
        }

    }
}
