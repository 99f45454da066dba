/*
 * Holds the Exchange facts gathered for the product as a DbVarClass value: a permission record
 * with the organization's schema version, and a server record with its version, name, role and
 * type. The constructor creates both nested records, so code that fills them in can set their
 * properties straight away. The Dll override supplies "EV.dll" to the base class.
 */
using System;
using System.Management;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;



namespace Alvovio.Diag.Products
{
    public class ExchangePermission 
    {
        public bool HasPermission { get; set; }
        public string OrgExchangeSchemaVersion { get; set; }

    }

    public class ExcahngeServerVersion
    {
        public string ExchangeVersion { get; set; }
        public string ExchangeName { get; set; }
        public string ExchangeServerRole { get; set; }
        public EVExchangeCollector.ExchangeServerVersionType ExchangeType { get; set; }
    }

      public class EVExchangeVar : DbVarClass<EVExchangeVar>
    {

        public ExchangePermission ExchangePermissionRole { get; set; }

        public ExcahngeServerVersion ExchangeVersion { get; set; }


        

        #region DLL

        const string EVDLL = "EV.dll";

        protected override String Dll
        {
            get
            {
                return EVDLL;
            }
        }


        #endregion

         public EVExchangeVar()
        {
           ExchangePermissionRole = new ExchangePermission();
           ExchangeVersion = new ExcahngeServerVersion();
        }
    }

}
