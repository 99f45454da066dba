namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Common base of the XRef interfaces: marks a row class whose XRef table can be searched for
    /// missing rows.
    /// </summary>
    public interface IGetMissingXRef<T> where T : TableRow
    {
    }
}
