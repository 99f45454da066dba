/*
 * Adds the list of products an action concerns to the mode and activity.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public interface IUiActionProducts : IUiAction
    {
        List<IProductReporting> Products { get; set; }   
    }
}
