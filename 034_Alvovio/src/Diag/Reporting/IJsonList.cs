/*
 * Non-generic enumeration contract, and a generic form exposing its items as a settable List<T>.
 */
using System.Collections;
using System.Collections.Generic;

namespace Alvovio.Diag.Reporting
{
    public interface IJsonList
    {
        IEnumerator GetEnumerator();
    }

    public interface IJsonList<T> : IJsonList
    {
        List<T> List { get; set; }
    }
}
