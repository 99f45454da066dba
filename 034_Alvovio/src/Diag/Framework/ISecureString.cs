namespace Alvovio.Diag.Framework
{
    //using IDisposable.Dispose() to zero the memory making it harder for a memory grab to
    //get the buffer.
    //https://www.infobyte.com.ar/wp-content/uploads/2016/03/Finding_Sensitive_Information_on_Authentication_Process.pdf
    //
    //https://msdn.microsoft.com/en-us/library/system.security.securestring(v=vs.110).aspx

    public interface ISecureString : System.IDisposable
    {
        string GetStringInsecure();
        /// <summary>
        /// Each returned block is disposable and belongs to the caller, who must dispose it.
        /// </summary>
        IUnmanagedMemoryBlock GetAnsiStrForPInvoke();
        IUnmanagedMemoryBlock GetUnicodeStrForPInvoke();

        /// <summary>
        /// The clone is a separate disposable object and needs its own Dispose.
        /// </summary>
        ISecureString Clone();
    }

    public interface IUnmanagedMemoryBlock : System.IDisposable
    {
        int Length { get; }
        System.IntPtr Ptr { get; }
        System.IntPtr PtrAt(int offset);
    }
}
