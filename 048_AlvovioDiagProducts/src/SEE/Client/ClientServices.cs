namespace Alvovio.Diag.Products.SEE.Client
{
    using System.Collections.Generic;
    using Database;
    using Framework;
    using Framework.Win;
    using Help;
    using Os;
    using Tables;
    using Globals = Alvovio.Help.Globals;

    internal class ClientServices
    {
        internal static List<ScService> List
        {
            get
            {
                List<ScService> list = new List<ScService>(_AgentServices);

                using (Framework.Db db = Globals.UserSdb.Current.OpenDb())
                {
                    list.AddRange(Services(db, "SeeClient.HardDiskInstallStatus", _HardDiskServices));
                    list.AddRange(Services(db, "SeeClient.RemovableInstallStatus", _RemoveableMediaServices));
                }

                return list;
            }
        }

        private static List<ScService> Services(Framework.Db db, string dbVar, List<ScService> services)
        {
            bool isInstalled = DbVar.Get<string>(db, dbVar, "NotInstalled_LT") == "Installed_LT";

            return isInstalled ? services : new List<ScService>();
        }

        private static readonly List<ScService> _AgentServices = new List<ScService>
        { new ScService("EAFRCliManager", ScService.StartMode.manual, RptServices.StatusOk, true, true, true)
        };

        private static readonly List<ScService> _RemoveableMediaServices = new List<ScService>
        { new ScService("EERfsfd", ScService.StartMode.auto, RptServices.StatusOk, true, true, true)
        };

        private static readonly List<ScService> _HardDiskServices = new List<ScService>
        { new ScService("eedDiskEncryptionDriver", ScService.StartMode.auto, RptServices.StatusOkOrNever, false, true, true)
        { IsDisplayedIfStopped = true, StatusIfNotInstalled = SdRptTbl.StatusType.zero }

        , new ScService("eedOpalDriver", ScService.StartMode.auto, RptServices.StatusOkOrNever, false, true, true)
        { IsDisplayedIfStopped = true, StatusIfNotInstalled = SdRptTbl.StatusType.zero }

        , new ScService("eedProtectionDriver", ScService.StartMode.auto, RptServices.StatusOk, true, true, true)
        };
    }
}
