/*
 * Wraps a typed list as one settable property named List.
 */
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public interface IJsonList<T>
    {
        List<T> List { get; set; }
    }
}
