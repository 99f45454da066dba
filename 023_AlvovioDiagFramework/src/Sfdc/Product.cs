/*
 * Holds a support product record with its family and inactive flag.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc {
    public class Product 
	{
        public string Id { get; set; }
		public string Name { get; set; }
		public string RecordTypeId { get; set; }
		public bool InActive__c { get; set; }
		public String Product_Family__c { get; set; }
    }
}
