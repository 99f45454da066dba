using System;

namespace Alvovio.Help.Factory
{
    /// <summary>
    /// A simple class containing information about a single type.
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// Both properties are unchecked settable fields, so either stays null until a caller
        /// assigns it.
        /// </summary>
        private Type myType;
        /// <summary>
        /// The real System.Type of a type.
        /// </summary>
        public Type Type
        {
            get { return myType; }
            set { myType = value; }
        }

        private string myName;
        /// <summary>
        /// Operation name which will be used to look up in the element-to-operation
        /// mapping file.
        /// </summary>
        public string Name
        {
            get { return myName; }
            set { myName = value; }
        }
    }
}
