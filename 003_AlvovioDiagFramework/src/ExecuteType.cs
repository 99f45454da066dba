namespace Alvovio.Diag.Framework {
    /// <summary>
    /// How SqlInst.ExecuteRows runs its select; the rows are read through a data reader.
    /// </summary>
    public enum ExecuteType {
        Reader
    }
}
