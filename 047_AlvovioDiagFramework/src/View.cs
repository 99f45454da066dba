/*
 * A tree node for a view. Children and Parent can only be set inside the class, and it also
 * carries a source, a view object and the assembly file for that object.
 */
using System.Collections.ObjectModel;
using System.Windows;

using Alvovio.Diag.Tables;



namespace Alvovio.Diag.Framework
{
    public class View
    {
        public Collection <View> Children
        {
            get; private set;
        }

        public View Parent
        {
            get; private set;
        }
        public ObjectName Source { get; set; }
        public object ViewObject { get; set; }
        public string ViewObjectAssemblyFile { get; set; }
        public View()
        {
        }
    }
}
