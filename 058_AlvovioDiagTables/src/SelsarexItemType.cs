/*
 * Item kinds with explicit values 0 to 2, so reordering keeps each number.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public enum SelsarexItemType
    {
        Directory = 0,
        File = 1,
        RegistryKey = 2,
    };
}
