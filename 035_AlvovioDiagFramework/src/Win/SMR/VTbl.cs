/*
 * Structs whose fields mirror native function-pointer tables, and whose methods call through those
 * pointers for the reputation-query and submission objects. CSymBase reads each struct from native
 * memory with Marshal.PtrToStructure, at an offset just past the base table. Each wrapper follows
 * the same path: it hands its arguments to Smr.Log, which currently does nothing. It then calls
 * Invoke.HResult with the stored pointer, the native instance and the arguments, and passes the
 * returned code through Check. The instance pointer is always the first argument, so a struct is
 * only meaningful with the instance whose table it was read from.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// Sequential layout is needed because PtrToStructure copies pointer-sized slots in declaration
    /// order, so field order must match the native slot order exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VReputationQuery
    {
        #region vtbl
        /// <summary>
        /// Slot order is set by these fields, not by the order of the methods below;
        /// _AddToQueryFileTarget sits before _AddToQueryCollection, and swapping these two fields
        /// would make each method call the other native function.
        /// </summary>
        private IntPtr _BeginQuery;
        private IntPtr _AddToQueryFileTarget;
        private IntPtr _AddToQueryCollection;
        private IntPtr _SubmitQuery;
        private IntPtr _WaitForResults;
        private IntPtr _GetResult;
        #endregion

        public SmrReturnCode BeginQuery(IntPtr inst, string cat, string reputation_server, string user_agent, IntPtr proxy_info)
        {
            Smr.Log(inst, cat, reputation_server, user_agent, proxy_info);
            // Check's result is returned, so callers see success codes other than plain success
            // (Smr compares against values such as S_Updated elsewhere).
            return Invoke.HResult(_BeginQuery, inst, cat, reputation_server, user_agent, proxy_info).Check();
        }

        public SmrReturnCode AddToQueryCollection(IntPtr inst, IntPtr file_info)
        {
            Smr.Log(inst, file_info);
            return Invoke.HResult(_AddToQueryCollection, inst, file_info).Check();
        }

        public SmrReturnCode AddToQueryFileTarget(IntPtr inst, IntPtr file)
        {
            Smr.Log(inst, file);
            return Invoke.HResult(_AddToQueryFileTarget, inst, file).Check();
        }

        public SmrReturnCode SubmitQuery(IntPtr inst)
        {
            Smr.Log(inst);
            return Invoke.HResult(_SubmitQuery, inst).Check();
        }

        public SmrReturnCode WaitForResults(IntPtr inst, uint timeout_ms)
        {
            Smr.Log(inst, timeout_ms);
            // The uint timeout is cast to int; in an unchecked context a value above int.MaxValue
            // wraps, for example 0xFFFFFFFF becomes -1.
            return Invoke.HResult(_WaitForResults, inst, (int)timeout_ms).Check();
        }

        public IntPtr GetResult(IntPtr inst, byte[] file_sha256_hash, uint timeout_ms)
        {
            Smr.Log(inst, file_sha256_hash, timeout_ms);
            // The native call always gets exactly 32 bytes: a shorter input is zero-padded, so a
            // 20-byte array fills bytes 0–19 and leaves bytes 20–31 zero, and a longer input is
            // truncated to its first 32 bytes. A null array throws when its Length is read.
            byte[] hash = new byte[32];
            Array.Copy(file_sha256_hash, hash, Math.Min(32, file_sha256_hash.Length));

            IntPtr ret = IntPtr.Zero;
            // Unlike WaitForResults, the timeout is passed here as a uint without conversion; the
            // result pointer comes back through the out parameter, and Check's return value is
            // discarded.
            Invoke.HResult(_GetResult, inst, hash, timeout_ms, out ret).Check();
            return ret;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct VSubmissionControl
    {
        #region vtbl
        /// <summary>
        /// Thirteen slots; their order must match the native table, as with the other structs.
        /// </summary>
        private IntPtr _SetUserAgent;
        private IntPtr _SetProductInfo;
        private IntPtr _SetComponentInfo;
        private IntPtr _SetUpdateURL;
        private IntPtr _SetTempPath;
        private IntPtr _AddSubmissionType;
        private IntPtr _LoadSCD;
        private IntPtr _IsSubmissionEnabled;
        private IntPtr _GetSCDSequence;
        private IntPtr _ShouldSubmitNextItem;
        private IntPtr _GetMaxHeaderSize;
        private IntPtr _GetMaxFileSize;
        private IntPtr _GetSubmissionServerInfo;
        #endregion

        public SmrReturnCode SetUserAgent(IntPtr inst, string user_agent)
        {
            Smr.Log(inst, user_agent);
            return Invoke.HResult(_SetUserAgent, inst, user_agent).Check();
        }

        public SmrReturnCode SetProductInfo(IntPtr inst, string name, string version)
        {
            Smr.Log(inst, name, version);
            return Invoke.HResult(_SetProductInfo, inst, name, version).Check();
        }

        public SmrReturnCode SetComponentInfo(IntPtr inst, string name, string version)
        {
            Smr.Log(inst, name, version);
            return Invoke.HResult(_SetComponentInfo, inst, name, version).Check();
        }

        public SmrReturnCode SetUpdateURL(IntPtr inst, string uri, IntPtr proxy_info, bool validate_package)
        {
            Smr.Log(inst, uri, proxy_info, validate_package);
            return Invoke.HResult(_SetUpdateURL, inst, uri, proxy_info, validate_package).Check();
        }

        public SmrReturnCode SetTempPath(IntPtr inst, string temp_path)
        {
            Smr.Log(inst, temp_path);
            return Invoke.HResult(_SetTempPath, inst, temp_path).Check();
        }

        public SmrReturnCode AddSubmissionType(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            return Invoke.HResult(_AddSubmissionType, inst, submission_type).Check();
        }

        public SmrReturnCode LoadSCD(IntPtr inst, IntPtr xml_stream)
        {
            Smr.Log(inst, xml_stream);
            return Invoke.HResult(_LoadSCD, inst, xml_stream).Check();
        }

        public IntPtr GetSCDSequence(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret = IntPtr.Zero;
            Invoke.HResult(_GetSCDSequence, inst, out ret).Check();
            return ret;
        }

        public bool IsSubmissionEnabled(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            bool ret = false;
            // The answer comes from the out parameter, not from the return code; if Check does not
            // throw, ret holds what the native side wrote.
            Invoke.HResult(_IsSubmissionEnabled, inst, submission_type, out ret).Check();
            return ret;
        }

        public bool ShouldSubmitNextItem(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            bool ret = false;
            Invoke.HResult(_ShouldSubmitNextItem, inst, submission_type, out ret).Check();
            return ret;
        }

        public uint GetMaxHeaderSize(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            Int32 ret = 0;
            // The native value arrives as Int32 and is reinterpreted as uint, so -1 would come
            // back as 4294967295.
            Invoke.HResult(_GetMaxHeaderSize, inst, submission_type, out ret).Check();
            return (uint)ret;
        }

        public uint GetMaxFileSize(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            Int32 ret = 0;
            Invoke.HResult(_GetMaxFileSize, inst, submission_type, out ret).Check();
            return (uint)ret;
        }

        public IntPtr GetSubmissionServerInfo(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            IntPtr ret = IntPtr.Zero;
            Invoke.HResult(_GetSubmissionServerInfo, inst, submission_type, out ret).Check();
            return ret;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct VSubmissionInfo
    {
        #region vtbl
        /// <summary>
        /// Only two slots, read from the position the caller's offset points to.
        /// </summary>
        private IntPtr _AddHeader;
        private IntPtr _SetData;
        #endregion

        public SmrReturnCode AddHeader(IntPtr inst, string header_name, string header_value)
        {
            Smr.Log(inst, header_name, header_value);
            return Invoke.HResult(_AddHeader, inst, header_name, header_value).Check();
        }

        public SmrReturnCode SetData(IntPtr inst, IntPtr input_stream)
        {
            Smr.Log(inst, input_stream);
            return Invoke.HResult(_SetData, inst, input_stream).Check();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct VSubmitData
    {
        #region vtbl
        private IntPtr _ObfuscateForSubmission;
        private IntPtr _Initialize;
        private IntPtr _CreateSubmission;
        private IntPtr _Submit;
        private IntPtr _SubmitAsync;
        private IntPtr _WaitForAsyncOps;
        #endregion

        public byte[] ObfuscateForSubmission(IntPtr inst, IntPtr input_stream, IntPtr output_stream)
        {
            Smr.Log(inst, input_stream, output_stream);
            // A fixed 16-byte buffer is allocated here and filled by the native call; the caller
            // gets it back as is, whatever the native side wrote.
            byte[] hash = new byte[16];
            Invoke.HResult(_ObfuscateForSubmission, inst, input_stream, output_stream, hash).Check();
            return hash;
        }

        public SmrReturnCode Initialize(IntPtr inst, IntPtr submission_control, IntPtr proxy_info)
        {
            Smr.Log(inst, submission_control, proxy_info);
            return Invoke.HResult(_Initialize, inst, submission_control, proxy_info).Check();
        }

        public IntPtr CreateSubmission(IntPtr inst, string submission_type)
        {
            Smr.Log(inst, submission_type);
            IntPtr ret = IntPtr.Zero;
            // The new submission comes back as a raw pointer; this wrapper neither wraps nor
            // releases it.
            Invoke.HResult(_CreateSubmission, inst, submission_type, out ret).Check();
            return ret;
        }

        public SmrReturnCode Submit(IntPtr inst, IntPtr submission_info)
        {
            Smr.Log(inst, submission_info);
            return Invoke.HResult(_Submit, inst, submission_info).Check();
        }

        public SmrReturnCode SubmitAsync(IntPtr inst, IntPtr submission_info)
        {
            Smr.Log(inst, submission_info);
            return Invoke.HResult(_SubmitAsync, inst, submission_info).Check();
        }

        public SmrReturnCode WaitForAsyncOps(IntPtr inst, uint timeout_ms)
        {
            Smr.Log(inst, timeout_ms);
            // Here the timeout is widened to long, which keeps every uint value unchanged, unlike
            // the int cast in WaitForResults.
            return Invoke.HResult(_WaitForAsyncOps, inst, (long)timeout_ms).Check();
        }
    }
}
