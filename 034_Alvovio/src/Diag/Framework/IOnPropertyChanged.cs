/*
 * Contract for receiving a property-change notification by property name.
 */
namespace Alvovio.Diag.Framework
{
    public interface IOnPropertyChanged
    {
        void OnPropertyChanged(string propertyName);
    }
}
