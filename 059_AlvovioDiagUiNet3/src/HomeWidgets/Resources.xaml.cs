/*
 * Exposes a SupportResources dependency property on a WPF user control, so a collection of
 * SupportResource items can be bound to it. The constructor only loads the XAML-defined content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
  public partial class Resources : UserControl
  {
    public ICollection<SupportResource> SupportResources
    {
      get { return (ICollection<SupportResource>)GetValue(SupportResourcesProperty); }
      set { SetValue(SupportResourcesProperty, value); }
    }

    public Resources()
    {
      this.InitializeComponent();
    }

    public static readonly DependencyProperty SupportResourcesProperty =
      DependencyProperty.Register("SupportResources", typeof(ICollection<SupportResource>), typeof(Resources));
  }
}
