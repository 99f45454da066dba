/*
 * Maps one DCOM application configuration row of DCOMTbl onto properties, each linked to its
 * column by attribute, with no methods of its own.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class DCOM : TableRow<DCOM, DCOMTbl>
    {
        #region Properties
        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.AppID_LTH)]
        public string AppID { get; set; }

        /// <summary>
        /// This property names two columns, the ordinal AuthenticationLevelI and the text
        /// AuthenticationLevel_LTHD, so a single AuthLevelType value is tied to both an ordinal and
        /// a text column.
        /// </summary>
        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.AuthenticationLevelI, DCOMTbl.Fields.AuthenticationLevel_LTHD)]
        public DCOMTbl.AuthLevelType AuthenticationLevel { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.Caption_LTH)]
        public string Caption { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.CustomSurrogate_LTH)]
        public string CustomSurrogate { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.Description_LTH)]
        public string Description { get; set; }

        /// <summary>
        /// EnableAtStorageActivation and UseSurrogate are held as strings rather than booleans,
        /// matching the TEXT type of their columns in DCOMTbl.
        /// </summary>
        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.EnableAtStorageActivation_LTH)]
        public string EnableAtStorageActivation { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.LocalService_LTH)]
        public string LocalService { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.RemoteServerName_LTH)]
        public string RemoteServerName { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.RunAsUser_LTH)]
        public string RunAsUser { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.ServiceParameters_LTH)]
        public string ServiceParameters { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.SettingID_LTH)]
        public string SettingID { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.UseSurrogate_LTH)]
        public string UseSurrogate { get; set; }

        /// <summary>
        /// In DCOMTbl, LaunchPermission and AccessPermission are the only columns declared with
        /// FieldIndex.NONE and a 30 argument.
        /// </summary>
        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.LaunchPermission_LTH)]
        public string LaunchPermission { get; set; }

        [FieldProperty(typeof(DCOMTbl), DCOMTbl.Fields.AccessPermission_LTH)]
        public string AccessPermission { get; set; }

        #endregion
    }
}
