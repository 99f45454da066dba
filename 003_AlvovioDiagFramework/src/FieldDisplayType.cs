using System;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// The display type of one selected column, kept with a query so the view can set up its
    /// column (serialized with SqlSelectSerialize).
    /// </summary>
    public class FieldDisplayType {
        public string FieldName { get; set; }
        public string DisplayTypeFullName { get; set; }

        public FieldDisplayType() {
        }

        public FieldDisplayType(string fieldName, Type displayType) {
            FieldName = fieldName;
            DisplayTypeFullName = displayType.FullName;
        }

        public FieldDisplayType(Field field) {
            FieldName = String.IsNullOrEmpty(field.NewName) ? field.FieldEnum.ToString() : field.NewName;
            DisplayTypeFullName = field.DisplayTypeFullName;
        }
    }
}
