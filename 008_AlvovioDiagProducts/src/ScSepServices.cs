/*
 * Collects Windows services, either for the local system or for all SEP services. With
 * AllSepWithRegKeys it also collects each found service's registry key together with its subkeys.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class ScSepServices : Collector
    {		
        public enum ServicesType
		{
			ForThisSystem,
			AllSep,
			AllSepWithRegKeys,
		}

		public ScSepServices()
		{
			Type = ServicesType.ForThisSystem;
		}

		protected override bool AddNameToSource
		{	
			get {return true;}
		}

		public ServicesType		Type		{get; set;}

		public override Tables.SdCmdTbl.Status Run()
		{
			ScServices servicesScript = new Diag.Os.ScServices();

			// AllSep and AllSepWithRegKeys use the same service list and differ only in the
			// registry step below.
			if (Type == ServicesType.ForThisSystem)
			{
				servicesScript = new Diag.Os.ScServices(SepServices.ForThisSystem);
			}
			else // All services
			{
				servicesScript = new Diag.Os.ScServices(SepServices.AllSep);
			}

            servicesScript.DirectCmd(new ObjectName(this), Name == null ? "ScSepServices" : Name);

			// Do we also want registry keys for those services?
			if (Type == ServicesType.AllSepWithRegKeys)
			{
				RegistryCollector regCommon = new RegistryCollector(Db);

				foreach (ScService service in servicesScript.Services)
				{
					// A failure on one service's key is ignored, so the keys of the remaining
					// services are still collected.
					try
					{
						regCommon.CollectKey("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + service.ServiceName, SystemView.NATIVE, ScRegKey.CollectType.SubKeys);
					}
					catch (Exception) { /* Any errors are ignored */}
				}
			}

			return Tables.SdCmdTbl.Status.Complete;
		}
    }

    public class ScSepServicesRegistry : ScSepServices
    {
        public ScSepServicesRegistry() { Type = ServicesType.AllSepWithRegKeys; }
        public override Tables.SdCmdTbl.Status  Run()
        {
 	        // The base result is not used; this always reports Complete.
 	        base.Run();
            return Tables.SdCmdTbl.Status.Complete;
        }
    }
}
