/*
 * Maps one MsiFeatureTbl row onto properties and finds a row by feature name through the inherited
 * Lookup.
 */
using System;
using System.Linq;

namespace Alvovio.Diag.Tables {
    public class MsiFeature : Framework.TableRow<MsiFeature, MsiFeatureTbl> {
        [Framework.FieldProperty(typeof(MsiFeatureTbl), MsiFeatureTbl.Fields.ProductGuid_LTH)]
        public string ProductGuid { get; set; }

        [Framework.FieldProperty(typeof(MsiFeatureTbl), MsiFeatureTbl.Fields.FeatureName_LTH)]
        public string FeatureName { get; set; }

        [Framework.FieldProperty(typeof(MsiFeatureTbl), MsiFeatureTbl.Fields.ParentFeatureName_LTH)]
        public string ParentFeatureName { get; set; }

        /// <summary>
        /// The install state is kept twice, as the integer InstallStateI and the string
        /// InstallState, each bound to its own column; nothing in this class derives one from the
        /// other.
        /// </summary>
        [Framework.FieldProperty(typeof(MsiFeatureTbl), MsiFeatureTbl.Fields.InstallStateI)]
        public int InstallStateI { get; set; }

        [Framework.FieldProperty(typeof(MsiFeatureTbl), MsiFeatureTbl.Fields.InstallState_LTHD)]
        public string InstallState { get; set; }

        /// <summary>
        /// Starts each string as String.Empty and InstallStateI at 0, so a new instance has no null
        /// properties.
        /// </summary>
        public MsiFeature() {
            this.ProductGuid = String.Empty;
            this.FeatureName = String.Empty;
            this.ParentFeatureName = String.Empty;
            this.InstallStateI = 0;
            this.InstallState = String.Empty;
        }

        /// <summary>
        /// Look up a MSI Feature row
        /// </summary>
        public static MsiFeature Lookup(Framework.Db db, string featureName) {
            // Only FeatureName_LTH is filtered and ProductGuid is not, so when several products
            // share a feature name, the inherited Lookup decides which single row is returned.
            Framework.SqlWhere where = new Framework.SqlWhere();
            where.And( MsiFeatureTbl.FeatureName_LTH, Framework.SqlWhere.Operator.Equal, featureName);

            return MsiFeature.Lookup( db, where);
        }
    }
}
