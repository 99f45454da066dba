/*
 * A CollectionContainer that forwards changes of the collection it wraps. When the Collection
 * property changes, the metadata callback moves the CollectionChanged subscription from the old
 * collection to the new one. It then raises ContainedCollectionChanged with a Reset whose sender
 * is the new collection. Later changes inside that collection are relayed with their original
 * sender and arguments.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;


namespace Alvovio.Diag.Ui.Net3
{
  public class ObservableCollectionContainer : CollectionContainer
  {
    static ObservableCollectionContainer()
    {
      // Overriding the default behaviour to listen to CollectionChanged events
      CollectionProperty.OverrideMetadata(
          typeof(ObservableCollectionContainer),
          new FrameworkPropertyMetadata(null, OnCollectionChanged));
    }

    private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var self = d as ObservableCollectionContainer;
      if (self != null)
      {
        // Unhook runs first so the container does not stay subscribed to a collection it no longer
        // holds. Values that do not implement INotifyCollectionChanged are skipped, but the Reset
        // is still raised.
        self.Unhook(e.OldValue as INotifyCollectionChanged);
        self.Hook(e.NewValue as INotifyCollectionChanged);
        self.FireContainedCollectionChanged(e.NewValue, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
    }
    public event NotifyCollectionChangedEventHandler ContainedCollectionChanged;
    private void Hook(INotifyCollectionChanged collection)
    {
      if (collection != null)
      {
        collection.CollectionChanged += collection_CollectionChanged;
      }
    }
    private void Unhook(INotifyCollectionChanged collection)
    {
      if (collection != null)
      {
        collection.CollectionChanged -= collection_CollectionChanged;
      }
    }
    private void FireContainedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      var handler = ContainedCollectionChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }
    void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      FireContainedCollectionChanged(sender, e);
    }
  }
}
