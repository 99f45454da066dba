namespace Alvovio.Diag.Products.SEE
{
    using System.Collections.Generic;
    using Framework;
    using Framework.Win;
    using Tables;

    /// <summary>
    /// What the endpoint encryption products share: the version a product of the family reports,
    /// and the install folders of its components and logs read from its registry key.
    /// </summary>
    internal static class SeeLib
    {
        /// <summary>
        /// A component of a product: its subkey under the product's key, the folder map name its
        /// install folder gets, and the variable (after the short name) that says whether it is installed.
        /// </summary>
        internal class MapDirPath
        {
            public string SubKey { get; private set; }
            public string MapName { get; private set; }
            public string InstallStatusVar { get; private set; }

            public MapDirPath(string subKey, string mapName, string installStatusVar)
            {
                SubKey = subKey;
                MapName = mapName;
                InstallStatusVar = installStatusVar;
            }
        }

        /// <summary>
        /// A release is known by two version strings: the management server's (its configuration
        /// file's version) and the client and console's; an empty one is not recognised.
        /// </summary>
        internal static string GetVersion(string shortName, string clientVersion, string serverVersion)
        {
            return shortName == SdProd.ProductShortName.SeeServer.ToString() ? serverVersion : clientVersion;
        }

        /// <summary>
        /// Maps each component's install folder (installDir of its subkey) and records
        /// "&lt;shortName&gt;.&lt;InstallStatusVar&gt;" as Installed_LT or NotInstalled_LT, as the service lists read it.
        /// </summary>
        internal static void SetComponentPaths(ProductWrite product, Dictionary<Component, MapDirPath> map, string baseKey, string shortName)
        {
            foreach (MapDirPath component in map.Values)
            {
                string installDir = null;
                using (RegKey key = RegKey.Open(baseKey + @"\" + component.SubKey))
                {
                    if (key != null)
                        installDir = key.GetStringValue("installDir");
                }

                bool installed = !string.IsNullOrEmpty(installDir);
                if (installed)
                    product.MapDir(SystemView.Native, installDir, component.MapName);
                DbVar.Set(product.Db, shortName + "." + component.InstallStatusVar, installed ? "Installed_LT" : "NotInstalled_LT");
            }
        }

        /// <summary>Maps the folder the product's key names in valueName, when it names one.</summary>
        internal static void SetLogPaths(ProductWrite product, string baseKey, string valueName, string mapName)
        {
            using (RegKey key = RegKey.Open(baseKey))
            {
                string dir = key == null ? null : key.GetStringValue(valueName);
                if (!string.IsNullOrEmpty(dir))
                    product.MapDir(SystemView.Native, dir, mapName);
            }
        }
    }
}
