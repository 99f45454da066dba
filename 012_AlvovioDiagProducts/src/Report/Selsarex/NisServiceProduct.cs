/*
 * Service settings in which the service and the process are both named nis, with the service list
 * taken from NISServices.CurrentServices.
 */
using System.Collections.Generic;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products.Report.Selsarex
{
   public class NisServiceProduct : IServiceSettings
   {
      private const string tserviceName = "nis";

      public string ServiceName
      {
         get { return tserviceName; }
      }

      public string ProcessName
      {
         get { return tserviceName; }
      }

      public List<ScService> Services
      {
         get { return NISServices.CurrentServices; }
      }
   }
}
