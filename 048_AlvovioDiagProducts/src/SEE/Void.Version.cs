/*
 * Names the SEE components in a plain enum with no explicit values, numbered 0 (Autologon) through
 * 7 (RemovableStorage).
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.SEE
{
    internal enum Component
    {
        Autologon,
        BitLocker,
        Framework,
        LoginPassword,
        MacEncr,
        HelpDeskProgram,
        HardDisk,
        RemovableStorage
    }
}
