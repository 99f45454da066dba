namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A product name: an LtString whose text comes from the collected data.
    /// </summary>
    public class LtStringProd : LtString
    {
        public LtStringProd(string id) : base(id)
        {
        }

        public static implicit operator LtStringProd(string id)
        {
            return id == null ? null : new LtStringProd(id);
        }
    }
}
