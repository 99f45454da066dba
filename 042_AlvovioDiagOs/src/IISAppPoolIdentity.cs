/*
 * Application pool identity kinds, numbered 0 to 4 in declared order.
 */
namespace Alvovio.Diag.Os
{
	public enum IISAppPoolIdentity
	{
		LocalSystem = 0,
		LocalService = 1,
		NetworkService = 2,
		SpecificUser = 3,
		ApplicationPoolIdentity = 4
	}
}
