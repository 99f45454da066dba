using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using NIS = Alvovio.Diag.Products.N360;
using Alvovio.Diag.Tables;
using Db = Alvovio.Diag.Framework;
using SDF = Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Windows.Forms;

namespace Alvovio.Diag.Products
{
    class Services
    {
        /// <summary>
        /// Exit-code sets a service may report and still count as healthy. OkOrNever also accepts
        /// 1077.
        /// </summary>
        internal static int[] Ok = new int[] { 0 };
        internal static int[] OkOrNever = new int[] { 0, 1077 };

        /// <summary>
        /// Picks the driver list by the architecture of the detected OS; anything not reported as
        /// x32 gets the x64 list.
        /// </summary>
        internal static List<ScService> OsSpecificServices
        {
            get
            {
                if (NIS.InstalledOS.Architecture == SDF.SdOs.OsArchitecture.x32)
                    return X86Services;
                else
                    return X64Services;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read, so callers may append to the result without altering
        /// later reads.
        /// </summary>
        private static List<ScService> X86Services
        {
            get
            {
                List<ScService> sList = new List<ScService>();
                sList.AddRange(COMMON);
                sList.Add(new ScService("BHDrvx86"));
                sList.Add(new ScService("IDSxpx86"));
                sList.Add(new ScService("SYMTDI"));

                return sList;
            }
        }

        private static List<ScService> X64Services
        {
            get
            {
                List<ScService> sList = new List<ScService>();
                sList.AddRange(COMMON);
                sList.Add(new ScService("BHDrvx64"));
                sList.Add(new ScService("IDSVia64"));
                sList.Add(new ScService("SymNetS"));

                return sList;
            }
        }

        /// <summary>
        /// Services and drivers present on both architectures. A new list is returned each time so
        /// the AddRange copies cannot share state.
        /// </summary>
        private static List<ScService> COMMON
        {
            get
            {
                return new List<ScService>() {
                    new ScService("NAVENG"),
                    new ScService("NAVEX15"),
                    new ScService("SymDS"),
                    new ScService("eeCtrl"),
                    new ScService("SymEFA"),
                    new ScService("SymIRON"),
                    new ScService("SRTSP"),
                    new ScService("SRTSPX"),
                    new ScService("SymEvent"),
                };
            }
        }
    }

    // NIS specific services may need to be different for different versions, so
    // declare them here and use them when needed
    class NISServices : Services
    {
        static List<ScService> nisCurrentServices = new List<ScService>();
        /// <summary>
        /// Built once on first read and then cached. The Count == 0 test relies on the added
        /// entries; if OsSpecificServices ever came back empty, the two product services would be
        /// appended again on the next read.
        /// </summary>
        internal static List<ScService> CurrentServices
        {
            get
            {
                if (nisCurrentServices.Count == 0)
                {
                    nisCurrentServices = OsSpecificServices;
                    nisCurrentServices.Add(new ScService("NIS", ScService.StartMode.Manual, Ok, true, true, true, null));
                    nisCurrentServices.Add(new ScService("ccSet_NIS"));
                }
                return nisCurrentServices;
            }
        }
    }

    // N360 specific services
    class N360Services : Services
    {
        static List<ScService> n360CurrentServices = new List<ScService>();
        /// <summary>
        /// Same lazy build as the NIS list. The product service is Manual-start and carries extra
        /// flags; ccSet_N360 uses the defaults.
        /// </summary>
        internal static List<ScService> CurrentServices
        {
            get
            {
                if (n360CurrentServices.Count == 0)
                {
                    n360CurrentServices = OsSpecificServices;
                    n360CurrentServices.Add(new ScService("N360", ScService.StartMode.Manual, Ok, true, true, true, null));
                    n360CurrentServices.Add(new ScService("ccSet_N360"));
                }
                return n360CurrentServices;
            }
        }
    }
}
