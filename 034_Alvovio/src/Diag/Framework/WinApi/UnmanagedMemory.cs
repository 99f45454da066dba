using System;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>A buffer of native memory for a Windows call; disposing frees it.</summary>
    public class UnmanagedMemory : IDisposable
    {
        public UnmanagedMemory(int size)
        {
            Ptr = Marshal.AllocHGlobal(size);
            Size = size;
        }

        public IntPtr Ptr { get; private set; }
        public int Size { get; private set; }

        /// <summary>Make the buffer at least size bytes; the contents are not kept.</summary>
        public void Expand(int size)
        {
            if (size <= Size)
                return;
            Marshal.FreeHGlobal(Ptr);
            Ptr = Marshal.AllocHGlobal(size);
            Size = size;
        }

        /// <summary>
        /// Read a string that the buffer holds by reference: at offset a USHORT byte length, then a USHORT
        /// offset of the UTF-16 characters from the start of the buffer.
        /// </summary>
        public string ReadStringUniIndirect(int offset)
        {
            int length = (ushort)Marshal.ReadInt16(Ptr, offset);
            int start = (ushort)Marshal.ReadInt16(Ptr, offset + 2);
            if (length == 0 || start + length > Size)
                return "";
            return Marshal.PtrToStringUni(new IntPtr(Ptr.ToInt64() + start), length / 2);
        }

        public static explicit operator IntPtr(UnmanagedMemory memory)
        {
            return memory.Ptr;
        }

        public void Dispose()
        {
            if (Ptr != IntPtr.Zero)
                Marshal.FreeHGlobal(Ptr);
            Ptr = IntPtr.Zero;
            Size = 0;
        }
    }

    /// <summary>A block of native memory of known length; disposing zeroes and frees it.</summary>
    public abstract class UnmanagedMemoryBlock : IUnmanagedMemoryBlock
    {
        public IntPtr Ptr { get; protected set; }
        public int Length { get; protected set; }

        public IntPtr PtrAt(int offset)
        {
            if (offset < 0 || offset > Length)
                throw new ArgumentOutOfRangeException("offset");
            return new IntPtr(Ptr.ToInt64() + offset);
        }

        protected void Zero()
        {
            for (int i = 0; i < Length; i++)
                Marshal.WriteByte(Ptr, i, 0);
        }

        public abstract void Dispose();
    }

    /// <summary>A block from the process heap (LocalAlloc/GlobalAlloc), which can grow.</summary>
    public class HGlobalMemoryBlock : UnmanagedMemoryBlock
    {
        public HGlobalMemoryBlock(int length)
        {
            Ptr = Marshal.AllocHGlobal(length);
            Length = length;
        }

        /// <summary>Take over a block that a Windows call allocated.</summary>
        public HGlobalMemoryBlock(IntPtr ptr, int length)
        {
            Ptr = ptr;
            Length = length;
        }

        /// <summary>Grow or shrink the block; the contents are not kept.</summary>
        public void Reallocate(int length)
        {
            Dispose();
            Ptr = Marshal.AllocHGlobal(length);
            Length = length;
        }

        public override void Dispose()
        {
            if (Ptr == IntPtr.Zero)
                return;
            Zero();
            Marshal.FreeHGlobal(Ptr);
            Ptr = IntPtr.Zero;
            Length = 0;
        }
    }
}
