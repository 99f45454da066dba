/*
 * Holds one result row of an evidence create or modify call, with its success flag and error text.
 */
namespace Alvovio.Diag.Framework.Sfdc {
    public class Evidence 
	{
		public string type { get; set; }
		public bool success { get; set; }
		public string status { get; set; }
		public string referenceId { get; set; }
		public string recordid { get; set; }
		public string parentId { get; set; }
		public string error { get; set; }
		public string description { get; set; }
    }
}
