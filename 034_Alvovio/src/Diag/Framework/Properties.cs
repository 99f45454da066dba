/*
 * Copies public property values by reflection from one object to another. Both generic classes
 * fill their PropertyInfo arrays in field initializers, which run before the constructor body, and
 * then pass them to the static Copy overloads, so constructing either class performs the copy at
 * once. Properties<S, D> pairs properties by name across two types, while Properties<T> reads and
 * writes through the same PropertyInfo on both objects.
 */
using System.Reflection;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    ///     Copies the values of properties with the same name from a source object of type S to a destination
    ///     object of type D.
    /// </summary>
    public class Properties<S, D>
    {
        private PropertyInfo[] sourceProperties = typeof(S).GetProperties();
        private PropertyInfo[] destProperties = typeof(D).GetProperties();

        public Properties(object sourceObject, object destObject)
        {
            Properties.Copy(sourceProperties, destProperties, sourceObject, destObject);
        }
    }

    /// <summary>
    /// Both objects must be instances of T, or of a type that declares T's properties, because each
    /// PropertyInfo is used for the read and for the write.
    /// </summary>
    public class Properties<T>
    {
        private PropertyInfo[] properties = typeof(T).GetProperties();

        public Properties(object sourceObject, object destObject)
        {
            Properties.Copy(properties, sourceObject, destObject);
        }
    }

    /// <summary>
    ///     Taking properties, this does the heavy lifting of iteration over and property copies.
    /// </summary>
    public class Properties
    {
        public static void Copy(PropertyInfo[] sourceProperties, PropertyInfo[] destProperties, object sourceObject, object destObject)
        {
            PropertyInfo sourceProperty = null;
            PropertyInfo destProperty = null;

            if (sourceProperties == null || destProperties == null)
            {                
                return;
            }

            // For each source property, the inner loop looks for the first destination property
            // with the same name and copies the value, and source properties with no match are
            // skipped. An exception from GetValue or SetValue, such as a destination property
            // without a setter, ends the copy with earlier properties already written.
            for (int i = 0; i < sourceProperties.Length; i++)
            {
                sourceProperty = sourceProperties[i];
                foreach (PropertyInfo prop in destProperties)
                {
                    destProperty = prop;
                    if (sourceProperty.Name != destProperty.Name)
                    {
                        continue;
                    }
                    destProperty.SetValue(destObject, sourceProperty.GetValue(sourceObject, null), null);
                    break;
                }
            }
        }

        public static void Copy(PropertyInfo[] sourceProperties, object sourceObject, object destObject)
        {
            PropertyInfo sourceProperty = null; ;

            if (sourceProperties == null)
            {
                return;
            }

            for (int i = 0; i < sourceProperties.Length; i++)
            {
                sourceProperty = sourceProperties[i];
                sourceProperty.SetValue(destObject, sourceProperty.GetValue(sourceObject, null), null);                
            }
        }

    }
}
