#region

using System;
using System.Reflection;
using System.Runtime.InteropServices;

#endregion

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A Wrapper class to get the Reflection of Public Property of a class
    /// </summary>
    public class RcPropertyInfo
    {
        // Stores the Property of class.
        private readonly PropertyInfo _PropertyInfo;
        #pragma warning disable 169
        // Stores the Child Property when you have Nested data. Example for Property1.SubProperty1.Value2,
        // the parent will store the Property1.Value1 and child will store the nested SubProperty1.Value2
        internal RcPropertyInfo Child { get; set; }
        #pragma warning restore 169
        public RcPropertyInfo(PropertyInfo propertyInfo)
        {
            _PropertyInfo = propertyInfo;
        }
        public RcPropertyInfo(PropertyInfo propertyInfo, RcPropertyInfo child) : this(propertyInfo)
        {
            Child = child;
        }
        public object GetValue(object obj)
        {
            var parentData = _PropertyInfo.GetValue(obj, null);
            // For a nested chain, each level reads from the value of the level above, so a null
            // parent value yields null without calling the child's getter.
            return Child == null || parentData == null ? parentData : Child.GetValue(parentData);
        }
        public void SetValue(object obj, object value)
        {
            // Only a single-level property can be written; any nested chain throws before anything
            // is assigned.
            if (Child != null) 
                throw new NotImplementedException("Write code for Child scenerio");
            _PropertyInfo.SetValue(obj, value, null);
        }
        
        public Type PropertyType
        {
            // Reports the type of the innermost property in the chain, which is the type that
            // GetValue returns.
            get { return Child == null ? _PropertyInfo.PropertyType : Child.PropertyType; }
        }
    }

}
