/*
 * Turns a field value of any type into its display string.
 */
namespace Alvovio.Diag.Framework
{
    public interface IFieldConverter
    {
        string Convert (object value);
    }
}
