using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Indicates that a property's value depends on the given set of properties. This means any changes to these properties will cause a property change event for that property as well.
    /// </summary>
    public class DependsOnAttribute : Attribute
    {
        public List<string> Properties { get; private set; }

        public DependsOnAttribute()
        {
            // Without arguments the attribute declares no dependencies.
            this.Properties = new List<string>();
        }
        
        // Example: [DependsOn("Nickname", "Country")]
        public DependsOnAttribute(params string[] properties)
        {
            // Names are compared as strings with the property names, so a misspelt name silently
            // creates no link.
            this.Properties = new List<string>(properties);
        }

    }
}
