using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A yes/no question (HowHelpful asks two of them).
    /// </summary>
    public partial class AskQuestion : UserControl
    {
        public AskQuestion()
        {
            InitializeComponent();
            ViewModel = new AskQuestionVM(this);
        }

        public AskQuestionVM ViewModel { get; private set; }
    }

    /// <summary>
    /// The question's text and answer. Clicked tells which answer was chosen (true for yes);
    /// UserResponse is "Yes", "No" or "None" while unanswered.
    /// </summary>
    public class AskQuestionVM : UserControlViewModel<AskQuestion>
    {
        private string _QuestionStr;
        private bool _IsYesChecked;
        private bool _IsNoChecked;
        private bool _IsVisible = true;

        public AskQuestionVM(AskQuestion view) : base(view)
        {
        }

        public event EventHandler<EventArg<bool>> Clicked;

        public string QuestionStr
        {
            get { return _QuestionStr; }
            set { _QuestionStr = value; OnPropertyChanged("QuestionStr"); }
        }

        public bool IsYesChecked
        {
            get { return _IsYesChecked; }
            set { SetAnswer(value, !value && _IsNoChecked); }
        }

        public bool IsNoChecked
        {
            get { return _IsNoChecked; }
            set { SetAnswer(!value && _IsYesChecked, value); }
        }

        public string UserResponse
        {
            get { return _IsYesChecked ? "Yes" : (_IsNoChecked ? "No" : "None"); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                _IsVisible = value;
                if (View != null) View.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("IsVisible");
            }
        }

        private void SetAnswer(bool yes, bool no)
        {
            bool changed = (yes != _IsYesChecked) || (no != _IsNoChecked);
            _IsYesChecked = yes;
            _IsNoChecked = no;
            OnPropertyChanged("IsYesChecked");
            OnPropertyChanged("IsNoChecked");
            if (changed && (yes || no) && Clicked != null)
            {
                Clicked(this, new EventArg<bool>(yes));
            }
        }
    }
}
