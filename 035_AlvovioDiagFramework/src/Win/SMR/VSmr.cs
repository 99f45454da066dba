using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table structure for the COM object that provides the
    /// primary interface to the SMR service
    /// </summary>
    struct VSmr
    {
        // Note that the base methods are intentionally omited here.
        // VSmr is assumed to be the first member of some other struct,
        // such as vmt_SMR that declares itself a sub class of VSmr.

        IntPtr _Initialize;
        /// <summary>
        /// The field order fixes the slot used by each wrapper below, and it must follow the native
        /// declaration order exactly.
        /// </summary>
        IntPtr _CheckForUpdates;
        IntPtr _DeserializeDefinitions;
        IntPtr _ApplyDefinitions;
        IntPtr _GetDefinitions;
        IntPtr _FindLoadpoints;
        IntPtr _FindSuspiciousPrograms;
        IntPtr _BuildProgramList;
        IntPtr _Abort;
        IntPtr _SaveUndoInfo;
        IntPtr _RemovePrograms;
        IntPtr _DeserializePrograms;
        IntPtr _RestorePrograms;
        
        /// <summary>
        /// Wraps Initialize
        /// </summary>
        public SmrReturnCode Initialize(
            IntPtr inst, 
            IntPtr configuration,
            InterfaceVersion interface_version)
        {
            Smr.Log(inst, configuration, interface_version);
            // interface_version is passed as its integer value, so the enum values must equal the
            // numbers the native engine accepts.
            return Invoke.HResult(_Initialize, inst, configuration, (int)interface_version).Check();
        }

        /// <summary>
        /// Wraps CheckForUpdates
        /// </summary>
        public SmrReturnCode CheckForUpdates(IntPtr inst)
        {
            Smr.Log(inst);
            // Unlike the other wrappers, this one returns the result code without calling Check,
            // so the caller must test it.
            return Invoke.HResult(_CheckForUpdates, inst);
        }

        /// <summary>
        /// Wraps DeserializeDefinitions
        /// </summary>
        public IntPtr DeserializeDefinitions(IntPtr inst, string file_path)
        {
            Smr.Log(inst, file_path);
            IntPtr ret;
            // file_path is marshalled as a string argument, and the out pointer is valid only once
            // Check passes.
            Invoke.HResult(_DeserializeDefinitions, inst, file_path, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps ApplyDefinitions
        /// </summary>
        public SmrReturnCode ApplyDefinitions(
            IntPtr inst,
            IntPtr new_definitions)
        {
            Smr.Log(inst, new_definitions);
            return Invoke.HResult(_ApplyDefinitions, inst, new_definitions).Check();
        }

        /// <summary>
        /// Wraps GetDefinitions
        /// </summary>
        public IntPtr GetDefinitions(
            IntPtr inst,
            string module_name)
        {
            Smr.Log(inst, module_name);
            IntPtr ret;
            Invoke.HResult(_GetDefinitions, inst, module_name, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps FindLoadpoints
        /// </summary>
        public IntPtr FindLoadpoints(
            IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_FindLoadpoints, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps FindSuspiciousPrograms
        /// </summary>
        public IntPtr FindSuspiciousPrograms(
            IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_FindSuspiciousPrograms, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps BuildProgramList
        /// </summary>
        public SmrReturnCode BuildProgramList(
            IntPtr inst,
            IntPtr input_paths,
            out IntPtr programs)
        {
            Smr.Log(inst, input_paths);
            // programs is an out parameter, so it is assigned even when Check then reports a
            // failure. Do not rely on it in that case.
            return Invoke
                .HResult(_BuildProgramList, inst, input_paths, out programs)
                .Check();
        }

        /// <summary>
        /// Wraps Abort
        /// </summary>
        public SmrReturnCode Abort(
            IntPtr inst)
        {
            Smr.Log(inst);
            return Invoke.HResult(_Abort, inst).Check();
        }

        /// <summary>
        /// Wraps SaveUndoInfo
        /// </summary>
        public SmrReturnCode SaveUndoInfo(
            IntPtr inst,
            IntPtr programs,
            string undo_file)
        {
            Smr.Log(inst, programs, undo_file);
            // The native method takes the list first and the undo file path second. Keep that
            // order, because both arguments sit next to each other in the call.
            return Invoke.HResult(_SaveUndoInfo, inst, programs, undo_file).Check();
        }

        /// <summary>
        /// Wraps RemovePrograms
        /// </summary>
        public SmrReturnCode RemovePrograms(
            IntPtr inst,
            IntPtr programs)
        {
            Smr.Log(inst, programs);
            return Invoke.HResult(_RemovePrograms, inst, programs).Check();
        }

        /// <summary>
        /// Wraps DeserializePrograms
        /// </summary>
        public IntPtr DeserializePrograms(
            IntPtr inst,
            string undo_file)
        {
            Smr.Log(inst, undo_file);
            IntPtr ret;
            // The list read from undo_file is what RestorePrograms below accepts.
            Invoke.HResult(_DeserializePrograms, inst, undo_file, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps RestorePrograms
        /// </summary>
        public SmrReturnCode RestorePrograms(
            IntPtr inst,
            IntPtr programs)
        {
            Smr.Log(inst, programs);
            return Invoke.HResult(_RestorePrograms, inst, programs).Check();
        }
    }
}
