namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// An object that raises property-changed events by name.
    /// </summary>
    public interface IPropertyChanged
    {
        void OnPropertyChanged(string propertyName);
    }
}
