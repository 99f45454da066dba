/*
 * Holds small UI contracts and WizButton, a bindable model of one wizard button whose enabled
 * state, visibility and caption raise a property-changed notification on every set. The wizards
 * change buttons through DoAction, and CreateList builds one button per ButtonType.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alvovio.Diag.Ui
{
    public enum ExportOptionAvailability
    {
        Enabled,
        Disabled,
        Hidden
    }

    public interface ICheckable
    {
        bool? IsChecked { get; set;}

        event EventHandler Checked;
        event EventHandler Unchecked;
        event EventHandler MadeIndeterminate;
    }

    public interface ICopyToClipBoard
    {
        void CopyToClipboard(StringBuilder clipBoardData);
    }

    public interface IDataContext
    {
        object DataContext { get; set; }
    }

    public class WizButton : UiPropertyChange
    {
        public enum ButtonType
        {
            Cancel,
            Next,
            Previous
        };

        public enum Action
        {
            /// <summary>
            /// Enabled and Disabled act on IsEnabled while Visible and NotVisible act on IsVisible,
            /// so one button needs two actions to set both.
            /// </summary>
            Enabled,
            Disabled,
            Visible,
            NotVisible
        }

        public delegate void Click();

        public ButtonType Type { get; private set; }
        public Click ButtonClick { get; set; }

        private bool _IsEnabled;
        private bool _IsVisible;
        private string _Text;

        public bool IsEnabled 
        { 
            get
            {
                return _IsEnabled;
            }
            set
            {
                // Notifies even when the value is unchanged, as do the other two setters.
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        public bool IsVisible 
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// New buttons start enabled and visible.
        /// </summary>
        public WizButton()
        {
            IsEnabled = true;
            IsVisible = true;
        }

        public WizButton(ButtonType type)
            : this()
        {
            Type = type;

            // The caption defaults to the enum name, such as Next, until a wizard changes it.
            Text = Type.ToString();
        }

        public WizButton(ButtonType type, Click buttonClick)
            : this(type)
        {
            this.ButtonClick = buttonClick;
        }

        public void DoAction(Action action)
        {
            switch (action)
            {
                case WizButton.Action.Disabled:
                    IsEnabled = false;
                    break;
                case WizButton.Action.Enabled:
                    IsEnabled = true;
                    break;
                case WizButton.Action.Visible:
                    IsVisible = true;
                    break;
                case WizButton.Action.NotVisible:
                    IsVisible = false;
                    break;
            }
        }
        internal static List<WizButton> CreateList()
        {
            List<WizButton> buttonModelView = new List<WizButton>();

            // Enum.GetValues yields the members in value order, so the list holds Cancel, Next and
            // Previous once each, none with a click handler.
            foreach (WizButton.ButtonType type in Enum.GetValues(typeof(WizButton.ButtonType)))
            {
                buttonModelView.Add(new WizButton(type));
            }

            return buttonModelView;
        }
    }
}
