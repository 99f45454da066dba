namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Constants of Windows' windef.h.
    /// </summary>
    public static class WinDef
    {
        /// <summary>The longest path, in characters, the classic file API takes.</summary>
        public const uint MAX_PATH = 260;
    }
}
