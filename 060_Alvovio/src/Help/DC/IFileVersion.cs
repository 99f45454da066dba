/*
 * Read-only version-resource fields for one file, such as description, company, product and
 * version strings. FileUID ties the record back to a file, and Collected is a separate flag.
 */
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// The old NGS file version class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IFileVersion
    {
        long FileUID { get; }
        string Version { get; }
        string FileDescription { get; }
        string Comments { get; }
        string CompanyName { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        bool Collected { get; }
    }
}
