namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Item that can be ticked
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        /// <summary>
        /// Raised when IsSelected changes, so containers can react to ticking.
        /// </summary>
        event System.EventHandler OnSelectedChanged;
    }

    /// <summary>
    /// something contains a ISelectable collection
    /// </summary>
    public interface ISelectableCollectionItem
    {
        /// <summary>
        /// Items that a container exposes for selection.
        /// </summary>
        System.Collections.Generic.IEnumerable<ISelectable> Collection { get; }
    }
}
