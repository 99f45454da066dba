/*
 * Supplies the DLP service check with the EDPA service list, built fresh on each read.
 */
using System.Collections.Generic;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products.DLP
{
  public sealed class ScEdpaServices : ScDlpServices
  {
    protected override List<ScService> Services
    {
      get
      {
        return new EdpaServices().List;
      }
    }
  }
}
