/*
 * Defines a stored record of definition dates: NISDefinitionDates is a database-variable class
 * holding a list of DefinitionDate entries, each a name, a value name and a date-revision string.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using System.Xml.XPath;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Built with the default constructor, the list starts empty rather than null.
    /// </summary>
    public class NISDefinitionDates : DbVarClass<NISDefinitionDates> {

       #region DbVarClass<NISDefinitionDates> Overrides
        protected override string Dll {
            get {
                return "EPMP.dll";
            }
        }
        #endregion

       #region sqlite db table columns

        public List<DefinitionDate> DefinitionDatesList { get; set; }
        #endregion

        //default ctor
        public NISDefinitionDates() {
            DefinitionDatesList = new List<DefinitionDate>();
        } 
    }

    public class DefinitionDate {
        #region sqlite db table columns

        public string Name { get; set; }
        public string ValueName { get; set; }
        public string DateRevision { get; set; }
        #endregion

        //default ctor
        public DefinitionDate() {
            // Empty strings instead of null, so readers can use the values without null checks.
            Name = string.Empty;
            ValueName = string.Empty;
            DateRevision = string.Empty;
        }

        //parameterized ctor
        public DefinitionDate(string name, string valueName, string dateRevision) {
            // Arguments are stored as given, null included.
            Name = name;
            ValueName = valueName;
            DateRevision = dateRevision;         
        }
    }
}
