/*
 * Three startup item states with implicit values Deleted 0, Disabled 1, Enabled 2.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public enum CtuStartupItemStatus
    {
        Deleted,
        Disabled,
        Enabled,
    }
}
