/*
 * Drives a native reputation query. BeginQuery passes the category, server, user agent and
 * optional proxy. AddToQuery adds files either as a validated SmrFileInfo collection or as an
 * SmrFileTarget, and the remaining methods forward to the native object. The class keeps no state
 * of its own, so it checks no call order.
 */
using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrReputationQuery : SymBase
	{
		CSymBase<VReputationQuery> _obj;

		public SmrReputationQuery() :
			this(new CSymBase<VReputationQuery>(ref OBJID.ReputationQuery, ref IID.ReputationQuery))
		{
		}

		internal SmrReputationQuery(IntPtr inst) :
			this(new CSymBase<VReputationQuery>(inst))
		{
		}

		internal SmrReputationQuery(CSymBase<VReputationQuery> obj) : base(obj)
		{
			_obj = obj;
		}

		public void BeginQuery(
			string cat,
			string reputation_server,
			string user_agent,
			SmrProxyConfiguration proxy_info = null)
		{
			_obj._vtbl.BeginQuery(
				Instance,
				cat,
				reputation_server,
				user_agent,
				proxy_info == null ? (IntPtr)0 : proxy_info.Instance);
		}

		public void AddToQuery(SmrFileInfo file_info)
		{
			// ToCollection throws for incomplete file info before anything is added; the temporary
			// collection is released after the native call.
			using (var fi = file_info.ToCollection())
			{
				_obj._vtbl.AddToQueryCollection(Instance, fi.Instance);
			}
		}

		public void AddToQuery(SmrFileTarget file)
		{
			_obj._vtbl.AddToQueryFileTarget(Instance, file.Instance);
		}

		public void SubmitQuery()
		{
			_obj._vtbl.SubmitQuery(Instance);
		}

		public void WaitForResults(uint timeout_ms)
		{
			_obj._vtbl.WaitForResults(Instance, timeout_ms);
		}

		public SmrReputation GetResult(
			byte[] file_sha256_hash,
			uint timeout_ms)
		{
			// The returned pointer stays wrapped only until SmrReputation has copied its values.
			using (var result = new SmrCollection(
				_obj._vtbl.GetResult(
					Instance, file_sha256_hash, timeout_ms)))
			{
				return new SmrReputation(result);
			}
		}
	}
}
