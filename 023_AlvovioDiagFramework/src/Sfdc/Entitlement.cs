/*
 * Holds an entitlement record with its account, product SKU and start and end dates.
 * EntitlementWithProducts extends it with a status and a product list.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc {
    public class Entitlement 
	{
		public string BusinessHoursId { get; set; }
		public string Name { get; set; }
		public DateTime EndDate { get; set; }
		public string AccountId { get; set; }
		public string EntitlementDescription { get; set; }
		public DateTime StartDate { get; set; }
		public string InstalledAtAddress { get; set; }
		public string Type { get; set; }
		public string AccountName { get; set; }
        public string Id { get; set; }
		public string ProductSKU { get; set; }
    }
}
