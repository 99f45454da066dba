using System.ComponentModel;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Makes the Word document of a proactive service.
	/// </summary>
	public interface IPsWordDoc
	{
		void Create(ProactiveService proactiveService);

		/// <summary>
		/// Writes the report's document to filename as the Word document for the context.
		/// </summary>
		void Create(PsDoc.Document doc, string filename, PsDoc.Display context);
	}

	/// <summary>
	/// Makes the Word document on a background worker and returns how it went.
	/// </summary>
	public interface IPsWordDoc<T> where T : PsResult
	{
		T Create(ProactiveService proactiveService, BackgroundWorker bw);
	}

	public class PsResult
	{
		public enum StatusType { FAIL, PASS }

		public StatusType Status { get; set; }
		/// <summary>
		/// Why it failed, for the user.
		/// </summary>
		public string Mesg { get; set; }
	}

	public class PsWordDocResult : PsResult
	{
		/// <summary>
		/// The document made, in a temporary folder.
		/// </summary>
		public string File { get; set; }
	}
}
