#region

using System;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    /// <summary>
    /// A cell that holds a nested ShGrid.
    /// </summary>
    [Serializable]
    public class ShGridCell : Cell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShGridCell"/> class.
        /// </summary>
        public ShGridCell()
        {
        }

        /// <summary>
        ///   Gets or sets the shgrid.
        /// </summary>
        /// <value>The shgrid.</value>
        public ShGrid ShGrid { get; set; }
    }
}
