/*
 * Holds one video controller row. It has twenty-one properties, each bound by FieldProperty to the
 * same-named VideoControllerTbl column with the _LTH suffix added, and TableRow is typed with this
 * class and that table.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VideoController : TableRow<VideoController, VideoControllerTbl>
    {
        #pragma warning disable 0659
        // No Equals operator is needed
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.Name_LTH)]
        public string Name { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.Description_LTH)]
        public string Description { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.PNPDeviceID_LTH)]
        public string PNPDeviceID { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.AdapterCompatibility_LTH)]
        public string AdapterCompatibility { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.AdapterDACType_LTH)]
        public string AdapterDACType { get; set; }

        /// <summary>
        /// Stored as text, like every column except ErrorCleared, to match the Char type in
        /// VideoControllerTbl. Any arithmetic on the size needs a parse first.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.AdapterRAM_LTH)]
        public string AdapterRAM { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.Availability_LTH)]
        public string Availability { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.Caption_LTH)]
        public string Caption { get; set; }

        /// <summary>
        /// Horizontal and vertical resolution are separate text columns, so a mode of 1920 by 1080
        /// is held as the two strings 1920 and 1080.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.CurrentHorizontalResolution_LTH)]
        public string CurrentHorizontalResolution { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.CurrentVerticalResolution_LTH)]
        public string CurrentVerticalResolution { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.DeviceID_LTH)]
        public string DeviceID { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.VideoModeDescription_LTH)]
        public string VideoModeDescription { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.VideoProcessor_LTH)]
        public string VideoProcessor { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.InstalledDisplayDrivers_LTH)]
        public string InstalledDisplayDrivers { get; set; }

        /// <summary>
        /// This is text, not an integer, so codes compare as strings: 43 and 043 would not be
        /// equal.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.LastErrorCode_LTH)]
        public string LastErrorCode { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.Status_LTH)]
        public string Status { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.StatusInfo_LTH)]
        public string StatusInfo { get; set; }

        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.DriverVersion_LTH)]
        public string DriverVersion { get; set; }

        /// <summary>
        /// A date kept as text sorts by character, not by time, unless it is parsed first.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.DriverDate_LTH)]
        public string DriverDate { get; set; }

        /// <summary>
        /// The only bool property, matching the single Boolean column in VideoControllerTbl.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.ErrorCleared_LTH)]
        public bool ErrorCleared { get; set; }

        /// <summary>
        /// The last property, bound to the last Fields member. Property order here follows the enum
        /// order.
        /// </summary>
        [FieldProperty(typeof(VideoControllerTbl), VideoControllerTbl.Fields.ErrorDescription_LTH)]
        public string ErrorDescription { get; set; }
    }
}
