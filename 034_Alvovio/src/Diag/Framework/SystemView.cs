namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Determines view of system - wow / native, or both
    /// </summary>
    public enum SystemView
    {
        /// <summary>
        /// Native view only
        /// </summary>
        Native = (1 << 0),
        /// <summary>
        /// On 64-bit OS, simulates 32-bit view
        /// </summary>
        Wow64,
        /// <summary>
        /// Both
        /// </summary>
        Both = Native | Wow64
    }
}
