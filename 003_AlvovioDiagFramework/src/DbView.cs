/*
 * Abstract base for views, each of which supplies its SQL through ViewSql.
 */
namespace Alvovio.Diag.Framework
{
    abstract class DbView : IDbView
    {
        public abstract string ViewSql { get; }
    }
}
