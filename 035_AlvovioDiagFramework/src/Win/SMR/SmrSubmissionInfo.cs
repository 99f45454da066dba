/*
 * Wraps a native submission info object and forwards header name and value pairs and a data stream
 * to it.
 */
using System;
using System.Security;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrSubmissionInfo : SymBase
	{
		CSymBase<VSubmissionInfo> _obj;
		internal SmrSubmissionInfo(IntPtr inst) : this(new CSymBase<VSubmissionInfo>(inst))
		{
		}

		internal SmrSubmissionInfo(CSymBase<VSubmissionInfo> obj) : base(obj)
		{
			_obj = obj;
		}

		public void AddHeader(string header_name, string header_value)
		{
			_obj._vtbl.AddHeader(Instance, header_name, header_value);
		}

		public void SetData(SmrStream input_stream)
		{
			// input_stream must not be null, since its Instance is read directly.
			_obj._vtbl.SetData(Instance, input_stream.Instance);
		}
	}
}
