/*
 * Picks the WPF data template for a DebugOption by looking up a resource named "DebugOption"
 * followed by the option's DisplayType, searching from the container element. Null is returned in
 * these cases: the item is not a DebugOption, the container is not a FrameworkElement, DisplayType
 * is null or empty, or no resource has that key.
 */
using System.Windows.Controls;
using System.Windows;
using Alvovio.Help;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Ui.Net3
{
    public class DebugOptionTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null)
            {
                DebugOption o = item as DebugOption;

                if ((o != null) && (o.DisplayType != null) && (o.DisplayType != ""))
                {
                    try
                    {
                        // FindResource throws when the key is missing, so the catch turns a
                        // missing template into null. For example, a DisplayType of "X" needs a
                        // resource keyed "DebugOptionX" whose value is a DataTemplate.
                        return element.FindResource("DebugOption" + o.DisplayType) as DataTemplate;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
