using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	public class EPClientDefinitionDates : DbVarClass<EPClientDefinitionDates>
	{
		protected override string Dll
		{
			get
			{
				return "EPClient.dll";
			}
		}

		public List<DefinitionDate> DefinitionDatesList
		{
			get;
			set;
		}

		public EPClientDefinitionDates()
		{
			// Starts empty so callers can add dates without a null check; the setter can still
			// replace or null it.
			DefinitionDatesList = new List<DefinitionDate>();
		}
	}

	public class DefinitionDate
	{
		public string Name { get; set; }
		public string ValueName { get; set; }
		public string DateRevision { get; set; }
		
		/// <summary>
		/// Empty strings rather than null, so readers of a default instance need no null checks.
		/// </summary>
		public DefinitionDate()
		{
			Name = string.Empty;
			ValueName = string.Empty;
			DateRevision = string.Empty;
		}

		/// <summary>
		/// Arguments are stored as given, so null may still reach these properties through this
		/// constructor.
		/// </summary>
		public DefinitionDate(string name,string valueName, string dateRevision)
		{
			Name = name;
			ValueName = valueName;
			DateRevision = dateRevision;
		}
	}

	public class EPClientFeatures : DbVarClass<EPClientFeatures>
	{
		protected override string Dll
		{
			get
			{
				return "EPClient.dll";
			}
		}

		public List<Feature> FeatureList
		{
			get;
			set;
		}

		public EPClientFeatures()
		{
			// Same as the definition list: empty at construction, replaceable through the setter.
			FeatureList = new List<Feature>();
		}
	}

	public class Feature
	{
		public string Name { get; set; }
		public string MSIName { get; set; }
		public enum InstallState
		{
			/// <summary>
			/// Each state appears twice: the _LT members come first, so the two groups can be told
			/// apart by ordinal, and reordering them changes every stored or compared numeric
			/// value.
			/// </summary>
			Unknown_LT,		// LANGUAGE TRANSLATED
			NotInstalled_LT,	// LANGUAGE TRANSLATED
			Installed_LT,		// LANGUAGE TRANSLATED
			Enabled_LT,		// LANGUAGE TRANSLATED
			Disabled_LT,		// LANGUAGE TRANSLATED
			PartiallyFunctional_LT,	// LANGUAGE TRANSLATED
			Unknown,
			NotInstalled,
			Installed,
			Enabled,
			Disabled,
			PartiallyFunctional
		}
		public InstallState IState{ get; set; }

		public enum FindFeatureType
		{
			None,
			RegistryNative,
			RegistryWow64,
			DatFileAttribute,
			DatFileElement,
			/// <summary>
			/// None is the default for an unset lookup, while Unknown is a separate, last member;
			/// they are not interchangeable.
			/// </summary>
			DatFileAttributePolicyLink,
			Unknown
		}
		public FindFeatureType FFType { get; set; }
		public string Path1 { get; set; }
		public string Path2 { get; set; }
		public string Path3 { get; set; }
		public string Path4 { get; set; }
		public string AttributeName { get; set; }

		public enum ConfigurationState
		{
			/// <summary>
			/// As with InstallState, the translated members precede the plain ones, so inserting a
			/// member shifts the numbers of all that follow.
			/// </summary>
			Unknown_LT,		// LANGUAGE TRANSLATED
			Enabled_LT,		// LANGUAGE TRANSLATED
			Disabled_LT,		// LANGUAGE TRANSLATED
			NotConfigurable_LT,	// LANGUAGE TRANSLATED
			Unknown,
			Enabled,
			Disabled,
			NotConfigurable
		}
		public ConfigurationState CState{ get; set; }

		public Feature()
		{
			Name = string.Empty;
			MSIName = string.Empty;
			// A new feature starts in the translated Unknown state, not plain Unknown, and every
			// constructor but one keeps that default.
			IState = InstallState.Unknown_LT;
			FFType = FindFeatureType.None;
			Path1 = string.Empty;
			Path2 = string.Empty;
			Path3 = string.Empty;
			Path4 = string.Empty;
			AttributeName = string.Empty;
			CState = ConfigurationState.Unknown_LT;
		}

		// This has the minimum amount of information needed to query the state... name, find feature type and path to registry key (native)
		public Feature(string name, string msiName, FindFeatureType ffType, string path1)
		{
			Name = name;
			MSIName = msiName;
			IState = InstallState.Unknown_LT;
			FFType = ffType;
			Path1 = path1;
			Path2 = string.Empty;
			Path3 = string.Empty;
			Path4 = string.Empty;
			AttributeName = string.Empty;
			CState = ConfigurationState.Unknown_LT;
		}

		// This has the minimum amount of information needed to query the state... name, find feature type and path to registry key (64-bit)
		public Feature(string name, string msiName, FindFeatureType ffType, string path1, string path2)
		{
			Name = name;
			MSIName = msiName;
			IState = InstallState.Unknown_LT;
			FFType = ffType;
			Path1 = path1;
			Path2 = path2;
			Path3 = string.Empty;
			Path4 = string.Empty;
			AttributeName = string.Empty;
			CState = ConfigurationState.Unknown_LT;
		}

		// This has the minimum amount of information needed to query the state... name, install state, find feature type and path to registry key (64-bit)
		public Feature(string name, string msiName, InstallState state, FindFeatureType ffType, string path1, string path2)
		{
			Name = name;
			MSIName = msiName;
			IState = state;
			FFType = ffType;
			Path1 = path1;
			Path2 = path2;
			Path3 = string.Empty;
			Path4 = string.Empty;
			AttributeName = string.Empty;
			CState = ConfigurationState.Unknown_LT;
		}

		// This is used to find a feature setting written to a file
		public Feature(string name, string msiName, FindFeatureType ffType, string path1, string path2, string attribute)
		{
			Name = name;
			MSIName = msiName;
			IState = InstallState.Unknown_LT;
			FFType = ffType;
			Path1 = path1;
			Path2 = path2;
			Path3 = string.Empty;
			Path4 = string.Empty;
			AttributeName = attribute;
			CState = ConfigurationState.Unknown_LT;
		}

		// This is used to find a feature setting written in reg & file
		public Feature(string name, string msiName, FindFeatureType ffType, string path1, string path2, string path3, string path4, string attribute)
		{
			Name = name;
			MSIName = msiName;
			IState = InstallState.Unknown_LT;
			FFType = ffType;
			// Path3 and Path4 are filled only here; every other constructor leaves them empty, so
			// a lookup that needs them must be built with this overload.
			Path1 = path1;
			Path2 = path2;
			Path3 = path3;
			Path4 = path4;
			AttributeName = attribute;
			CState = ConfigurationState.Unknown_LT;
		}
	}
}
