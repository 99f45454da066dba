/*
 * Wraps a native HTTP download object whose methods are reached through the _obj function table,
 * with this object's Instance pointer passed first. A constructor either creates a new native
 * object from its object and interface ids or adopts an existing pointer. Proxy and stream
 * arguments are passed on as the native pointers of their own wrappers.
 */
using System;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrHTTPDownload : SymBase
	{
		CSymBase<VHTTPDownload> _obj;
		internal SmrHTTPDownload() : this(new CSymBase<VHTTPDownload>(ref OBJID.HTTPDownload, ref IID.HTTPDownload))
		{
		}

		internal SmrHTTPDownload(IntPtr inst) : this(new CSymBase<VHTTPDownload>(inst))
		{
		}

		internal SmrHTTPDownload(CSymBase<VHTTPDownload> obj) : base(obj)
		{
			_obj = obj;
		}

		public void SetUserAgent(string user_agent)
		{
			_obj._vtbl.SetUserAgent(Instance, user_agent);
		}

		public void SetProxyInformation(SmrProxyConfiguration proxy_info)
		{
			// proxy_info must not be null, since its Instance is read directly.
			_obj._vtbl.SetProxyInformation(Instance, proxy_info.Instance);
		}

		public void Download(
			string uri, 
			SmrStream output_stream,
			NetworkResiliencyEffort how_hard_to_try = NetworkResiliencyEffort.Normal
			)
		{
			// output_stream must not be null for the same reason; the resiliency effort defaults
			// to Normal.
			_obj._vtbl.Download(
				Instance,
				uri,
				output_stream.Instance,
				how_hard_to_try);
		}

		public void Upload(
			string uri,
			string verb,
			string headers,
			SmrStream input_stream = null,
			SmrStream output_stream = null,
			NetworkResiliencyEffort how_hard_to_try = NetworkResiliencyEffort.Normal
			)
		{
			// Missing streams are passed on as IntPtr.Zero.
			IntPtr nullPtr = System.IntPtr.Zero;

			_obj._vtbl.Upload(
				Instance,
				uri,
				verb,
				headers,
				input_stream == null ? nullPtr : input_stream.Instance,
				output_stream == null ? nullPtr : output_stream.Instance,
				how_hard_to_try);
		}
	}
}
