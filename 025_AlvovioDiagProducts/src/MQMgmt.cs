using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The queues of Message Queuing and their message counts, read through its management call
    /// MQMgmtGetInfo (mqrt.dll). Each method gives false when the call fails (no Message Queuing,
    /// no such queue).
    /// </summary>
    public static class MQMgmt
    {
        const uint PROPID_MGMT_MSMQ_ACTIVEQUEUES = 1;
        const uint PROPID_MGMT_MSMQ_PRIVATEQ = 2;
        const uint PROPID_MGMT_QUEUE_MESSAGE_COUNT = 7;
        const ushort VT_NULL = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct MQMGMTPROPS
        {
            public uint cProp;
            public IntPtr aPropID;
            public IntPtr aPropVar;
            public IntPtr aStatus;
        }

        [DllImport("mqrt.dll", CharSet = CharSet.Unicode)]
        static extern int MQMgmtGetInfo(string pComputerName, string pObjectName, ref MQMGMTPROPS pMgmtProps);

        [DllImport("mqrt.dll")]
        static extern void MQFreeMemory(IntPtr pvMemory);

        /// <summary>A PROPVARIANT: the type, three reserved words, then the value (8 bytes in).</summary>
        static readonly int VariantSize = IntPtr.Size == 8 ? 24 : 16;

        /// <summary>Reads one property of a machine ("MACHINE") or queue ("QUEUE=format name") into a PROPVARIANT.</summary>
        static bool GetInfo(string computer, string objectName, uint propId, Func<IntPtr, bool> read)
        {
            IntPtr ids = Marshal.AllocHGlobal(4), variant = Marshal.AllocHGlobal(VariantSize), status = Marshal.AllocHGlobal(4);
            try
            {
                Marshal.WriteInt32(ids, (int)propId);
                for (int i = 0; i < VariantSize; i++) Marshal.WriteByte(variant, i, 0);
                Marshal.WriteInt16(variant, (short)VT_NULL);   // Message Queuing allocates the value
                var props = new MQMGMTPROPS { cProp = 1, aPropID = ids, aPropVar = variant, aStatus = status };
                if (MQMgmtGetInfo(string.IsNullOrEmpty(computer) ? null : computer, objectName, ref props) < 0)
                    return false;
                return read(variant);
            }
            finally
            {
                Marshal.FreeHGlobal(ids);
                Marshal.FreeHGlobal(variant);
                Marshal.FreeHGlobal(status);
            }
        }

        /// <summary>A VT_VECTOR | VT_LPWSTR value (a CALPWSTR: count, then the array), freed as it is read.</summary>
        static bool GetNames(string computer, uint propId, out List<string> names)
        {
            var list = new List<string>();
            bool ok = GetInfo(computer, "MACHINE", propId, variant =>
            {
                int count = Marshal.ReadInt32(variant, 8);
                IntPtr elems = Marshal.ReadIntPtr(variant, 8 + IntPtr.Size);
                for (int i = 0; i < count; i++)
                {
                    IntPtr name = Marshal.ReadIntPtr(elems, i * IntPtr.Size);
                    list.Add(Marshal.PtrToStringUni(name));
                    MQFreeMemory(name);
                }
                if (elems != IntPtr.Zero) MQFreeMemory(elems);
                return true;
            });
            names = list;
            return ok;
        }

        /// <summary>The path names of the private queues of the computer (the local one when empty).</summary>
        public static bool GetPrivateQueues(string computer, out List<string> queues)
        {
            try { return GetNames(computer, PROPID_MGMT_MSMQ_PRIVATEQ, out queues); }
            catch (Exception) { queues = new List<string>(); return false; }
        }

        /// <summary>
        /// The format names of the queues open on the local computer (the outgoing queues among them);
        /// the account the caller runs as is the one that reads them.
        /// </summary>
        public static bool GetOutboundQueues(string account, out List<string> queues)
        {
            try { return GetNames(null, PROPID_MGMT_MSMQ_ACTIVEQUEUES, out queues); }
            catch (Exception) { queues = new List<string>(); return false; }
        }

        /// <summary>
        /// The number of messages in a queue, named by its path name (a private queue) or by its
        /// format name (an outgoing queue).
        /// </summary>
        public static bool GetMessageCount(string queue, ref int count, bool isPathName)
        {
            string formatName = isPathName ? "DIRECT=OS:" + (queue.StartsWith("private$", StringComparison.OrdinalIgnoreCase) ? ".\\" : "") + queue : queue;
            int messages = 0;
            try
            {
                if (!GetInfo(null, "QUEUE=" + formatName, PROPID_MGMT_QUEUE_MESSAGE_COUNT, variant => { messages = Marshal.ReadInt32(variant, 8); return true; }))
                    return false;
            }
            catch (Exception) { return false; }
            count = messages;
            return true;
        }

        /// <summary>The number of messages in the local transactional dead-letter queue.</summary>
        public static bool InterrogateDeadXACT(out int count)
        {
            count = 0;
            return GetMessageCount(@"DIRECT=OS:.\system$;DEADXACT", ref count, false);
        }
    }
}
