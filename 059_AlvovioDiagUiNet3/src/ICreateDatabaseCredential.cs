using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>Gives the database credential a credentials step edits (a product's wizard).</summary>
    public interface ICreateDatabaseCredential
    {
        DatabaseCredential CreateCredential();
    }
}
