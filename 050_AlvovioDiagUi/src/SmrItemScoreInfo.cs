namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Class to store Score Information
    /// </summary>
    public class SmrItemScoreInfo
    {
        /// <summary>
        /// Gets or sets the Score_lth of the score item
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// Gets or sets the Test field of the score item
        /// </summary>
        public string Test { get; set; }

        /// <summary>
        /// Gets or sets the Result field of the score item
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the Info field of the score item
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// Initializes SmrItemScoreInfo
        /// </summary>
        public SmrItemScoreInfo()
        {
        }

        /// <summary>
        /// Initializes SmrItemScoreInfo
        /// </summary>
        /// <param name="score">The value for Score</param>
        /// <param name="test">The value for Test</param>
        /// <param name="result">The value for Result</param>
        /// <param name="info">The value for Info</param>
        public SmrItemScoreInfo(int score, string test, string result, string info)
        {
            // Plain data holder; values are stored as given, with no checks for range or null.
            this.Score = score;
            this.Test = test;
            this.Result = result;
            this.Info = info;
        }
    }
}
