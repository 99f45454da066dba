/*
 * Holds a service reference, a record count and optional exception text, and passes them to
 * WshService.Ping when Send is called. The two-argument constructor leaves the exception null.
 */
namespace Alvovio.Diag.Framework.Sfdc
{
	public class SfdcApiResultPing
	{
		readonly WshService _WshService;
		readonly int _Records;
		readonly string _Exception;
		
		public SfdcApiResultPing(WshService wshService, int records)
		{
			_WshService = wshService;
			_Records = records;
		}

		public SfdcApiResultPing(WshService wshService, int records, string exception) : this(wshService, records)
		{
			_Exception = exception;
		}

		public void Send()
		{
			_WshService.Ping(_Records, _Exception);
		}
	}
}
