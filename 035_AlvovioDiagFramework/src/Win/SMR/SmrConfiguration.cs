/*
 * Holds scanner settings as plain managed properties, and ToCollection turns them into a native
 * SmrCollection keyed by the ordinals of the private Key enum. The constructor fills in the
 * required identity values. Every nullable or optional setting is written only when it has a
 * value, so unset options stay out of the collection. ToCollection also keeps the progress
 * delegate in a field, and progress_callback converts native string pointers before it calls
 * UserCallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrConfiguration
	{
		/// <summary>
		/// Each member's ordinal is the native key, from ClientID = 0 to ScanAsUsers = 27, so
		/// inserting or reordering members changes the keys that ToCollection writes.
		/// </summary>
		private enum Key
		{
			ClientID,
			MachineID,
			ProductName,
			ProductVersion,
			ProgressCallbacks,
			ExcludedPaths,
			TempPath,
			AllowPING,
			AllowFileSubmit,
			ExcludeClass3Signed,
			CheckForAdminPriv,
			EnableDefValidation,
			ReputationGoodThreshold,
			ReputationBadThreshold,
			ReputationCAT,
			ReputationTimeoutMS,
			ProxyServer,
			ProxyBypassList,
			DefinitionsUpdateURL,
			RootkitDetectionMode,
			ProxyAutoDetect,
			ProxyAutoConfigureURL,
			ProxyAuthorizationUsername,
			ProxyAuthorizationPassword,
			NetworkResiliency,
			TargetOS,
			CloudRepairServer,
			ScanAsUsers,
		}

		public SmrConfiguration()
		{
			// Both lists start empty rather than null because ToCollection reads their Count
			// without a null check.
			ExcludedPaths = new List<string>();
			ScanAsUsers = new List<SmrUser>();

			// Set up defaults that always need to be there
			ClientId = "SEP Support Tool";
			MachineId = Guid.NewGuid();
			ProductName = "SEP Support Tool";
			ProductVersion = "5.1.0.48";
		}

		/// <summary>
		/// new Guid(string) throws on a null or badly formatted value; the other defaults from the
		/// parameterless constructor are kept.
		/// </summary>
		public SmrConfiguration(string machineId)
			: this()
		{
			MachineId = new Guid(machineId);
		}

		public string ClientId { get; set; }
		public Guid MachineId { get; set; }
		public string ProductName { get; set; }
		public string ProductVersion { get; set; }

		public ICollection<string> ExcludedPaths { get; private set; }
		public string TempPath { get; set; }

		public bool? AllowPING { get; set; }
		public bool? AllowFileSubmit { get; set; }
		public bool? ExcludeClass3Signed { get; set; }
		public bool? CheckForAdminPriv { get; set; }
		public bool? EnableDefValidation { get; set; }

		public uint? ReputationGoodThreshold { get; set; }
		public uint? ReputationBadThreshold { get; set; }
		public string ReputationCAT { get; set; }
		public uint? ReputationTimeoutMS { get; set; }

		public string ProxyServer { get; set; }
		public string ProxyBypassList { get; set; }

		public string DefinitionsUpdateURL { get; set; }

		public RootkitDetectionMode? RootkitDetectionMode { get; set; }

		public bool? ProxyAutoDetect { get; set; }
		public string ProxyAutoConfigureURL { get; set; }
		public string ProxyAuthorizationUsername { get; set; }
		public SdSecureString ProxyAuthorizationPassword { get; set; }

		public NetworkResiliencyEffort? NetworkResiliency { get; set; }
		public string TargetOS { get; set; }
		public string CloudRepairServer { get; set; }

		/// <summary>
		/// Only read when ScanAsUsers is empty; a non-empty user list takes precedence.
		/// </summary>
		public bool ScanAllUsers { get; set; }
		public ICollection<SmrUser> ScanAsUsers { get; set; }

		public delegate void Callback(SmrStatusCode status, string message,
			string parameter, int result);

		public Callback UserCallback { get; set; }

		// Declare this as a member variable so that the automatic
		//  marshalling code creates a persistent wrapper.  Otherwise,
		//  the wrapping code will be GC'd when the constructor
		//  exits
		Invoke.ProgressFn callback;

		/// <summary>
		/// Receives raw UTF-16 pointers: a zero pointer becomes a null string, otherwise the text
		/// is copied, and the native return code reaches the user as a plain int. Without a
		/// UserCallback the notification is dropped.
		/// </summary>
		private void progress_callback(IntPtr cookie, SmrStatusCode code,
			IntPtr messageText, IntPtr messageParam,
			SmrReturnCode result)
		{
			if (UserCallback != null)
			{
				string msg = messageText.ToInt64() == 0 ? null : Marshal.PtrToStringUni(messageText);
				string param = messageParam.ToInt64() == 0 ? null : Marshal.PtrToStringUni(messageParam);

				UserCallback(code, msg, param, (int)result);
			}
		}

		internal SmrCollection ToCollection()
		{
			// Empty strings count as missing, so clearing any of these three defaults makes the
			// call throw before any native object is created.
			if (string.IsNullOrEmpty(ClientId) ||
				string.IsNullOrEmpty(ProductName) ||
				string.IsNullOrEmpty(ProductVersion))
			{
				throw new InvalidOperationException("Must supply at least Client ID, Product Name and Product Version.");
			}

			// Create a CPSConfiguration from this object
			var config = new SmrCollection();

			config.Set((int)Key.ClientID, ClientId);
			// Sent as text in the hyphenated "D" form, not as a binary GUID.
			config.Set((int)Key.MachineID, MachineId.ToString("D"));
			config.Set((int)Key.ProductName, ProductName);
			config.Set((int)Key.ProductVersion, ProductVersion);

			callback = new Invoke.ProgressFn(progress_callback);
			config.Set((int)Key.ProgressCallbacks, Invoke.CreateProgressCallback(callback));
			
			// Omitted when empty; otherwise the paths become a nested collection of string objects
			// keyed 0, 1, 2 and so on, in enumeration order.
			if (ExcludedPaths.Count > 0)
			{
				config.Set((int)Key.ExcludedPaths, new SmrCollection(ExcludedPaths));
			}

			// Only null is skipped, so an empty TempPath is still written; the same holds for the
			// other string settings below.
			if (TempPath != null)
			{
				config.Set((int)Key.TempPath, TempPath);
			}

			if (AllowPING != null)
			{
				config.Set((int)Key.AllowPING, AllowPING.Value);
			}

			if (AllowFileSubmit != null)
			{
				config.Set((int)Key.AllowFileSubmit, AllowFileSubmit.Value);
			}

			if (ExcludeClass3Signed != null)
			{
				config.Set((int)Key.ExcludeClass3Signed, ExcludeClass3Signed.Value);
			}

			if (CheckForAdminPriv != null)
			{
				config.Set((int)Key.CheckForAdminPriv, CheckForAdminPriv.Value);
			}

			if (EnableDefValidation != null)
			{
				config.Set((int)Key.EnableDefValidation, EnableDefValidation.Value);
			}

			if (ReputationGoodThreshold != null)
			{
				// The unsigned value goes through the int overload because the collection offers
				// no uint setter, only bool, int, long, object, string and pointer ones.
				config.Set((int)Key.ReputationGoodThreshold, (int)ReputationGoodThreshold.Value);
			}

			if (ReputationBadThreshold != null)
			{
				config.Set((int)Key.ReputationBadThreshold, (int)ReputationBadThreshold.Value);
			}

			if (ReputationCAT != null)
			{
				config.Set((int)Key.ReputationCAT, ReputationCAT);
			}

			if (ReputationTimeoutMS != null)
			{
				config.Set((int)Key.ReputationTimeoutMS, (int)ReputationTimeoutMS.Value);
			}

			if (ProxyServer != null)
			{
				config.Set((int)Key.ProxyServer, ProxyServer);
			}

			if (ProxyBypassList != null)
			{
				config.Set((int)Key.ProxyBypassList, ProxyBypassList);
			}

			if (DefinitionsUpdateURL != null)
			{
				config.Set((int)Key.DefinitionsUpdateURL, DefinitionsUpdateURL);
			}

			if (RootkitDetectionMode != null)
			{
				config.Set((int)Key.RootkitDetectionMode, (int)RootkitDetectionMode.Value);
			}

			if (ProxyAutoDetect != null)
			{
				config.Set((int)Key.ProxyAutoDetect, ProxyAutoDetect.Value);
			}

			if (ProxyAutoConfigureURL != null)
			{
				config.Set((int)Key.ProxyAutoConfigureURL, ProxyAutoConfigureURL);
			}

			if (ProxyAuthorizationUsername != null)
			{
				config.Set((int)Key.ProxyAuthorizationUsername, ProxyAuthorizationUsername);
			}

			if (ProxyAuthorizationPassword != null)
			{
				// The SdSecureString overload wraps the value in a temporary native string that is
				// released as soon as Set returns.
				config.Set((int)Key.ProxyAuthorizationPassword, ProxyAuthorizationPassword);
			}

			if (NetworkResiliency != null)
			{
				config.Set((int)Key.NetworkResiliency, (int)NetworkResiliency.Value);
			}

			if (TargetOS != null)
			{
				config.Set((int)Key.TargetOS, TargetOS);
			}

			if (CloudRepairServer != null)
			{
				config.Set((int)Key.CloudRepairServer, CloudRepairServer);
			}

			if (UserCallback != null)
			{
				callback = new Invoke.ProgressFn(progress_callback);
				config.Set((int)Key.ProgressCallbacks, Invoke.CreateProgressCallback(callback));
			}

			// If we want to scan specific users only
			if (ScanAsUsers.Count > 0)
			{
				// The users are copied into a List<SymBase> because the nested-collection
				// constructor takes ICollection<SymBase>, which an ICollection<SmrUser> does not
				// satisfy.
				List<SymBase> users = new List<SymBase>();
				foreach (SmrUser user in ScanAsUsers)
				{
					users.Add(user);
				}
				config.Set((int)Key.ScanAsUsers, new SmrCollection(users));
			}
			// Or if we want to scan all users, not including system users
			else if (ScanAllUsers)
			{
				// This is the same key as the user list but with a bool value, so the native side
				// sees either a collection or true, never both.
				config.Set((int)Key.ScanAsUsers, true);
			}

			return config;
		}
	}
}
