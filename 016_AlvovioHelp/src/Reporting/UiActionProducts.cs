/*
 * Adds a product list to UiAction; it stays null until assigned.
 */
using System.Collections.Generic;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class UiActionProducts : UiAction, IUiActionProducts
    {
        public List<IProductReporting> Products { get; set; }
    }
}
