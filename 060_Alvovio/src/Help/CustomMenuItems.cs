using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// A product's block of extra menu entries (AppUi's menu item lists); the menu calls RunAction
    /// with the LTID of the entry clicked.
    /// </summary>
    public abstract class CustomMenuItems : ICustomMenuItems
    {
        public string Product { get; protected set; }
        public bool SeparateFromOtherProducts { get; set; }
        public string[] ShowAfterProducts { get; set; } = new string[0];
        public List<CustomMenuItem> MenuItems { get; protected set; } = new List<CustomMenuItem>();

        public abstract void RunAction(string id);
    }

    /// <summary>
    /// One menu entry whose action is the class typeName of a product UI assembly beside the
    /// program, made when the entry is clicked and run for it (IAction of CustomMenuItem).
    /// </summary>
    public class Ui3MenuItem : CustomMenuItems
    {
        private readonly string _Dll;
        private readonly string _TypeName;

        public Ui3MenuItem(string product, string dll, string typeName, CustomMenuItem item)
        {
            Product = product;
            _Dll = dll;
            _TypeName = typeName;
            MenuItems.Add(item);
        }

        public override void RunAction(string id)
        {
            CustomMenuItem item = MenuItems.Find(m => m.LTID == id);
            if (item == null)
                return;
            var type = VerifiedAssembly.LoadFromExeDir(_Dll).GetType(_TypeName, true);
            ((IAction<CustomMenuItem>)System.Activator.CreateInstance(type)).Run(item);
        }
    }
}
