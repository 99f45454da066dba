/*
 * Task outcomes with explicit values 0 to 2, so reordering keeps each number.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public enum TaskStatus
    {
        Cancelled = 0,
        Failed = 1,
        Succeeded = 2,
    };
}
