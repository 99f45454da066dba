/*
 * Default do-nothing implementations for OS-specific classes: no multi-thread collectors (a new
 * empty list on each read), no collector run and no extra drive data.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
  [MultiOsClass]
  public class MinimalOsCollectors
  {
    public virtual List<MultiThreadCollector> MultiThreadCollectors
    {
      get { return new List<MultiThreadCollector>(); }
    }

    public virtual void RunCollectors()
    {
    }
  }
  
  [MultiOsClass]
  public class DriveExtended
  {
    public virtual void Set(Alvovio.Diag.Tables.FsDrive fsDrive)
    {
    }
  }
}
