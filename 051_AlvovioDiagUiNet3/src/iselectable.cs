using System;
using System.Windows.Controls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Implementers raise Selected or Deselected when IsSelected changes.
    /// </summary>
    public interface ISelectable
    {
        #region Properties

        /// <summary>
        /// Gets or sets whether this item is selected.
        /// </summary>
        bool IsSelected { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// An event, raised when this item has been selected.
        /// </summary>
        event System.EventHandler Selected;

        /// <summary>
        /// An event, raised when this item has been deselected.
        /// </summary>
        event System.EventHandler Deselected;

        #endregion
    }
}
