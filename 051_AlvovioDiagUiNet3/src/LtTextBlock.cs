using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A TextBlock whose Text is a translation key: it shows the key's text in the UI language,
    /// and shows it again when the language changes.
    /// </summary>
    public class LtTextBlock : TextBlock
    {
        public static new readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LtTextBlock), new PropertyMetadata(null, TextChanged));

        public LtTextBlock()
        {
            Loaded += (s, e) => UiProperties.Current.IsoChanged += IsoChanged;
            Unloaded += (s, e) => UiProperties.Current.IsoChanged -= IsoChanged;
        }

        /// <summary>
        /// Text in the given language, from the given language database (the ShGrid cells).
        /// </summary>
        public LtTextBlock(Alvovio.Diag.Framework.DbLang dbLang, string text, string iso) : this()
        {
            Text = text;
            Translate(dbLang, iso);
        }

        public void Translate(Alvovio.Diag.Framework.DbLang dbLang, string iso)
        {
            base.Text = string.IsNullOrEmpty(Text) ? Text : dbLang.Text(Text, iso);
        }

        public new string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LtTextBlock).ShowText();
        }

        private void IsoChanged(string iso)
        {
            ShowText();
        }

        private void ShowText()
        {
            base.Text = string.IsNullOrEmpty(Text) ? Text : LtStringEx.Translate(Text);
        }
    }

    /// <summary>
    /// Translated text that runs Command when clicked.
    /// </summary>
    public class Link : LtTextBlock
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(Link));

        public Link()
        {
            TextDecorations = System.Windows.TextDecorations.Underline;
            Cursor = Cursors.Hand;
            MouseLeftButtonUp += (s, e) =>
            {
                if (Command != null && Command.CanExecute(null)) Command.Execute(null);
            };
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }

    /// <summary>
    /// The icon of a report status followed by Child.
    /// </summary>
    public class StatusIconEx : UserControl
    {
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            "Status", typeof(Alvovio.Diag.Tables.SdRptTbl.StatusType), typeof(StatusIconEx));

        private readonly StackPanel _Panel = new StackPanel { Orientation = Orientation.Horizontal };
        private UIElement _Child;

        public StatusIconEx()
        {
            var icon = new StatusIcon();
            icon.SetBinding(StatusIcon.StatusProperty, new System.Windows.Data.Binding("Status") { Source = this });
            _Panel.Children.Add(icon);
            Content = _Panel;
        }

        public Alvovio.Diag.Tables.SdRptTbl.StatusType Status
        {
            get { return (Alvovio.Diag.Tables.SdRptTbl.StatusType)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public UIElement Child
        {
            get { return _Child; }
            set
            {
                if (_Child != null) _Panel.Children.Remove(_Child);
                _Child = value;
                if (_Child != null) _Panel.Children.Add(_Child);
            }
        }
    }
}
