using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// New score reason bean
    /// </summary>
    public class ScoreReason : DbVarClass<ScoreReason>
    {
        public ScoreReason() { }
        public ScoreReason(string reason) { Reason = reason; }
        public string Reason { get; set; }
    }
}
