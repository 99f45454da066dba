/*
 * Templated control (a Control, so its look comes from a style) with a header, a child and an
 * IsOpen flag. Each change of IsOpen sets two opposite read-only visibility properties and raises
 * Expanded or Collapsed. ToggleCmd flips the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3 {
   [System.Windows.Markup.ContentProperty("Child")]
   public class Sidebar : Control {
      public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(Sidebar));

      public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(object), typeof(Sidebar));

      internal static readonly DependencyPropertyKey ContentVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("ContentVisibility", typeof(Visibility), typeof(Sidebar), new PropertyMetadata(Visibility.Visible));
      internal static readonly DependencyPropertyKey NoContentVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("NoContentVisibility", typeof(Visibility), typeof(Sidebar), new PropertyMetadata(Visibility.Collapsed));

      public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
         "IsOpen", typeof(Boolean), typeof(Sidebar), new PropertyMetadata(true, IsOpenChanged));

      /// <summary>
      /// Plain CLR events invoked by FireEvent rather than RaiseEvent. They reach only handlers
      /// attached to this instance, do not bubble, and their args carry no RoutedEvent.
      /// </summary>
      public event RoutedEventHandler Expanded;
      public event RoutedEventHandler Collapsed;

      public String Header {
         get { return (String)GetValue(HeaderProperty); }
         set { SetValue(HeaderProperty, value); }
      }

      public object Child {
         get { return GetValue(ChildProperty); }
         set { SetValue(ChildProperty, value); }
      }

      public Boolean IsOpen {
         get { return (Boolean)GetValue(IsOpenProperty); }
         set { SetValue(IsOpenProperty, value); }
      }

      // Handlers

      private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
         var sidebar = d as Sidebar;
         var open = (Boolean)e.NewValue;
         sidebar.SetValue(ContentVisibilityPropertyKey, open ? Visibility.Visible : Visibility.Collapsed);
         sidebar.SetValue(NoContentVisibilityPropertyKey, open ? Visibility.Collapsed : Visibility.Visible);

         // true means the sidebar just opened, so Expanded is raised; false raises Collapsed.
         if (open) {
            sidebar.FireEvent(sidebar.Expanded);
         }
         else {
            sidebar.FireEvent(sidebar.Collapsed);
         }
      }

      private void FireEvent(RoutedEventHandler evt) {
         // With no handlers attached the delegate is null and nothing is raised.
         if (evt != null) {
            evt(this, new RoutedEventArgs());
         }
      }

      // Bindings

      public ICommand ToggleCmd {
         get {
            // A new command is built on each read; it flips IsOpen, which runs IsOpenChanged.
            return new RelayCommand(delegate(Object o) {
               IsOpen = ! IsOpen;
            });
         }
      }


   }
}
