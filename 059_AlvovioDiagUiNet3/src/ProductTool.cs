/*
 * Describes a tool entry whose view model lives in a separate assembly file in the application's
 * execution directory. The constructor sets the name, description, group and enabling flags only
 * when that file exists; otherwise those base fields keep their defaults. The display instance is
 * made on demand by loading the type named VmTypeName from that file and unwrapping the returned
 * handle.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Alvovio.Diag.Framework.Language.Localize]
    public class ProductTool : ToolModel
    {
        public string VmAssembly { get; set; }
        public string VmTypeName { get; set; }

        public ProductTool(string name, string description, string vmAssembly, string vmTypeName, UiScanGroup group)
            : this(name, description, vmAssembly, vmTypeName, () => { return false; }, group)
        {
        }

        public ProductTool(string name, string description, string vmAssembly, string vmTypeName, ToolModel.BoolFn HasRun, UiScanGroup group)
            : base(HasRun)
        {
            VmAssembly = vmAssembly;
            VmTypeName = vmTypeName;
            if (IsAssemblyPresent())
            {
                base.Name = name;
                base.Description = description;
                base.Init(group);
                base.CanEnable = true;
                base.IsItemExclusive = true;
                base.IsGroupExclusive = true;
            }
        }
        bool IsAssemblyPresent()
        {
            return File.Exists(Path.Combine(App.Current.ExecutionDir, VmAssembly));
        }
        protected override object CreateDisplayInstance()
        {
            System.Runtime.Remoting.ObjectHandle vmHandle = Activator.CreateInstanceFrom(Path.Combine(App.Current.ExecutionDir, VmAssembly), VmTypeName);
            return vmHandle.Unwrap();
        }
    }
}
