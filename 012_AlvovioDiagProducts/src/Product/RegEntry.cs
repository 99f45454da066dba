/*
 * Holds one registry value as its name, value kind and boxed value, all settable after
 * construction.
 */
namespace Alvovio.Diag.Products.Product
{
	using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

	internal class RegEntry
	{
		public RegEntry (string name, RegistryValueKind type, object value)
		{
			Name = name; RegType = type; Value = value;
		}
		public string Name
		{ get; set; }
		public RegistryValueKind RegType
		{ get; set; }
		public object Value
		{ get; set; }
		/// <summary>
		/// Outside code can build an entry only through the three-argument constructor.
		/// </summary>
		private RegEntry()
		{}
	}
}
