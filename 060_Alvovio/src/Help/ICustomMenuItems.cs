/*
 * Product-specific menu entries with ordering hints relative to other products; RunAction acts on
 * the id string it is given.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alvovio.Help
{
    public interface ICustomMenuItems
    {
        string Product { get; }
        bool SeparateFromOtherProducts { get; }
        string[] ShowAfterProducts { get; }
        List<CustomMenuItem> MenuItems { get; }

        void RunAction(string id);
    }    
}
