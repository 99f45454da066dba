/*
 * Holds one VSS writer row and binds its seven properties to VSSWritersTbl columns, so that the
 * numeric error and state codes sit beside their text forms.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VSSWriters : TableRow<VSSWriters, VSSWritersTbl>
    {
        #pragma warning disable 0659
        // No Equals operator is needed
        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterName_LTH)]
        public string Name { get; set; }

        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterId_LTH)]
        public string Id { get; set; }

        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSInstId_LTH)]
        public string InstId { get; set; }

        /// <summary>
        /// Integer code for the error, held in a separate column from ErrorStr. Nothing here keeps
        /// the two in step.
        /// </summary>
        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterErrorI)]
        public int ErrorI { get; set; }

        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterError_LTHD)]
        public string ErrorStr { get; set; }

        /// <summary>
        /// Same split as ErrorI and ErrorStr, with StateStr holding the text form.
        /// </summary>
        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterStateI)]
        public int StateI { get; set; }

        [FieldProperty(typeof(VSSWritersTbl), VSSWritersTbl.Fields.VSSWriterState_LTHD)]
        public string StateStr { get; set; }
    }
}
