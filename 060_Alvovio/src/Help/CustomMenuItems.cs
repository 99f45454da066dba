using System.Collections.Generic;
using System.IO;
using Alvovio.Help.Factory;
using Alvovio.Help.Globals;

namespace Alvovio.Help
{
    /// <summary>
    /// One product's block of extra menu entries.
    /// </summary>
    public abstract class CustomMenuItems : ICustomMenuItems
    {
        protected CustomMenuItems(string product, params CustomMenuItem[] menuItems)
        {
            Product = product;
            MenuItems = new List<CustomMenuItem>(menuItems);
        }

        public string Product { get; private set; }
        public bool SeparateFromOtherProducts { get; set; }
        public string[] ShowAfterProducts { get; set; }
        public List<CustomMenuItem> MenuItems { get; private set; }

        public abstract void RunAction(string id);

        /// <summary>
        /// The entry whose text key is id, looked for among the sub-entries too.
        /// </summary>
        protected static CustomMenuItem Find(IEnumerable<CustomMenuItem> items, string id)
        {
            foreach (var item in items)
            {
                if (item == null)
                    continue;
                if (item.LTID == id)
                    return item;
                var sub = item.SubMenuItems == null ? null : Find(item.SubMenuItems, id);
                if (sub != null)
                    return sub;
            }
            return null;
        }
    }

    /// <summary>
    /// Menu entries whose action is a class of a product's UI assembly (an IAction of the clicked
    /// entry), created by name from that assembly beside the program when the entry is clicked.
    /// </summary>
    public class Ui3MenuItem : CustomMenuItems
    {
        private readonly string _Dll;
        private readonly string _ClassName;

        public Ui3MenuItem(string product, string dll, string className, params CustomMenuItem[] menuItems)
            : base(product, menuItems)
        {
            _Dll = dll;
            _ClassName = className;
        }

        /// <summary>
        /// A class the assembly does not hold (or an action that fails) is reported to the user, and
        /// the click does nothing more.
        /// </summary>
        public override void RunAction(string id)
        {
            try
            {
                var item = Find(MenuItems, id);
                var action = ObjectFactory.CreateFromFile<IAction<CustomMenuItem>>(Path.Combine(BrileRoProperties.Current.ExecutionDir, _Dll), _ClassName);
                action.Run(item);
            }
            catch (System.Exception ex)
            {
                ex.ReportToUser();
            }
        }
    }
}
