/*
 * Describes one proactive service score as a psscore report row: a type name of at most 20
 * characters and a double score, with further properties coming from the ProductShortName base
 * class.
 */
namespace Alvovio.Diag.Reporting
{
    [ReportTable("psscore", IsForLuna = true, Options = (ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties),
        Comment = "The Proactive Service Score")]
    public class PsScore : ProductShortName
    {
        private string _type;
        private double _score;

        /// <summary>
        /// The JSON version reported for this row type is fixed at 0.
        /// </summary>
        public override int CurrentJsonVersion { get { return 0; } }

        [ReportColumn("type", Size = 20, Comment="The type of proactive service this is, such as ProtectionOverview, BcsPremier")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        [ReportColumn("score", Comment = "The score of the proactive service")]
        public double Score
        {
            get { return _score; }
            set { _score = value; }
        }
    }
}
