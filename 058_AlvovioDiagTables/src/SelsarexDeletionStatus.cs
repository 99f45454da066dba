/*
 * Deletion outcomes with explicit values 0 to 2, so reordering keeps each number.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public enum SelsarexDeletionStatus
    {
        Deleted = 0,
        DeletionOnReboot = 1,
        Failed = 2,
    };
}
