/*
 * Callback signature taking an int pid and a string of text.
 */
namespace Alvovio.Diag.Os
{
	public delegate void OnOutputDebugStringHandler(int pid, string text);
}
