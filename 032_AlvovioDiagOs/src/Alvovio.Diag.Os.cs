/*
 * Names five categories for classifying a file's executable format.
 */
namespace Alvovio.Diag.Os {
    public enum ExecutableFileType {
        /// <summary>
        /// As the first member this is zero, the enum's default value.
        /// </summary>
        NotExecutable,
        DosExecutableMZ,
        DosExecutableNE,
        WindowsConsoleOrBatch,
        WindowsExecutablePE
    }
}
