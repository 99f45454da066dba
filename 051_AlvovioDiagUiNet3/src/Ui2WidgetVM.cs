/*
 * Base view model for a widget that shows a title and a collection of child controls, or a
 * no-items text in their place. Subclasses fill Col in Update and call DisplayNoItems. Orientation
 * and Wrap choose the items panel and the spacing given to each child. DisplayNoItems and Wrap act
 * on the view's named elements directly rather than through bindings.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public abstract class Ui2WidgetVM : UserControlViewModel<Ui2Widget>
   {
      public virtual bool IsVisible
      {
         get
         {
            return true;
         }
      }

      public LtString Title { get; protected set; }

      public bool IsTitleVisible { get; set; }

      [Localize]
      public ObservableCollection<UserControl> Col { get; set; }

      private Orientation _Orientation;
      public Orientation Orientation
      {
         get
         {
            return _Orientation;
         }
         set
         {
            _Orientation = value;
            if (_Orientation == Orientation.Horizontal)
            {
               Margin = new Thickness(0, 0, 0, 10);
            }
            else
            {
               Margin = new Thickness(0, 0, 10, 0);
            }
            // Both notifications are needed because Margin is a plain auto property that raises no
            // change itself.
            OnPropertyChanged(nameof(Orientation));
            OnPropertyChanged(nameof(Margin));
         }
      }

      /// <summary>
      /// Write-only. A positive value lays the children out in a UniformGrid with that many
      /// columns; for example, 3 gives three columns filled row by row. A value of 0 or less uses a
      /// StackPanel whose orientation is bound to Orientation.
      /// </summary>
      public int Wrap
      {
         set
         {
            FrameworkElementFactory fef;

            if (value > 0)
            {
               fef = new FrameworkElementFactory(typeof(UniformGrid));
               fef.SetValue(UniformGrid.ColumnsProperty, value);
               View.DisplayCol.ItemsPanel = new ItemsPanelTemplate(fef);
            }
            else
            {
               fef = new FrameworkElementFactory(typeof(StackPanel));
               fef.SetBinding(StackPanel.OrientationProperty, new System.Windows.Data.Binding(nameof(Orientation)));
               View.DisplayCol.ItemsPanel = new ItemsPanelTemplate(fef);
            }
         }
      }

      /// <summary>
      /// Margin passed to each widget for display.
      /// 10 pixels at the bottom of the widget when orientation is Horizontal and 10 pixels to the right when orientation is Vertical
      /// </summary>
      public Thickness Margin { get; set; }

      public LtString NoItems { get; set; }

      public Ui2WidgetVM(string title) : base()
      {
         Title = title;
         // A null or empty title hides the title.
         IsTitleVisible = !string.IsNullOrEmpty(title);
         Col = new ObservableCollection<UserControl>();
         // Assigning through the property also sets Margin to the vertical spacing.
         Orientation = Orientation.Vertical;
         NoItems = string.Empty;
      }

      public Ui2WidgetVM(string title, string noItems) : this(title)
      {
         NoItems = noItems;
         // The widget starts in the no-items state; subclasses such as ScanStatusUi2VM switch it
         // off once Update finds items.
         DisplayNoItems(true);
      }

      /// <summary>
      /// This is called from the code behind when the widget is displayed.
      /// </summary>
      public virtual void Update()
      {
      }

      /// <summary>
      /// Calls Update on each child's view model; every entry in Col must be a Ui2Widget for this
      /// to work.
      /// </summary>
      internal void UpdateFromView()
      {
         foreach (UserControl widget in Col)
         {
            (widget as Ui2Widget).ViewModel.Update();
         }
      }

      protected void DisplayNoItems(bool displayNoItems)
      {
         if (displayNoItems)
         {
            View.DisplayCol.Visibility = Visibility.Collapsed;
            View.DisplayNoItems.Visibility = Visibility.Visible;
         }
         else
         {
            View.DisplayCol.Visibility = Visibility.Visible;
            View.DisplayNoItems.Visibility = Visibility.Collapsed;
         }
      }
   }
}
