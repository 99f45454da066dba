/*
 * A Tests grid with nothing added; it only passes the status-column choice to the base.
 */
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
    public class TestsMultipleCol: Tests
    {
        public TestsMultipleCol()
        {
        }
        public TestsMultipleCol(bool hasStatusColumn)
            :base(hasStatusColumn)
        {
        }
    }
}
