using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.Win.SMR
{
    public class Smr : SymBase
    {
        /// <summary>
        /// general interface to most capabilities of the SMR
        /// </summary>
        private CSymBase<VSmr> _obj;

        /// <summary>
        /// config options specified during construction
        /// </summary>
        private SmrConfiguration _config;
        
        /// <summary>
        /// accessor for whether reboot is required or not
        /// </summary>
        public bool RebootRequired { get; private set; }

        public enum DefStatusType
        {
            DefaultDefs,  /// default definitions were used due to failed DS processing for some reason
            Updated,  /// local definitions were updated with latest version that was just downloaded
            DownloadError,  /// there was an error downloading new definitions
            NoUpdateNeeded,  /// local definitions were already the newest version
            UnknownStatus,  /// no idea what happened
            // Names the pages and SpeStatus use for the same outcomes; the last four are states of
            // their own (none of them comes from the engine here).
            Default = DefaultDefs,
            Downloaded = Updated,
            Current = NoUpdateNeeded,
            Unknown = UnknownStatus,
            NotConfigured,
            CurrentButOutdatedComWrapper,
            Failover,
            Overdue,
        }

        /// <summary>
        /// helper log function for debugging SMR calls in release builds
        /// </summary>
        /// <param name="values">values to record</param>
        internal static void Log(IntPtr inst,  params object[] values)
        {
        }

        /// <summary>
        /// Construction creates the native engine and initialises it from the configuration. A
        /// reboot-required result marks the whole object unusable.
        /// </summary>
        public Smr(SmrConfiguration config) : base(new CSymBase<VSmr>(ref OBJID.SMR, ref IID.SMR))
        {
            _obj = (CSymBase<VSmr>)_inst;
            _config = config;
            DefStatus = DefStatusType.DefaultDefs;

            // The configuration collection is needed only for the Initialize call and is released
            // right after it.
            using (SmrCollection cfg = config.ToCollection())
            {
                // Only S_RebootRequired sets the blocking flag. Any other non-failing code leaves
                // the engine usable.
                SmrReturnCode ret = _obj._vtbl.Initialize(Instance, cfg.Instance, InterfaceVersion.V4_3).Check();
                _needsReboot = ret == SmrReturnCode.S_RebootRequired;
                RebootRequired = _needsReboot;
            }
        }

        public DefStatusType DefStatus { get; private set; }

        /// <summary>
        /// This returns true for every result except S_False, including download errors and unknown
        /// codes, so callers must check DefStatus to tell success from failure.
        /// </summary>
        public bool CheckForUpdates()
        {
            CheckValid();
            SmrReturnCode ret = _obj._vtbl.CheckForUpdates(Instance);
            switch (ret)
            {
                case SmrReturnCode.S_Updated : 
                    DefStatus = DefStatusType.Updated; break;
                case SmrReturnCode.S_False: 
                    DefStatus = DefStatusType.NoUpdateNeeded; break;
                case SmrReturnCode.E_DownloadError:
                    DefStatus = DefStatusType.DownloadError; break;
                default:
                    DefStatus = DefStatusType.UnknownStatus; break;
            }
            return ret != SmrReturnCode.S_False;
        }

        public SmrDefinitions DeserializeDefinitions(string file_path)
        {
            CheckValid();
            return new SmrDefinitions(_obj._vtbl.DeserializeDefinitions(Instance, file_path));
        }

        /// <summary>
        /// This returns true for S_Ok and S_Updated, and sets updated only for S_Updated. Every
        /// other code returns false.
        /// </summary>
        public bool ApplyDefinitions(SmrDefinitions defs, out bool updated)
        {
            CheckValid();
            SmrReturnCode ret = _obj._vtbl.ApplyDefinitions(Instance, defs.Instance);
            switch (ret)
            {
                case SmrReturnCode.S_Ok : 
                    updated = false; return true;
                case SmrReturnCode.S_Updated : 
                    updated = true; return true;
                default : 
                    updated = false; return false;
            }
        }
        
        /// <summary>
        /// This returns true only when definitions actually changed. S_Ok gives false here, unlike
        /// the overload above.
        /// </summary>
        public bool ApplyDefinitions(SmrDefinitions defs)
        {
            CheckValid();
            return _obj._vtbl.ApplyDefinitions(Instance, defs.Instance) == SmrReturnCode.S_Updated;
        }

        public SmrDefinitions GetDefinitions(string module_name = null)
        {
            CheckValid();
            return new SmrDefinitions(_obj._vtbl.GetDefinitions(Instance, module_name));
        }

        public SmrProgramList FindLoadpoints()
        {
            CheckValid();
            return new SmrProgramList(_obj._vtbl.FindLoadpoints(Instance));
        }

        public SmrProgramList FindSuspiciousPrograms()
        {
            CheckValid();
            return new SmrProgramList(_obj._vtbl.FindSuspiciousPrograms(Instance));
        }

        public SmrProgramList BuildProgramList(ICollection<string> input_paths, out bool complete)
        {
            CheckValid();
            IntPtr ret = new IntPtr();
            using (SmrCollection coll = new SmrCollection(input_paths))
            {
                // S_SomeUnsuccessful still produces a list. It only marks the result as partial.
                complete = _obj._vtbl.BuildProgramList(Instance, coll.Instance, out ret) != SmrReturnCode.S_SomeUnsuccessful;
                return new SmrProgramList(ret);
            }
        }

        public SmrProgramList BuildProgramList(ICollection<string> input_paths)
        {
            bool complete;
            return BuildProgramList(input_paths, out complete);
        }

        public void Abort()
        {
            CheckValid();
            _obj._vtbl.Abort(Instance);
        }

        public void SaveUndoInfo(SmrProgramList programs, string undo_file)
        {
            CheckValid();
            _obj._vtbl.SaveUndoInfo(Instance, programs.Instance, undo_file);
        }

        public bool RemovePrograms(SmrProgramList programs)
        {
            CheckValid();
            SmrReturnCode ret = _obj._vtbl.RemovePrograms(Instance, programs.Instance);
            // This flag tracks only the latest removal, so a later call without a reboot result
            // clears it. It does not set _needsReboot, so further calls stay allowed.
            RebootRequired = ret == SmrReturnCode.S_RebootRequired;
            return ret != SmrReturnCode.S_False;
        }

        public SmrProgramList DeserializePrograms(string undo_file)
        {
            CheckValid();
            return new SmrProgramList(_obj._vtbl.DeserializePrograms(Instance, undo_file));
        }

        public void RestorePrograms(SmrProgramList programs)
        {
            CheckValid();
            _obj._vtbl.RestorePrograms(Instance, programs.Instance);
        }

        private bool _needsReboot = false;  /// flag for whether a reboot is required to perform other smr operations
        /// <summary>
        /// This guards every engine call, but only for a reboot demanded during Initialize.
        /// </summary>
        private void CheckValid()
        {
            if (_needsReboot)
            {
                // The second argument is the HRESULT carried by the exception.
                throw new COMException("A reboot is required before continuing to use SMR.", 264194);
            }
        }
    }
}
