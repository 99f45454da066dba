/*
 * Network configuration commands; WinsockShowCatalog is the only member, with value 0.
 */
namespace Alvovio.Diag.Os
{
	public enum NetworkConfigCmd
	{
		WinsockShowCatalog
	}
}
