/*
 * Scores load-point files with fixed point values. The shown test flags names with more than one
 * extension in their last 10 characters. It returns an SmrLpTest row carrying the file UID, the
 * score, a localized result text and a Yes/No pass flag.
 */
namespace Alvovio.Diag.Smr
{
    using System;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.WinApi;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Tables;
    using Alvovio.Help.DC;

    public class LpaTests
    {
        private const int LP_CHK_FILE_LASTDAYS = -60;
        private const int LP_FILE_NOGUID = -300;
        private const int LP_FILE_CERT_BAD = -200;
        private const int LP_FILE_CERT_NONE = -50;
        private const int LP_FILE_SIZE_BAD = -50;
        private const int LP_FILE_VERS_NONE = -50;
        private const int LP_FILE_VERS_1 = -30;
        private const int LP_FILE_COMPANY_BAD = -50;

        public const int LP_FILE_EXT_BAD = -105;
        // in some of anti-threat files they have names ???.dta.<gibberish>,
        // this is to check if there're more than 1 extension in the file name

        //Reputation-codes
        private const int RepUnproven = 0;        // Not listed
        private const int RepTrustSome = 200;       // Trust Some
        private const int RepAlvovioTrusted = 300;       // Trust Many
        private const int RepNoTrustSome = -400;      // Do Not Trust
        private const int RepNoTrustMany = -500;      // Do Not Trust

        private const int LP_REGVALUE_POS = -20;
        private const int LP_FILE_PROTECTED = 250;

        private const int LP_FILE_CERT_GOOD = 300;
        private const int LP_FILE_SIZE_GOOD = 0;
        private const int LP_FILE_SIZE_GOOD_SMALL = 100;
        private const int LP_CHK_FILE_GREATER_LASTDAYS = 150;
        private const int LP_CHK_FILE_LASTGOODDAYS = 60;

        /// <summary>
        /// Here "Yes" means the suspicious trait was found, not that the file passed.
        /// </summary>
        public const string LpTestYes = "Yes_LT";
        public const string LpTestNo = "No_LT";

        [TESTED]
        public Tables.SmrLpTest IsFileDoubleExt(IFileInfo file)
        {
            int score = 0;
            string pass = LpTestNo;
            int extCount = CountExtensions(file.Name);
            string result = LtString.Format("SmrTestNExtensions_LT", extCount);
            if (extCount > 1)
            {
                score = LP_FILE_EXT_BAD;
                pass = LpTestYes;
            }
            return new Tables.SmrLpTest(file.UID, score, "SmrTestMultipleExtensions_LT", result, pass);
        }

        /// <summary>
        /// Counts dots only in the last 10 characters, or in the whole name when it is shorter.
        /// "archive.tar.gz" keeps "ive.tar.gz" and gives 2. "setup.exe" gives 1. Dots earlier than
        /// the last 10 characters are not counted.
        /// </summary>
        public static int CountExtensions(string filename)
        {
            string last10Chars = (filename.Length < 10)
                ? filename
                : filename.Substring(filename.Length - 10);
            string[] parts = last10Chars.Split('.');
            return parts.Length - 1;
        }
    }
}
