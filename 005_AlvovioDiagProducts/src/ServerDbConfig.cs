/*
 * Declares an empty DataFormatter subclass that adds no members.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	class ServerDbConfig:DataFormatter
	{
	}
}
