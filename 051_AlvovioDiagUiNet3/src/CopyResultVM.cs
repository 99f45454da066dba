using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Shows what CopyFiles.CopyItems gives back: each file that was not copied with its error
    /// (a text id).
    /// </summary>
    [Localize]
    public class CopyResultVM : WindowViewModel<CopyResult>
    {
        [Localize]
        public class Failure
        {
            public string File { get; set; }
            [Localize]
            public LtString Error { get; set; }
        }

        public CopyResultVM(List<KeyValuePair<string, string>> results)
        {
            TitleStr = "CopyFiles_LT";
            FileStr = "File_LT";
            ErrorStr = "Error_LT";
            OkStr = "Ok_LT";
            Failures = (results ?? new List<KeyValuePair<string, string>>())
                .Select(r => new Failure { File = r.Key, Error = r.Value }).ToList();
            UpdateIsoText();
        }

        [Localize]
        public LtString TitleStr { get; private set; }
        [Localize]
        public LtString FileStr { get; private set; }
        [Localize]
        public LtString ErrorStr { get; private set; }
        [Localize]
        public LtString OkStr { get; private set; }

        [Localize]
        public List<Failure> Failures { get; private set; }
    }
}
