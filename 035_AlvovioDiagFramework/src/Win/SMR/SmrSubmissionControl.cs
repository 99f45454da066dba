/*
 * Wraps a native submission control object. The setup methods pass the user agent, product and
 * component info, update location, temp path and submission types, LoadSCD reads from a stream,
 * and the query methods answer per submission type. Native string results are wrapped in a
 * temporary SmrString and copied into a managed string before being released, so callers never
 * hold native string objects.
 */
using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrSubmissionControl : SymBase
	{
		CSymBase<VSubmissionControl> _obj;
		internal SmrSubmissionControl() : this(new CSymBase<VSubmissionControl>(ref OBJID.SubmissionControl, ref IID.SubmissionControl))
		{
		}

		internal SmrSubmissionControl(IntPtr inst) : this(new CSymBase<VSubmissionControl>(inst))
		{
		}

		internal SmrSubmissionControl(CSymBase<VSubmissionControl> obj) : base(obj)
		{
			_obj = obj;
		}

		public void SetUserAgent(string user_agent)
		{
			_obj._vtbl.SetUserAgent(Instance, user_agent);
		}

		public void SetProductInfo(string name, string version)
		{
			_obj._vtbl.SetProductInfo(Instance, name, version);
		}

		public void SetComponentInfo(string name, string version)
		{
			_obj._vtbl.SetComponentInfo(Instance, name, version);
		}

		public void SetUpdateURL(string uri,
			SmrProxyConfiguration proxy_info = null,
			bool validate_package = true
			)
		{
			// A null proxy_info is passed as IntPtr.Zero, and package validation stays on unless
			// the caller passes false.
			_obj._vtbl.SetUpdateURL(
				Instance,
				uri,
				(proxy_info == null) ? IntPtr.Zero : proxy_info.Instance,
				validate_package);
		}

		public void SetTempPath(string temp_path)
		{
			_obj._vtbl.SetTempPath(Instance, temp_path);
		}

		/// <summary>
		/// An error code throws an SmrException (the call's Check); S_False gives false, any other code true.
		/// </summary>
		public bool AddSubmissionType(string submission_type)
		{
			return _obj._vtbl.AddSubmissionType(Instance, submission_type)
				!= SmrReturnCode.S_False;
		}

		public void LoadSCD(SmrStream xml_stream)
		{
			// xml_stream must not be null, as its Instance is read directly.
			_obj._vtbl.LoadSCD(Instance, xml_stream.Instance);
		}

		public string GetSCDSequence()
		{
			// The implicit string conversion copies the text before the using block disposes the
			// native string, and a zero text pointer yields null.
			using (var seq = new SmrString(_obj._vtbl.GetSCDSequence(Instance)))
			{
				return seq;
			}
		}

		public bool IsSubmissionEnabled(string submission_type)
		{
			return _obj._vtbl.IsSubmissionEnabled(Instance, submission_type);
		}

		public bool ShouldSubmitNextItem(string submission_type)
		{
			return _obj._vtbl.ShouldSubmitNextItem(Instance, submission_type);
		}

		public uint GetMaxHeaderSize(string submission_type)
		{
			return _obj._vtbl.GetMaxHeaderSize(Instance, submission_type);
		}

		public uint GetMaxFileSize(string submission_type)
		{
			return _obj._vtbl.GetMaxFileSize(Instance, submission_type);
		}

		public string GetSubmissionServerInfo(string submission_type)
		{
			using (var server = new SmrString(_obj._vtbl.GetSubmissionServerInfo(Instance, submission_type)))
			{
				return server;
			}
		}
	}
}
