namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Members number from zero, so default(ExecutableFileType) is NotExecutable; keep it first.
	/// </summary>
	public enum ExecutableFileType
	{
		NotExecutable,
		None = NotExecutable,
		No = NotExecutable,
		NonExecutableFile = NotExecutable,
		DosExecutableMZ,
		DosExecutableNE,
		WindowsConsoleOrBatch,
		WindowsExecutablePE,
		PeFile = WindowsExecutablePE,
		Linux,
		Unknown
	}
}
