/*
 * Driver check tallies: found, running, stopped, stopped with exit code 1077, and not present.
 */
namespace Alvovio.Diag.Products
{
   internal class DriverStats
   {
      internal int Total            { get; set; }
      internal int Stopped          { get; set; }
      internal int Running          { get; set; }
      internal int ExitCodeIs1077   { get; set; }
      internal int NotPresent       { get; set; }
   }
}
