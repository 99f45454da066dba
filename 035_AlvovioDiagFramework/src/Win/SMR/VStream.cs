using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table structure for a COM object that subclasses IStream
    struct VStream
    {
        // Note that the base methods are intentionally omited here.
        // VStream is assumed to be the first member of some 
        // other struct that declares itself a subclass of VStream.
        IntPtr _GetSize;
        /// <summary>
        /// The six slots must keep native order.
        /// </summary>
        IntPtr _SetSize;
        IntPtr _GetPosition;
        IntPtr _SetPosition;
        IntPtr _Write;
        IntPtr _Read;

        /// <summary>
        /// Wraps GetSize
        /// </summary>
        public Int64 GetSize(IntPtr inst)
        {
            Smr.Log(inst);
            Int64 ret;
            // The size is read only after Check passes.
            Invoke.HResult(_GetSize, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps SetSize. Any failing result code is raised by Check.
        /// </summary>
        public SmrReturnCode SetSize(IntPtr inst, Int64 size)
        {
            Smr.Log(inst, size);
            return Invoke.HResult(_SetSize, inst, size).Check();
        }

        /// <summary>
        /// Wraps GetPosition. The position is read only after Check passes.
        /// </summary>
        public Int64 GetPosition(IntPtr inst)
        {
            Smr.Log(inst);
            Int64 ret;
            Invoke.HResult(_GetPosition, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps SetPosition. The position is an absolute 64-bit offset.
        /// </summary>
        public SmrReturnCode SetPosition(IntPtr inst, Int64 position)
        {
            Smr.Log(inst, position);
            return Invoke.HResult(_SetPosition, inst, position).Check();
        }

        /// <summary>
        /// Wraps Write. n_bytes should not exceed data.Length, because the native side reads that
        /// many bytes from the array.
        /// </summary>
        public SmrReturnCode Write(
            IntPtr inst,
            byte[] data,
            int n_bytes)
        {
            Smr.Log(inst, data, n_bytes);
            return Invoke.HResult(_Write, inst, data, n_bytes).Check();
        }

        /// <summary>
        /// Wraps Read. n_bytes goes in as the requested count and comes back as the count actually
        /// read. For example, asking for 4096 bytes near the end of the stream may return 100.
        /// </summary>
        public Int32 Read(IntPtr inst, byte[] data, int n_bytes)
        {
            Smr.Log(inst, data, n_bytes);
            Invoke.HResult(_Read, inst, data, ref n_bytes).Check();
            return n_bytes;
        }

    }
}
