using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os {
	using Alvovio.Diag.Tables;
	using Alvovio.Diag.Framework.WinApi;
	using Alvovio.Diag.Framework.WinApi.WindowsFirewall;
	using V2 = Alvovio.Diag.Framework.WinApi.WindowsFirewall.V2;

	/* This class represents the Windows Firewall with Advanced Security
	 * policy (Firewall 2.0).
	 */
	public class WindowsFirewall2 {

		private List<Fw2Profile>     m_profiles;
		private List<Fw2Rule>        m_rules;
		private List<Fw2Rule>        m_service_rules;

		// Set if the instance is built from the running firewall
		private V2.INetFwPolicy2   m_policy;
		// Set if the instance is loaded from a DB
		private Db m_db;

		/* In a Policy object that's retrieved from a CommonDb,
		 * we store the variables in the following names
		 */
		internal class DbVarName
		{
			public const string CurrentProfileType       = "CurrentProfileType.WinFw";
			public const string CurrentProfileTypes      = "CurrentProfileTypes.WinFw";
			public const string LocalPolicyModifyState   = "ModifyState.WinFw";
		}

		// Constructor used to create instances from the device
		public WindowsFirewall2()
		{
			this.m_policy = WindowsFirewallWithAdvancedSecurity.GetInstance();
			this.CurrentProfileTypes = m_policy.CurrentProfileTypes;
			this.LocalPolicyModifyState = m_policy.LocalPolicyModifyState;
		}

		// Constructor used to create instances from a Db
		private WindowsFirewall2(Db db)
		{
			this.m_db = db;

			this.CurrentProfileTypes = (NetFwProfileType2)DbVar.Get<int>(
				db,
				DbVarName.CurrentProfileTypes
			);

			this.LocalPolicyModifyState = (NetFwModifyState)DbVar.Get<int>(
				db,
				DbVarName.LocalPolicyModifyState
			);
		}

		/* Profile types currently active.
		 * Note that this value is a bitmask.
		 */
		public NetFwProfileType2 CurrentProfileTypes {
			get;
			private set;
		}

		/* The modification state of the current local policy.
		 */
		public NetFwModifyState LocalPolicyModifyState {
			get;
			private set;
		}

		public static List<Fw2Product> Get3rdPartyFwProducts()
		{
			List<Fw2Product> results = new List<Fw2Product>();

			V2.INetFwProduct[] products = WindowsFirewallWithAdvancedSecurity.GetProducts();
			foreach (V2.INetFwProduct p in products)
			{
				results.Add(new Fw2Product(p));
			}

			return results;
		}

		private void DoDb(Action<Db> action)
		{
			if (m_db == null || m_db.IsDisposed)
			{
				using (Db db = App.Current.Sdb.OpenDb())
				{
					action(db);
				}
			}
			else
			{
				action(m_db);
			}
		}

		public List<Fw2Profile> GetProfiles()
		{
			if (m_profiles == null)
			{
				// Set before filling so a failing profile does not leave m_profiles null; in the
				// Db branch the lambda replaces this list.
				m_profiles = new List<Fw2Profile>();
	
				if (m_policy != null)
				{
					AddProfile(NetFwProfileType2.Domain);
					AddProfile(NetFwProfileType2.Private);
					AddProfile(NetFwProfileType2.Public);
				}
				else
				{
					DoDb
					(
						(db) =>
						{
							m_profiles = Fw2Profile.LookupAll(db);
						}
					);
				}
			}

			return m_profiles;
		}

		/* Build each profile independently in an exception handler,
		 * because the underlying COM call throws when the requested
		 * profile is not present.
		 */
		private void AddProfile(NetFwProfileType2 type)
		{
			try
			{
				Fw2Profile profile = new Fw2Profile(m_policy, type);
				// A profile whose reported type differs from the requested one is dropped, so each
				// requested type appears at most once.
				if (profile.ProfileType == type)
				{
					m_profiles.Add(profile);
				}
			}
			catch (Exception) {
				// Profile not supported.
			}
		}

		/* Return the profile objects for the profiles that are
		 * currently applied to the local machine.
		 */
		public List<Fw2Profile> GetCurrentProfiles()
		{
			// Enumerate all profiles and store them in m_profiles
			GetProfiles();

			// Return all those that are supposed to be active right now
			List<Fw2Profile> results = new List<Fw2Profile>();
			foreach (Fw2Profile profile in m_profiles)
			{
				// A profile matches only if every bit of its type is set in the
				// CurrentProfileTypes bitmask; with Domain|Private active, a Public profile is
				// excluded.
				if ((profile.ProfileType & this.CurrentProfileTypes) == profile.ProfileType)
				{
					results.Add(profile);
				}
			}

			return results;
		}

		/* Returns all 2.x generation Windows Firewall rules.
		 */
		public List<Fw2Rule> GetRules()
		{
			if (m_rules == null)
			{
				m_rules = new List<Fw2Rule>();

				if (m_policy != null)
				{
					foreach (V2.INetFwRule rule in m_policy.Rules)
					{
						m_rules.Add(new Fw2Rule(rule, false));
					}
				}
				else
				{
					DoDb
					(
						(db) =>
						{
							m_rules = Fw2Rule.LookupNormalRules(db);
						}
					);
				}
			}
			
			return m_rules;
		}

		public List<Fw2Rule> GetServiceRestrictionRules()
		{
			if (m_service_rules == null)
			{
				m_service_rules = new List<Fw2Rule>();

				if (m_policy != null)
				{
					foreach (V2.INetFwRule rule in m_policy.ServiceRestriction.Rules)
					{
						m_service_rules.Add(new Fw2Rule(rule, true));
					}
				}
				else
				{
					DoDb
					(
						(db) =>
						{
							m_service_rules = Fw2Rule.LookupServiceRules(db);
						}
					);
				}
			}
			
			return m_service_rules;
		}
		
		public void Store(Db db)
		{
			ObjectName on = new ObjectName(this);

			// These two values must be written under the DbVarName keys that the Db constructor
			// reads back.
			DbVar.Set(db, DbVarName.CurrentProfileTypes, (int)CurrentProfileTypes, on);
			DbVar.Set(db, DbVarName.LocalPolicyModifyState, (int)LocalPolicyModifyState, on);

			List<Fw2Profile> profiles = GetProfiles();
			foreach (Fw2Profile profile in profiles)
			{
				profile.Store(db);
			}
			
			// Third-party products are always read from the running machine, even when this
			// instance was loaded from a Db.
			List<Fw2Product> products = Get3rdPartyFwProducts();
			foreach (Fw2Product product in products)
			{
				product.Store(db);
			}

			List<Fw2Rule> rules = GetRules();
			foreach (Fw2Rule rule in rules)
			{
				rule.Store(db);
			}

			rules = GetServiceRestrictionRules();
			foreach (Fw2Rule rule in rules)
			{
				rule.Store(db);
			}
		}

		public static WindowsFirewall2 Lookup(Framework.Db db)
		{
			WindowsFirewall2 entry = null;

			/* If the stored data isn't there, then we should
			 * ignore the exception.
			 */
			try
			{
				// A missing stored value is expected to surface here as a NullReferenceException;
				// Lookup then returns null, so callers must check for null.
				entry = new WindowsFirewall2(db);
			}
			catch (NullReferenceException)
			{}

			return entry;
		}
	}
}
