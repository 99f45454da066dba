using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Backup Exec's simple debug switch on the scan page; it reads and writes the media server's
    /// debug settings (BEDebugModel2).
    /// </summary>
    public class BEDebugUiExt : DebugUiExt
    {
        public override bool IsAnyDebugEnabled
        {
            get { return ReadModel().Status != DebugModel.DebugStatus.Disabled; }
        }

        public override bool IsAnyDebugEnabledWithReboot
        {
            get
            {
                BEDebugModel2 model = ReadModel();
                return model.Status != DebugModel.DebugStatus.Disabled && model.RequiresReboot;
            }
        }

        public override void EnableDebug()
        {
            BEDebugModel2 model = new BEDebugModel2();
            model.EnableDefaultDebug();
            model.Commit(false);
        }

        public override void DisableDebug()
        {
            DisableDebugOnly();
        }

        public override void DisableDebugOnly()
        {
            BEDebugModel2 model = new BEDebugModel2();
            model.DisableDebug();
            model.Commit(false);
        }

        public override bool DisplayAdvanced()
        {
            return true;
        }

        private static BEDebugModel2 ReadModel()
        {
            BEDebugModel2 model = new BEDebugModel2();
            model.ReadFromSystem();
            return model;
        }
    }
}
