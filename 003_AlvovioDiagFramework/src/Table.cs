/*
 * Base for table classes; GetTableName gives the type's name after its last dot.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public abstract class Table
    {

        public static string GetTableName<T>() where T : Table
        {
            var dotIndex = typeof(T).ToString().LastIndexOf(".");

            // With no dot, -1 plus one gives 0, so the whole name is returned.
            if (dotIndex != 0)
                dotIndex += 1;

            return typeof(T).ToString().Substring(dotIndex);
        }

    }
}
