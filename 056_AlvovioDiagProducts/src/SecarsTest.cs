/*
 * Runs a connectivity check against endpoint managers when constructed. Managers for the
 * derivation are sorted by resolved IP and expanded into HTTP and/or HTTPS tests. The tests run on
 * a 10-thread pool that waits up to 30 seconds. Each test requests the secars hello URL once per
 * distinct address, port and protocol, and stores the reply on its ManagerTest. While the tests
 * run, a certificate callback accepts HTTPS authorities registered by the tests, and it is removed
 * afterwards. Finished results are then written to the database. AddyPorts, ManagerAuthorities and
 * each test's result are shared across threads and are only touched under locks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Security;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Security.Cryptography.X509Certificates;

namespace Alvovio.Diag.Products
{
	public class SecarsTest
	{
		// member variables.
		Db dB;
		List<string> AddyPorts;
		/// <summary>
		/// Scheme, host and port of each HTTPS test URL, compared case-insensitively. Tests add to
		/// it and the certificate callback reads it.
		/// </summary>
		HashSet<string> ManagerAuthorities = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public List<EPClientManager> Managers { get; private set; }
		public List<EPClientSecarsTest> Tests { get; private set; }

		/// <summary>
		/// ManagerTest holds the result and the info needed to call SdWebRequest.GetResponse
		/// </summary>
		public class ManagerTest
		{
			public EPClientManager manager;
			public EPClientManagerTbl.Protocol protocol;
			public int port;
			public EPClientSecarsTest result;
			public ManagerTest(EPClientManager m)
			{
				manager = m;
				protocol = m.Protocol;
				SetPort();
			}
			public ManagerTest(EPClientManager m, EPClientManagerTbl.Protocol p)
			{
				manager = m;
				protocol = p;
				SetPort();
			}
			private void SetPort()
			{
				// The port follows the protocol chosen for the test, not the manager's own
				// setting.
				if (protocol == EPClientManagerTbl.Protocol.Https)
				{
					port = manager.HttpsPort;
					return;
				}
				port = manager.HttpPort;
			}
		}

		public List<ManagerTest> ManagerTests;

		void CreateManagerTests()
		{
			ManagerTests = new List<ManagerTest>();
			foreach (EPClientManager mgr in Managers)
			{
				switch (mgr.Protocol)
				{
					case EPClientManagerTbl.Protocol.Https:
					case EPClientManagerTbl.Protocol.Http:
						ManagerTests.Add(new ManagerTest(mgr));
						break;
					// Managers whose protocol is neither Http nor Https get one test for each
					// protocol.
					default:
						ManagerTests.Add(new ManagerTest(mgr, EPClientManagerTbl.Protocol.Http));
						ManagerTests.Add(new ManagerTest(mgr, EPClientManagerTbl.Protocol.Https));
						break;
				}
			}
		}

		RemoteCertificateValidationCallback mIgnoreCertificates;

		// Managers are addressed by IP and may present their own certificates, so only
		// requests to the manager endpoints under test get past certificate errors.
		bool AcceptManagerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			// The callback is process-wide while attached, so it also sees unrelated requests.
			// Certificates with errors are accepted only for registered authorities.
			if (errors == SslPolicyErrors.None)
			{
				return true;
			}
			var request = sender as HttpWebRequest;
			if (request == null || request.Address == null)
			{
				return false;
			}
			lock (ManagerAuthorities)
			{
				return ManagerAuthorities.Contains(request.Address.GetLeftPart(UriPartial.Authority));
			}
		}

		// constructor.
		public SecarsTest(Db db, EPClientManagerTbl.Derivation derivation)
		{
			dB = db;
			// we want all the managers to use to test Secars
			Managers = EPClientManager.LookupForSecarsTest(db, derivation);
			// sort them by resolved IP
			Managers.Sort((EPClientManager a, EPClientManager b) => StringComparer.InvariantCultureIgnoreCase.Compare(a.ResolvedIP, b.ResolvedIP));
			// in case there are managers using the same IPs.
			AddyPorts = new List<string>();
			Tests = new List<EPClientSecarsTest>();

			mIgnoreCertificates = new RemoteCertificateValidationCallback(AcceptManagerCertificate);
			// The callback is attached before any test starts and detached in the finally block,
			// even if the pool throws.
			ServicePointManager.ServerCertificateValidationCallback += mIgnoreCertificates;

			try
			{
				// use a collection of tasks to speed this up.
				var taskPool = new SymThreadPool(10);
				CreateManagerTests();
				foreach (ManagerTest man in ManagerTests)
				{
					// The copy gives each delegate its own test instead of the shared loop
					// variable.
					ManagerTest man2 = man;
					taskPool.Begin(delegate(SymThreadPool p)
							   {
								   DoSecarsTest(man2);
							   });
				}

				// On timeout, remaining tasks are cancelled. Their result stays null, so they are
				// skipped below.
				if (!taskPool.Wait(30000))
				{
					taskPool.Cancel();
				}
			}
			finally
			{
				ServicePointManager.ServerCertificateValidationCallback -= mIgnoreCertificates;
			}

			// tests will be in the managers, get them out.
			foreach (ManagerTest man in ManagerTests)
			{
				// This takes the same lock theSecarsTest uses when it sets the result.
				lock (man)
				{
					if (man.result != null)
					{
						Tests.Add(man.result);
					}
				}
			}
			// Write out all the results
			Tests.ForEach(delegate(EPClientSecarsTest test) { 
				test.Write(dB);
			});
		}
		
		// function for asynchronous testing.
		void DoSecarsTest(ManagerTest manager_test)
		{
			// locals.
			string address;
			string protocol = "http://";

			var manager = manager_test.manager;

			// look up the ip(s)
			address = manager.ResolvedIP;
			// An unresolved manager produces no result and nothing is written for it.
			if (address == string.Empty)
			{
				// if we can't resolve an address there is nothing to do.
				return;
			}

			if (manager_test.protocol == EPClientManagerTbl.Protocol.Https)
			{
				protocol = "https://";
			}

			// Managers sharing an address, port and protocol are tested once. Whichever task
			// reaches the check first claims the key.
			if (manager.ResolvedIP != "" && IsNewAddress(manager.ResolvedIP, manager_test.port, manager_test.protocol))
			{
				theSecarsTest(protocol, manager_test);
			}
		}

		bool IsNewAddress(string address, int port, EPClientManagerTbl.Protocol proto)
		{
			bool result = true;
			var addressport = address.ToLowerInvariant() + '|' + port.ToString() + '|' + proto.ToString();

			lock (AddyPorts)
			{
				if (AddyPorts.Contains(addressport))
				{
					result = false;
				}
				else
				{
					AddyPorts.Add(addressport);
				}
			}
			return result;
		}

		void theSecarsTest(string protocol, ManagerTest manager_test)
		{
			string ipaddress = manager_test.manager.ResolvedIP;
			string addressToTest = ipaddress;

			// Place square brackets around any IPv6 address.
			if (addressToTest.Contains(":"))
			{
				// IPv6 literals need brackets in a URL, so fe80::1 becomes [fe80::1].
				addressToTest = "[" + addressToTest + "]";
			}

			int port = manager_test.port;
			EPClientSecarsTestTbl.ResultType result_type = EPClientSecarsTestTbl.ResultType.SecarsTestFailure;

			string httpRequest = protocol + addressToTest + ":" + port + "/secars/secars.dll?hello,secars";
			if (string.Equals(protocol, "https://"))
			{
				Uri requestUri;
				if (Uri.TryCreate(httpRequest, UriKind.Absolute, out requestUri))
				{
					lock (ManagerAuthorities)
					{
						// The authority is registered before the request so the callback can
						// accept its certificate during the handshake.
						ManagerAuthorities.Add(requestUri.GetLeftPart(UriPartial.Authority));
					}
				}
			}
			string outputstr = WebRequestandResponse(httpRequest);

			// Only an exact trimmed match counts as success. Any other body, including "Error:
			// ..." text, stays SecarsTestFailure. A successful HTTPS reply gets a message key
			// prefix.
			if (outputstr.Trim().Equals("<body><h1>OK.</h1>"))
			{
				result_type = EPClientSecarsTestTbl.ResultType.Success;
				if (string.Equals(protocol, "https://"))
				{
					outputstr = "SecarsTest_HTTPS_Message_LT " + outputstr;
				}
			}

			// The unbracketed IP is stored in the result.
			EPClientSecarsTest secarsTest = new EPClientSecarsTest(ipaddress, port, outputstr, result_type);
			lock (manager_test)
			{
				manager_test.result = secarsTest;
			}
		}

		string WebRequestandResponse(string httpRequest)
		{
			try
			{
				using (SdWebResponse response = Help.SdWebRequest.GetResponse(httpRequest))
				{
					using (var reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch (Exception e)
			{
				// Failures become output text, so the test still records a result.
				return "Error: " + e.Message;
			}
		}
	}
}
