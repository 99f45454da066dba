using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The media server's debug settings: the values RHC_DebuggingStatus reports on, the engine's
    /// debug log (CreateDebugLog) and the server SDK's log (BEMSDKLog), each 1 when on.
    /// </summary>
    public class BEDebugModel2 : DebugModel
    {
        const string EngineLoggingKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Logging";
        const string DebugKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Debug";

        readonly LoggingModel _Logging;

        public BEDebugModel2()
        {
            _Logging = new LoggingModel();
        }

        public BEDebugModel2(BEDebugModel2 that)
        {
            _Logging = new LoggingModel(that._Logging);
        }

        protected override IEnumerable<DebugSubmodel> Submodels
        {
            get { return new DebugSubmodel[] { _Logging }; }
        }

        /// <summary>Every option of the model, as the debug dialog lists them.</summary>
        public IEnumerable<DebugOption> AllOptions
        {
            get { return _Logging.Controls; }
        }

        public override DebugModel Clone()
        {
            return new BEDebugModel2(this);
        }

        public class LoggingModel : DebugSubmodel
        {
            public LoggingModel()
            {
                Controls = new List<DebugOption>
                {
                    new DebugRegValue("CreateDebugLog", EngineLoggingKey, "CreateDebugLog", RegValueKind.REG_DWORD, SystemView.Default)
                    {
                        DefaultDebugEnabledValue = 1u
                    },
                    new DebugRegValue("BEMSDKLog", DebugKey, "BEMSDKLog", RegValueKind.REG_DWORD, SystemView.Default)
                    {
                        DefaultDebugEnabledValue = 1u
                    }
                };
            }

            public LoggingModel(LoggingModel that) : base(that) { }
        }
    }
}
