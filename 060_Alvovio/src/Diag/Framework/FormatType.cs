using System;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// How a collected file's contents are stored and read. Html is a bit of its own (the hex-dump
	/// copy kept beside the contents); the other names read the plain contents.
	/// </summary>
	[Flags]
	public enum FormatType
	{
		None = 0,
		Unknown = None,
		Raw = 0x01,
		Binary = 0x02,
		Text = 0x04,
		Html = 0x08,
		Unicode = 0x10,
		Utf8WithoutBOM = 0x20,
		Xml = 0x40,
		CompressedText = 0x80,
		Utf16 = Unicode,
		PlainText = Text,
		Plaintext = Text,
		Plain = Text,
		Normalized = Text,
		Display = Text,
		Safe = Text,
		Normal = Raw,
		App = Raw,
		Product = Raw,
		// the EV reports collector's name for a plain text file
		WindowsText = Text,
		FileOnly = Raw,
	}
}
