/*
 * Wraps a native proxy configuration object. The public constructor creates one, and the setters
 * forward auto-detection, proxy server and credential settings to it. SmrHTTPDownload,
 * SmrReputationQuery and SmrSubmissionControl take it by its Instance pointer.
 */
using System;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrProxyConfiguration : SymBase
	{
		CSymBase<VProxyConfiguration> _obj;

		public SmrProxyConfiguration() : this(new CSymBase<VProxyConfiguration>(ref OBJID.ProxyConfiguration, ref IID.ProxyConfiguration))
		{
		}

		internal SmrProxyConfiguration(IntPtr inst) : this(new CSymBase<VProxyConfiguration>(inst))
		{
		}

		internal SmrProxyConfiguration(CSymBase<VProxyConfiguration> obj) : base(obj)
		{
			_obj = obj;
		}

		public void SetProxyAutoConfig(
			bool auto_detect_enabled,
			string autoconfig_url = null
			)
		{
			_obj._vtbl.SetProxyAutoConfig(
				Instance,
				auto_detect_enabled,
				autoconfig_url);
		}

		public void SetProxyInformation(
			ProxyType access_type,
			string proxy=null,
			string proxy_bypass=null
			)
		{
			_obj._vtbl.SetProxyInformation(
				Instance,
				access_type,
				proxy,
				proxy_bypass);
		}

		/// <summary>
		/// Both arguments default to null and are forwarded unchanged, null included.
		/// </summary>
		public void SetProxyCredentials(
			string username=null,
			SdSecureString password=null
			)
		{
			_obj._vtbl.SetProxyCredentials(Instance, username, password);
		}
	}
}
