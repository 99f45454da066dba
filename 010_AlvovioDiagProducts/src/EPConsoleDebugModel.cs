using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The console's debug settings: the log level (0 least, 4 most information) in the SEPM key of
    /// the 32-bit registry view, the value the console's debug dialog edits.
    /// </summary>
    public class EPConsoleDebugModel : DebugModel
    {
        internal const string SepMKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SEPM";

        public LogLevelModel LogLevel { get; private set; }

        protected override IEnumerable<DebugSubmodel> Submodels
        {
            get { return new DebugSubmodel[] { LogLevel }; }
        }

        public EPConsoleDebugModel()
        {
            LogLevel = new LogLevelModel();
        }

        public EPConsoleDebugModel(EPConsoleDebugModel that)
        {
            LogLevel = new LogLevelModel(that.LogLevel);
        }

        public override DebugModel Clone()
        {
            return new EPConsoleDebugModel(this);
        }

        public class LogLevelModel : DebugSubmodel
        {
            public LogLevelModel()
            {
                Controls = new List<DebugOption>
                {
                    new DebugRegValue("Debug log level", SepMKey, "DebugLevel", RegValueKind.REG_DWORD, SystemView.Registry32)
                    {
                        DefaultDebugEnabledValue = 4u
                    }
                };
            }

            public LogLevelModel(LogLevelModel that) : base(that) { }
        }
    }
}
