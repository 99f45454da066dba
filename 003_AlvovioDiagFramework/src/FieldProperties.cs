namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Sizes the table definitions give their string columns (FieldEnum MaxLength).
    /// </summary>
    public static class FieldProperties
    {
        public const int DefaultStrLength = 255;
        public const int DefaultFileNameLength = 260;
    }
}
