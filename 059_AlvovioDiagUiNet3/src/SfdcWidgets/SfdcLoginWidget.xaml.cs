/*
 * SFDC login control built like the MFT one: dependency properties carry the bound state, and a
 * private Internals object published as a read-only property holds the username and builds
 * credentials that read the PasswordBox on demand. On load it first asks AutoSupport whether only
 * a newer version is accepted. If so, it marks itself out of date and puts a formatted message in
 * LoginError, and only then sets focus. LoginError drives two read-only flags, and focus is
 * skipped while the control is unchecked, out of date or set to SSO.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.SfdcWidgets
{
   /// <summary>
   /// Interaction logic for SfdcLoginWidget.xaml
   /// </summary>
   public partial class SfdcLoginWidget : UserControl
   {
      #region Dependency Properties

      /// <summary>
      /// Two-way by default, so a bound source is updated when the control changes the value.
      /// </summary>
      public static readonly DependencyProperty IsCheckedProperty =
         DependencyProperty.Register("IsChecked", typeof(bool), typeof(SfdcLoginWidget),
            new FrameworkPropertyMetadata { DefaultValue = false, BindsTwoWayByDefault = true });

      public bool IsChecked
      {
         get { return (bool)GetValue(IsCheckedProperty); }
         set { SetValue(IsCheckedProperty, value); }
      }

      public static readonly DependencyProperty IsSSOProperty =
         DependencyProperty.Register("IsSSO", typeof(bool), typeof(SfdcLoginWidget),
            new PropertyMetadata { DefaultValue = false });

      public bool IsSSO
      {
         get { return (bool)GetValue(IsSSOProperty); }
         set { SetValue(IsSSOProperty, value); }
      }

      public static readonly DependencyProperty HideRadioButtonProperty =
         DependencyProperty.Register("HideRadioButton", typeof(bool), typeof(SfdcLoginWidget),
            new PropertyMetadata { DefaultValue = false });

      public bool HideRadioButton
      {
         get { return (bool)GetValue(HideRadioButtonProperty); }
         set { SetValue(HideRadioButtonProperty, value); }
      }

      public static readonly DependencyProperty LoginErrorProperty =
         DependencyProperty.Register("LoginError", typeof(string), typeof(SfdcLoginWidget),
         new PropertyMetadata((d, e) => LoginErrorChanged(d, e)));

      public string LoginError
      {
         get { return (string)GetValue(LoginErrorProperty); }
         set { SetValue(LoginErrorProperty, value); }
      }

      public static readonly DependencyProperty LabelProperty =
         DependencyProperty.Register("Label", typeof(string), typeof(SfdcLoginWidget),
         new PropertyMetadata { DefaultValue = "" });

      public string Label
      {
         get { return (string)GetValue(LabelProperty); }
         set { SetValue(LabelProperty, value); }
      }

      public static readonly DependencyProperty LoginCmdProperty =
         DependencyProperty.Register("LoginCmd", typeof(ICommand), typeof(SfdcLoginWidget),
            new PropertyMetadata(null));

      public ICommand LoginCmd
      {
         get { return (ICommand)GetValue(LoginCmdProperty); }
         set { SetValue(LoginCmdProperty, value); }
      }

      #endregion DependencyProperties

      #region DependencyPropertyKeys

      /// <summary>
      /// Set by LoginErrorChanged: true for any non-empty error text.
      /// </summary>
      private static readonly DependencyPropertyKey IsLoginErrorPropertyKey =
         DependencyProperty.RegisterReadOnly("IsLoginError", typeof(bool), typeof(SfdcLoginWidget),
         new PropertyMetadata { DefaultValue = false });

      /// <summary>
      /// True only when LoginError equals "SfdcErrorAuthNotAPortalUser_LT" exactly; any other text,
      /// or null, gives false.
      /// </summary>
      private static readonly DependencyPropertyKey HasRegisterPortalLinkPropertyKey =
         DependencyProperty.RegisterReadOnly("HasRegisterPortalLink", typeof(bool), typeof(SfdcLoginWidget),
         new PropertyMetadata { DefaultValue = false });

      /// <summary>
      /// Written only through the private IsOutOfDate setter.
      /// </summary>
      private static readonly DependencyPropertyKey IsOutOfDatePropertyKey =
         DependencyProperty.RegisterReadOnly("IsOutOfDate", typeof(bool), typeof(SfdcLoginWidget),
         new PropertyMetadata { DefaultValue = false });

      #endregion DependencyPropertyKeys

      private SfdcLoginWidgetInternals _Internals;
      private static readonly DependencyPropertyKey InternalsPropertyKey =
         DependencyProperty.RegisterReadOnly("Internals", typeof(SfdcLoginWidgetInternals), typeof(SfdcLoginWidget), new PropertyMetadata(null));

      public SfdcLoginWidget()
      {
         InitializeComponent();         
         Loaded += SfdcLoginWidget_Loaded;
         // The internals are created after InitializeComponent and published through the read-only
         // key before the DataContext is set.
         _Internals = new SfdcLoginWidgetInternals(this);
         SetValue(InternalsPropertyKey, _Internals);
         // Bindings under LayoutRoot resolve against the widget, so they reach its properties and
         // Internals.
         LayoutRoot.DataContext = this;
      }

      private void SfdcLoginWidget_Loaded(object sender, RoutedEventArgs e)
      {
         // Runs before SetCorrectFocus so that an out-of-date result is already set and no box
         // takes focus.
         CheckForOutOfDate();
         SetCorrectFocus();
      }

      private void CheckForOutOfDate()
      {
         try
         {
            // Only the NewerVersionOnly status changes state; any other status leaves IsOutOfDate
            // unchanged.
            if (AutoSupport.IsAutoSupportEnabled() == AutoSupport.Status.NewerVersionOnly)
            {
               IsOutOfDate = true;
               // Setting LoginError here also sets IsLoginError through LoginErrorChanged.
               LoginError = LtString.Format("SfdcUploadNewerVersionRequired_LT", UiNames.ThisApp, AutoSupport.RequiredVersion);
            }
         }
         catch
         {
            // if we get here, something abnormal happened in AutoSupport
            //    do not set IsOutOfDate, swallow the exception, and continue with the login widget
            IsOutOfDate = false;
         }
      }

      /// <summary>
      /// Plain field for reads; each write is also pushed to the read-only IsOutOfDate dependency
      /// property so bindings see it.
      /// </summary>
      private bool _IsOutOfDate = false;
      private bool IsOutOfDate
      {
         get { return _IsOutOfDate; }
         set
         {
            _IsOutOfDate = value;
            SetValue(IsOutOfDatePropertyKey, value);
         }
      }

      private void TextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Only a change to enabled moves focus; disabling a box leaves focus alone.
         if ((bool)e.NewValue)
         {
            this.SetCorrectFocus();
         }
      }

      /// <summary>
      /// For example, "SfdcErrorAuthNotAPortalUser_LT" sets both flags true, any other non-empty
      /// text sets only IsLoginError, and null or empty clears both.
      /// </summary>
      private static void LoginErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var widget = d as SfdcLoginWidget;
         var errorText = (string)e.NewValue;
         widget.SetValue(IsLoginErrorPropertyKey, !String.IsNullOrEmpty(errorText));
         widget.SetValue(HasRegisterPortalLinkPropertyKey, errorText == "SfdcErrorAuthNotAPortalUser_LT");
      }

      internal void SetCorrectFocus()
      {
         // Moves focus only when checked, not out of date and not SSO; then a null or empty
         // username focuses the username box, otherwise the password box.
         if (IsChecked && !IsOutOfDate && !IsSSO)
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

      #region Private classes

      /// <summary>
      /// Holds the username and builds credentials; bindings reach it through the read-only
      /// Internals property.
      /// </summary>
      private class SfdcLoginWidgetInternals : NotifyPropertyChanged
      {
         private SfdcLoginWidget _Widget;

         public SfdcLoginWidgetInternals(SfdcLoginWidget widget)
         {
            _Widget = widget;
         }

         public string Username { get; set; }

         public ILoginCredentials LoginCredentials
         {
            // Returns a new object per read, whose values come live from these internals and the
            // PasswordBox.
            get { return new SfdcLoginCredentials(this); }
         }

         private class SfdcLoginCredentials : ILoginCredentials
         {
            private SfdcLoginWidgetInternals _Internals;

            public SfdcLoginCredentials(SfdcLoginWidgetInternals internals)
            {
               _Internals = internals;
            }

            public string Username
            {
               get { return _Internals.Username; }
            }

            public SdSecureString Password
            {
               // Wraps the PasswordBox's SecurePassword as it is at the moment Password is read.
               get { return new SdSecureString(_Internals._Widget.PasswordBox.SecurePassword, false); }
            }
         }
      }

      #endregion Private classes

}
}
