/*
 * Holds one test row for display: result, test name and information as localizable text, plus the
 * score already turned into a string, all filled once by the constructor.
 */
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui
{
      [Localize]
      public class LpTest_Translated : NotifyPropertyChanged
      {
         private LtString result;
         [LocalizeFromCollected]
         public LtString Result
         {
            get { return result; }
            set { result = value; }
         }


         private LtString test;
         [LocalizeFromCollected]
         public LtString Test
         {
            get { return test; }
            set { test = value; }
         }


         private LtString information;
         [LocalizeFromCollected]
         public LtString Information
         {
            get { return information; }
            set { information = value; }
         }

         private string score;
         public string Score
         {
            get { return score; }
            set { score = value; }
         }

         public LpTest_Translated(string _status, string _test, string _info, int _score)
         {
            // Plain strings are assigned to LtString properties here, so each one goes through an
            // implicit string-to-LtString conversion.
            this.Result = _status;
            this.Test = _test;
            this.Information = _info;
            // The integer score is stored as text, so a score of -100 becomes "-100".
            this.Score = _score.ToString();
         }

      }
}
