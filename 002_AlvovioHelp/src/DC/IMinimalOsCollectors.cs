/*
 * Declares access to a list of multithreaded collectors and a method that runs them.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
    public interface IMinimalOsCollectors
    {
        List<MultiThreadCollector> MultiThreadCollectors { get; }

        void RunCollectors();
    }
}
