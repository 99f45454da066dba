/*
 * Wraps System.Management to read WMI data from the root\cimv2 namespace of a named computer. Both
 * classes connect in their constructors, so an unreachable host or a denied connection throws
 * there. WMIServiceHelper finds one service by its service name or display name and maps its State
 * text to a ServiceStatus. WMIHelper runs any WQL query and then returns the results one at a time
 * through Next. It keeps the result collection and its enumerator in fields between calls, so
 * RunQuery must succeed before Next returns anything, and each new successful query replaces the
 * old results.
 */
using System;
using System.Management;

namespace Alvovio.Diag.Products
{
    //one class to wrap everything we need to use WMI
    public class WMIServiceHelper
    {
        private ManagementScope MgtScope = null; //for connect to remote computer
        public WMIServiceHelper(string CompName)
        {
            //only use default option
            ConnectionOptions co = new ConnectionOptions();
            // The path is plain concatenation, so CompName "SRV01" gives \\SRV01\root\cimv2.
            MgtScope = new ManagementScope(@"\\" + CompName + @"\root\cimv2");
            MgtScope.Options = co;
            MgtScope.Connect();
            return;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added before a quote
        /// is not doubled again. For example, O'B\x becomes O\'B\\x. A null value is returned as
        /// null, and concatenating null into the query yields '' as the compared value.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Retrieve the state of specified service on the computer given in the constructor.
        /// Either Service name or Display name is required.
        /// </summary>
        /// <param name="Name">Service name or Display name</param>
        /// <param name="isServiceName">Does the Name parameter contain a Service name?</param>
        /// <returns>ServiceStatus</returns>
        public Alvovio.Diag.Tables.ServiceTbl.ServiceStatus GetState(string Name, bool isServiceName)
        {
            SelectQuery query;
            string value = EscapeWql(Name);
            if (isServiceName)
            {
                query = new SelectQuery("select * from Win32_Service where name = '" + value + "'");
            }
            else
            {
                query = new SelectQuery("select * from Win32_Service where DISPLAYNAME = '" + value + "'");
            }
            using (ManagementObjectSearcher mgtSearch = new ManagementObjectSearcher(this.MgtScope, query))
            {
                ManagementObjectCollection mgtObjCollection = mgtSearch.Get();

                // Every branch of the switch returns, so only the first object found is examined.
                // This matters when several services share a display name. If nothing matches,
                // control falls through to UNKNOWN below.
                foreach (ManagementObject mgtObj in mgtObjCollection)
                {
                    string state = (string)mgtObj["State"];
                    switch (state)
                    {
                        case "Stopped":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_STOPPED;
                        case "Start Pending":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_STARTING;
                        case "Stop Pending":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_STOPPING;
                        case "Running":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_RUNNING;
                        case "Continue Pending":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_CONTINUEING;
                        case "Pause Pending":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_PAUSING;
                        case "Paused":
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.STATE_PAUSED;
                        // A State text not listed above, or a null State, maps to UNKNOWN.
                        default:
                            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.UNKNOWN;
                    }
                }
            }
            return Alvovio.Diag.Tables.ServiceTbl.ServiceStatus.UNKNOWN;
        }
    }

    public class WMIHelper
    {
        private ManagementScope MgtScope = null; //for connect to remote computer
        private ManagementObjectCollection MgtObjCollection = null;
        private ManagementObjectCollection.ManagementObjectEnumerator MgtObjEnum = null;

        /// <summary>
        /// If not okay, an exception is thrown
        /// </summary>
        public WMIHelper(string CompName, bool bWow64 = false)
        {
            // These context values choose whether the 32-bit or the 64-bit provider answers.
            // __RequiredArchitecture makes the 32-bit choice mandatory.
            ManagementNamedValueCollection ctxVars = new ManagementNamedValueCollection();
            if (bWow64)
            {
                ctxVars.Add("__ProviderArchitecture", 32);
                ctxVars.Add("__RequiredArchitecture", true);
            }
            else
                ctxVars.Add("__ProviderArchitecture", 64);

            ObjectGetOptions objOpt = new ObjectGetOptions(ctxVars);

            ConnectionOptions co = new ConnectionOptions();

            co.Context = ctxVars;

            // The options are passed in before Connect so that the architecture context applies to
            // this connection.
            MgtScope = new ManagementScope(@"\\" + CompName + @"\root\cimv2", co);
            MgtScope.Connect();

            return;
        }
        /// <summary>
        /// Returns false on error
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public bool RunQuery(String query)
        {
            // Any exception is swallowed and false is returned. The fields are assigned only after
            // Get succeeds, so on failure they keep the previous query's results.
            try
            {
                System.Management.ManagementObjectSearcher mgtSearch = null;
                mgtSearch = new ManagementObjectSearcher(MgtScope, new ObjectQuery(query));
                MgtObjCollection = mgtSearch.Get();
                MgtObjEnum = MgtObjCollection.GetEnumerator();
                return true;

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Next returns null both before any successful query and after the last object, so callers
        /// loop until null. The enumerator is never reset, so each result set can be walked only
        /// once.
        /// </summary>
        public ManagementObject Next()
        {
            if (MgtObjCollection == null || MgtObjEnum == null)
                return null;

            if (MgtObjEnum.MoveNext())
            {
                return (ManagementObject)MgtObjEnum.Current;
            }
            return null;
        }
        public bool IsConnected
        {
            // Both conditions are needed because MgtScope.IsConnected cannot be read while
            // MgtScope is null.
            get { return MgtScope != null && MgtScope.IsConnected; }
        }
    }     
}
