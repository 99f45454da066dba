/*
 * Login control that exposes its state to bindings through dependency properties and keeps a
 * private Internals object, published as a read-only property, that holds the typed username.
 * Setting LoginError recomputes the read-only IsLoginError flag. Credentials are built on demand
 * and read the password from the PasswordBox at the moment they are asked for. Focus moves to the
 * username or password box on load and whenever a text box becomes enabled, but only while
 * IsChecked is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3.SfdcWidgets
{
   /// <summary>
   /// Interaction logic for MftLoginWidget.xaml
   /// </summary>
   public partial class MftLoginWidget : UserControl
   {
      /// <summary>
      /// Two-way by default, so a bound source is updated when the control changes the value.
      /// </summary>
      public static readonly DependencyProperty IsCheckedProperty =
         DependencyProperty.Register("IsChecked", typeof(bool), typeof(MftLoginWidget),
            new FrameworkPropertyMetadata { DefaultValue = false, BindsTwoWayByDefault = true });

      public bool IsChecked
      {
         get { return (bool)GetValue(IsCheckedProperty); }
         set { SetValue(IsCheckedProperty, value); }
      }

      public static readonly DependencyProperty HideRadioButtonProperty =
         DependencyProperty.Register("HideRadioButton", typeof(bool), typeof(MftLoginWidget),
            new PropertyMetadata { DefaultValue = false });

      public bool HideRadioButton
      {
         get { return (bool)GetValue(HideRadioButtonProperty); }
         set { SetValue(HideRadioButtonProperty, value); }
      }

      public static readonly DependencyProperty LoginErrorProperty =
         DependencyProperty.Register("LoginError", typeof(string), typeof(MftLoginWidget),
            new PropertyMetadata((d, e) => LoginErrorChanged(d, e)));

      public string LoginError
      {
         get { return (string)GetValue(LoginErrorProperty); }
         set { SetValue(LoginErrorProperty, value); }
      }

      public static readonly DependencyProperty LoginCmdProperty =
         DependencyProperty.Register("LoginCmd", typeof(ICommand), typeof(MftLoginWidget),
            new PropertyMetadata(null));

      public ICommand LoginCmd
      {
         get { return (ICommand)GetValue(LoginCmdProperty); }
         set { SetValue(LoginCmdProperty, value); }
      }


      /// <summary>
      /// Read-only to outside code and written only by LoginErrorChanged.
      /// </summary>
      private static readonly DependencyPropertyKey IsLoginErrorPropertyKey =
         DependencyProperty.RegisterReadOnly("IsLoginError", typeof(bool), typeof(MftLoginWidget),
         new PropertyMetadata { DefaultValue = false });

      /// <summary>
      /// e.NewValue is null or empty when the error is cleared, which gives false; any non-empty
      /// text gives true.
      /// </summary>
      private static void LoginErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var widget = d as MftLoginWidget;
         var errorText = (string)e.NewValue;
         widget.SetValue(IsLoginErrorPropertyKey, !String.IsNullOrEmpty(errorText));
      }

      #region Private classes

      /// <summary>
      /// Holds the username and hands out credential objects; bindings reach it through the
      /// read-only Internals property.
      /// </summary>
      private class MftLoginWidgetInternals : NotifyPropertyChanged
      {
         private MftLoginWidget _Widget;

         public MftLoginWidgetInternals(MftLoginWidget widget)
         {
            _Widget = widget;
         }

         public string Username { get; set; }

         public ILoginCredentials LoginCredentials
         {
            // Returns a new object on every read, and that object reads the username and password
            // live rather than keeping a snapshot.
            get { return new MftLoginCredentials(this); }
         }

         private class MftLoginCredentials : ILoginCredentials
         {
            private MftLoginWidgetInternals _Internals;

            public MftLoginCredentials(MftLoginWidgetInternals internals)
            {
               _Internals = internals;
            }

            public string Username
            {
               get { return _Internals.Username; }
            }

            public Alvovio.Diag.Framework.WinApi.SdSecureString Password
            {
               // Wraps the PasswordBox's SecurePassword as it is at the moment Password is read.
               get { return new Alvovio.Diag.Framework.WinApi.SdSecureString(_Internals._Widget.PasswordBox.SecurePassword, false); }
            }
         }
      }

      #endregion Private classes

      private MftLoginWidgetInternals _Internals;
      private static readonly DependencyPropertyKey InternalsPropertyKey =
         DependencyProperty.RegisterReadOnly("Internals", typeof(MftLoginWidgetInternals), typeof(MftLoginWidget), new PropertyMetadata(null));

      public MftLoginWidget()
      {
         InitializeComponent();
         Loaded += MftLoginWidget_Loaded;
         _Internals = new MftLoginWidgetInternals(this);
         SetValue(InternalsPropertyKey, _Internals);
         // Bindings under LayoutRoot resolve against the widget itself, so they reach its
         // dependency properties and Internals.
         LayoutRoot.DataContext = this;
      }

      private void MftLoginWidget_Loaded(object sender, RoutedEventArgs e)
      {
         SetCorrectFocus();
      }

      /// <summary>
      /// Only a change to enabled moves focus; disabling a box leaves focus alone.
      /// </summary>
      private void TextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if ((bool)e.NewValue)
         {
            this.SetCorrectFocus();
         }
      }

      /// <summary>
      /// Does nothing while unchecked; otherwise a null or empty username focuses the username box
      /// and anything else focuses the password box, so a filled-in username goes straight to the
      /// password.
      /// </summary>
      internal void SetCorrectFocus()
      {
         if (IsChecked)
         {
            if (String.IsNullOrEmpty(_Internals.Username))
            {
               UsernameBox.Focus();
            }
            else
            {
               PasswordBox.Focus();
            }
         }
      }

}
}
