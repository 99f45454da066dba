using System.Text;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Defines the base report test class.
    /// </summary>
    [Localize]
    public abstract class RptTest : NotifyPropertyChanged
    {
        /// <summary>
        /// Gets and sets the Id of test. This id is referenced by CVTest id attribute.
        /// </summary>
        [XmlIgnore]
        public string Id { get; set; }

        /// <summary>
        /// Translates resource strings to the target language.
        /// </summary>
        /// <param name="dbLang">Target database language to read strings.</param>
        /// <param name="isoLang">ISO language of the target.</param>
        public abstract void Translate(DbLang dbLang, string isoLang);

        /// <summary>
        /// Gets and sets the status of report test.
        /// </summary>
        public SdRptTbl.StatusType Status { get; set; }

        /// <summary>
        /// Initializes a new report test instance with the pass status.
        /// </summary>
        public RptTest()
        {
            // A new test is a Pass until a result is set.
            Status = SdRptTbl.StatusType.Pass;
        }

        /// <summary>
        /// Initializes a new report test instance with the specified status.
        /// </summary>
        public RptTest(string id, SdRptTbl.StatusType status)
        {
            this.Id = id;
            this.Status = status;
        }

        public abstract void CopyToClipboard(StringBuilder clipboardData);
    }
}
