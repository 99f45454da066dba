/*
 * Pairs a localizable column header with the name of the property its column displays, so a header
 * can be matched back to its bound property.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3

{
	[Localize]
	public class MapHeaderProperty : NotifyPropertyChanged
	{
		public LtString Header { get; set; }
		public string PropertyName { get; private set; }

		public MapHeaderProperty(string header, string propertyName)
		{
			Header = header;
			PropertyName = propertyName;
		}
	}
}
