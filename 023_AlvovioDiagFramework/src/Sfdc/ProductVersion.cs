/*
 * Holds a product version record as the version lookups return it.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc {
    public class ProductVersion 
	{
        public string Id { get; set; }
		public string Name { get; set; }
		public string Product__c { get; set; }
		public String EOPS__c { get; set; }
    }
}
