namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Kind of result a report gives (Status).
    /// </summary>
    public interface IResult {
    }
}
