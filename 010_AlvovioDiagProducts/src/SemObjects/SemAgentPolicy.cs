/*
 * Reads an agent policy from metadata XML into string properties, keeping each attribute's text
 * exactly as read, with no conversion or validation. DoParseRootElement collects Location entries
 * from the root element. Each private Parse method copies attributes from the node it is given
 * into one group of properties, and most of them log what they set. The five log categories share
 * the LogParams struct and its Parse helper, one call per tag. A Location keeps its name and the
 * SemLocationConfig that its reference resolves to through the shared sem_objects dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Alvovio.Diag.Framework;
using static Alvovio.Diag.Products.BasicMetadataQuery;

namespace Alvovio.Diag.Products.SemObjects
{
	class SemAgentPolicy : MetadataObject<SemAgentPolicy>
	{
		/// <summary>
		/// Has only a getter, so the list instance never changes, but callers and
		/// DoParseRootElement can add to it. Each parse of a root element appends to what is
		/// already there rather than replacing it.
		/// </summary>
		public List<Location> Locations
		{
			get { return _Locations; }
		}
		private List<Location> _Locations = new List<Location>();

		/// <summary>
		/// Every setting below stays null until a Parse method assigns it. A method that runs
		/// overwrites each property it reads with whatever GetAttributeValue returns for that
		/// attribute.
		/// </summary>
		public string CommunicationMode { get; set; }
		public string PollModeHeartbeatFrequency { get; set; }
		public string RandomizationRange { get; set; }
		public string AppUploadEnable { get; set; }
		public string DefaultServerListId { get; set; }

		/// <summary>
		/// Holds the three attributes of one log-setting element as raw strings. Parse fills it,
		/// and ToString packs it into one short text for the log line in ParseLog.
		/// </summary>
		public struct LogParams
		{
			public string MaxLogSize;
			public string MaxLogDays;
			public string UploadIt;
			/// <summary>
			/// tag_name is used as an XPath relative to element, so a plain name such as
			/// "SystemLogSetting" only matches a direct child. If several children match, only the
			/// first is read.
			/// </summary>
			public static LogParams Parse(XmlNode element, string tag_name)
			{
				XmlNode node = element.SelectSingleNode(tag_name);
				if (node != null)
				{
					return new LogParams() {
						MaxLogSize = node.GetAttributeValue("MaxLogSize"),
						MaxLogDays = node.GetAttributeValue("MaxLogDays"),
						UploadIt = node.GetAttributeValue("UploadIt"),
					};
				}

				// When the tag is missing, the result is the default struct with all three fields
				// null, which ToString renders as "{,,}".
				return new LogParams();
			}
			public override string ToString()
			{
				// Null fields become empty text between the commas. For example, MaxLogSize "10",
				// MaxLogDays null and UploadIt "1" give "{10,,1}".
				return "{" + (MaxLogSize ?? "") + "," + (MaxLogDays ?? "") + "," + (UploadIt ?? "") + "}";
			}
		}
		/// <summary>
		/// LogParams is a struct, so these getters return copies. A field such as
		/// SystemLogSettings.MaxLogSize cannot be assigned through the property; assign a whole new
		/// LogParams instead.
		/// </summary>
		public LogParams SystemLogSettings { get; set; }
		public LogParams SecurityLogSettings { get; set; }
		public LogParams PacketLogSettings { get; set; }
		public LogParams TrafficLogSettings { get; set; }
		public LogParams BehaviorLogSettings { get; set; }

		public string EnableSubmissions { get; set; }
		public string EnableMrCleanSubmissions { get; set; }
		public string EnableAVSubmissions { get; set; }
		public string EnableAVSilentSubmissions { get; set; }
		public string EnableSONARBadSubmissions { get; set; }
		public string EnableSONARGoodSubmissions { get; set; }
		public string LockEnableSubmissions { get; set; }
		public string EnableReputation { get; set; }
		public string LockEnableReputation { get; set; }

		public string PrivateInsightServerType { get; set; }
		public string EnablePrivateInsightServer { get; set; }
		public string EnableFailoverToAlvovioServer { get; set; }

		public string PriName { get; set; }
		public string PriEnable { get; set; }
		public string PriAddress { get; set; }
		public string PriPort { get; set; }
		public string PriProtocol { get; set; }
		public string PriLegacyClientSupport { get; set; }

		public string TPEnable { get; set; }
		public string TPLockEnable { get; set; }
		public string TPDisplayNotificationMessage { get; set; }
		public string TPLockDisplayNotificationMessage { get; set; }

		public string TPAction { get; set; }
		public string TPLockAction { get; set; }

		public string EnableSignatureValidation { get; set; }

		public string LocationCheckFrequency { get; set; }

		public string AskPwdWhenOpenAgentGUI { get; set; }
		public string AskPwdWhenExit { get; set; }
		public string AskPwdWhenImportOrExportProfile { get; set; }
		public string AskPwdWhenUninstall { get; set; }

		public string ComputerLockdownEnable { get; set; }
		public string ComputerLockdownMode { get; set; }

		public string RebootMethod { get; set; }
		public string RebootSchedule { get; set; }
		public string RebootDay { get; set; }
		public string RebootMinutes { get; set; }
		public string RebootRandomize { get; set; }
		public string RebootRandomizeHours { get; set; }
		public string RebootPromptUser { get; set; }
		public string RebootPromptType { get; set; }
		public string RebootLocked { get; set; }

		protected override void DoParseRootElement(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			// If the node is not an XmlElement, the cast yields null and no locations are added.
			XmlElement element = node as XmlElement;
			if (element != null)
			{
				// GetElementsByTagName matches Location elements at any depth below the root, in
				// document order, not only direct children.
				foreach (XmlNode loc_node in element.GetElementsByTagName("Location"))
				{
					Locations.Add(new Location().Parse(loc_node, sem_objects));
				}
			}
		}

		#region metadata parse
		private void ParseCommunication(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			CommunicationMode = element.GetAttributeValue("Mode");
			PollModeHeartbeatFrequency = element.GetAttributeValue("PollModeHeartbeatFreq");
			RandomizationRange = element.GetAttributeValue("RandomizationRange");;
			// If there are several AppUpload children, the last one wins. If there are none,
			// AppUploadEnable keeps its earlier value because it is only assigned inside the loop.
			foreach(XmlNode node in element.SelectNodes("AppUpload"))
			{
				AppUploadEnable = node.GetAttributeValue("Enable");
			}
			foreach(XmlNode node in element.SelectNodes("ObjReference"))
			{
				// The "" default means a reference without TargetType never matches. References of
				// other target types are ignored, and the last DefaultServerList reference wins.
				if (node.GetAttributeValue("TargetType", "") == "DefaultServerList")
				{
					DefaultServerListId = node.GetAttributeValue("TargetId");
				}
			}

			// Unset values are shown as "(null)" so that a missing attribute can be told apart
			// from an empty one in the log.
			Log("Set Communication params: Mode=" + (CommunicationMode ?? "(null)") +
					", PollModeHeartbeatFreq=" + (PollModeHeartbeatFrequency ?? "(null)") +
					", RandomizationRange=" + (RandomizationRange ?? "(null)") +
					", AppUploadEnable=" + (AppUploadEnable ?? "(null)") +
					", DefaultServerListId=" + (DefaultServerListId ?? "(null)"));
		}

		private void ParseLog(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			// Each missing tag yields an all-null LogParams, so an earlier value for that category
			// is replaced.
			SystemLogSettings = LogParams.Parse(element, "SystemLogSetting");
			SecurityLogSettings = LogParams.Parse(element, "SecurityLogSetting");
			TrafficLogSettings = LogParams.Parse(element, "TrafficLogSetting");
			PacketLogSettings = LogParams.Parse(element, "PacketLogSetting");
			BehaviorLogSettings = LogParams.Parse(element, "BehaviorLogSetting");

			Log("Set log settings: Sys:" + SystemLogSettings.ToString() +
				" Sec:" + SecurityLogSettings.ToString() +
				" Trf:" + TrafficLogSettings.ToString() +
				" Pkt:" + PacketLogSettings.ToString() +
				" Bhv:" + BehaviorLogSettings.ToString());
		}

		private void ParseExternalCommunication(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			EnableSubmissions = node.GetAttributeValue("EnableSubmissions");
			EnableMrCleanSubmissions = node.GetAttributeValue("EnableMrCleanSubmissions");
			EnableAVSubmissions = node.GetAttributeValue("EnableAVSubmissions");
			EnableAVSilentSubmissions = node.GetAttributeValue("EnableAVSilentSubmissions");
			EnableSONARBadSubmissions = node.GetAttributeValue("EnableSONARBadSubmissions");
			EnableSONARGoodSubmissions = node.GetAttributeValue("EnableSONARGoodSubmissions");
			LockEnableSubmissions = node.GetAttributeValue("LockEnableSubmissions");
			EnableReputation = node.GetAttributeValue("EnableReputation");
			LockEnableReputation = node.GetAttributeValue("LockEnableReputation");
			PrivateInsightServerType = node.GetAttributeValue("PrivateInsightServerType");
			EnablePrivateInsightServer = node.GetAttributeValue("EnablePrivateInsightServer");
			// The attribute name is spelled "EnableFailOverToAlvovioServer", with a capital O,
			// unlike the property name. Matching is case-sensitive.
			EnableFailoverToAlvovioServer = node.GetAttributeValue("EnableFailOverToAlvovioServer");

			// The break means only the first PrivateInsightServer in the group is read. With no
			// such element, the Pri properties keep their earlier values and only the
			// ExternalCommunication line is logged.
			foreach(XmlNode private_cloud_server in node.SelectNodes("PrivateInsightServerGroup/PrivateInsightServer"))
			{
				PriName = private_cloud_server.GetAttributeValue("Name");
				PriEnable = private_cloud_server.GetAttributeValue("Enable");
				PriAddress = private_cloud_server.GetAttributeValue("Address");
				PriPort = private_cloud_server.GetAttributeValue("Port");
				PriProtocol = private_cloud_server.GetAttributeValue("Protocol");
				PriLegacyClientSupport = private_cloud_server.GetAttributeValue("LegacyClientSupport");
				Log("Set PrivateInsightServer parameters");
				break;
			}

			Log("Set ExternalCommunication parameters");
		}

		private void ParseTamperProtectionPolicy(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			// The whole tamper block depends on this child. Without it, no TP property is touched
			// and nothing is logged.
			XmlNode tamper_settings_node = node.SelectSingleNode("TamperProtection");
			if (tamper_settings_node != null)
			{
				TPEnable = tamper_settings_node.GetAttributeValue("EnableTP");
				TPLockEnable = tamper_settings_node.GetAttributeValue("LockEnableTP");
				TPDisplayNotificationMessage = tamper_settings_node.GetAttributeValue("DisplayNotificationMessage");
				TPLockDisplayNotificationMessage = tamper_settings_node.GetAttributeValue("LockDisplayNotificationMessage");
				Log("Parsed Tamper Protection settings");

				// Action and LockAction are read only when this nested path exists under
				// TamperProtection. Otherwise they keep their earlier values.
				XmlNode tamper_process_setting_node = tamper_settings_node.SelectSingleNode("TamperProcessSettings/TamperProtectionSettings");
				if (tamper_process_setting_node != null)
				{
					TPAction = tamper_process_setting_node.GetAttributeValue("Action");
					TPLockAction = tamper_process_setting_node.GetAttributeValue("LockAction");
					Log("Parsed Tamper Protection process settings");
				}
			}
		}

		private void ParseServerCertificate(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			EnableSignatureValidation = node.GetAttributeValue("EnableSignatureValidation");
			Log("Set EnableSignatureValidation=" + (EnableSignatureValidation ?? "(null)"));
		}

		private void ParseAutoLocation(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			LocationCheckFrequency = node.GetAttributeValue("LocationCheckFrequency");
			Log("Set LocationCheckFrequency=" + (LocationCheckFrequency ?? "(null)"));
		}

		private void ParsePasswordProtection(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			AskPwdWhenOpenAgentGUI = node.GetAttributeValue("AskPwdWhenOpenAgentGUI");
			AskPwdWhenExit = node.GetAttributeValue("AskPwdWhenExit");
			AskPwdWhenImportOrExportProfile = node.GetAttributeValue("AskPwdWhenImportOrExportProfile");
			AskPwdWhenUninstall = node.GetAttributeValue("AskPwdWhenUninstall");
		}

		private void ParseComputerLockdownProtection(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			ComputerLockdownEnable = node.GetAttributeValue("Enable");
			ComputerLockdownMode = node.GetAttributeValue("Mode");
			Log("Set computer lockdown mode: " + (ComputerLockdownEnable ?? "(null)") + ", " + (ComputerLockdownMode ?? "(null)"));
		}

		private void ParseRebootOptions(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			RebootMethod = node.GetAttributeValue("RebootMethod");
			RebootSchedule = node.GetAttributeValue("RebootSchedule");
			RebootDay = node.GetAttributeValue("RebootDay");
			RebootMinutes = node.GetAttributeValue("RebootMinutes");
			// From here on, the attribute names drop the "Reboot" prefix that the property names
			// carry.
			RebootRandomize = node.GetAttributeValue("Randomize");
			RebootRandomizeHours = node.GetAttributeValue("RandomizeHours");
			RebootPromptUser = node.GetAttributeValue("PromptUser");
			RebootPromptType = node.GetAttributeValue("PromptType");
			RebootLocked = node.GetAttributeValue("Locked");
			Log("Set reboot options");
		}
		#endregion metadata parse

		/// <summary>
		/// A named location inside the agent policy. Its Config is filled only when
		/// ParseObjReference runs.
		/// </summary>
		public class Location : SEPM_XmlObject<Location>
		{
			public string Name { get; set; }
			public SemLocationConfig Config { get; set; }

			protected override void DoParseRootElement(XmlNode element, Dictionary<string, Metadata> sem_objects)
			{
				Name = element.GetAttributeValue("Name");
			}

			public void ParseObjReference(XmlNode element, Dictionary<string, Metadata> sem_objects)
			{
				// The "as" cast leaves Config null when the reference does not load as a
				// SemLocationConfig.
				Config = LoadObjRef(element, sem_objects) as SemLocationConfig;
			}
		}
	}
}
