/*
 * A selectable tool entry in a scan group whose checked and enabled state follow a HasRun
 * delegate: once the tool has run it shows checked and can no longer be enabled. Display shows the
 * tool's window view model modally and returns its FinalResult.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ToolModel : UiScanItem
    {
        public delegate bool BoolFn();

        protected BoolFn HasRun;

        protected System.Type WindowViewModel { get; private set; }
        /// <summary>
        /// This constructor leaves WindowViewModel null, so Display relies on an override of
        /// CreateDisplayInstance.
        /// </summary>
        public ToolModel(BoolFn HasRun)
        {
            this.HasRun = HasRun;
        }
        public ToolModel(string name_ltid, string description_ltid, System.Type windowViewModel, BoolFn HasRun, UiScanGroup group) : base(group)
        {
            CanEnable = true;
            IsItemExclusive = IsGroupExclusive = true;
            Name = name_ltid;
            Description = description_ltid;
            WindowViewModel = windowViewModel;
            this.HasRun = HasRun;
        }

        public override bool IsChecked
        {
            // HasRun is called on every read, so the state tracks the tool's current run status,
            // not a stored value.
            get { return HasRun() || base.IsChecked; }
            set { base.IsChecked = value; }
        }

        public override bool IsEnabled
        {
            get { return base.IsEnabled && !HasRun(); }
            set { base.IsEnabled = value; }
        }

        public virtual FinalResultType Display()
        {
            var instance = CreateDisplayInstance();
            var window_vm = instance as IWindowViewModel;
            window_vm.ShowDialog();
            return (instance as IWindowVMResult).FinalResult;
        }

        protected virtual object CreateDisplayInstance()
        {
            // The type must have a public parameterless constructor and implement IWindowViewModel
            // and IWindowVMResult for Display to work.
            return System.Activator.CreateInstance(WindowViewModel);
        }

        public override bool Run(out ProdScan.CategoryType[] scans_to_enable)
        {
            // Never asks for other scans to be enabled; Run always reports true.
            scans_to_enable = null;
            return Run();
        }

        public bool Run()
        {
            return true;
        }
    }
}
