/*
 * Declares an internal contract for types that expose view-defining SQL text through a read-only
 * property.
 */
namespace Alvovio.Diag.Framework
{
    interface IDbView
    {
        string ViewSql { get; }
    }
}
