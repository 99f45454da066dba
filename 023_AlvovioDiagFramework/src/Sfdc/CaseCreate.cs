/*
 * Describes a new support case as a flat set of properties whose names end in __c.
 * CaseSYMSORTService.Create serializes it as the one element of an array. Four values are fixed by
 * getter-only properties, the subject is set in the constructor, and callers fill in the rest.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc {
    public class CaseCreate {
        /// <summary>
        /// Json.NET writes getter-only public properties as well, so every created case carries
        /// these constant values.
        /// </summary>
        public string Business_Unit__c { get { return "BRILERO"; } }
        public string Context__c { get { return "Con"; } }
        public string Record_Type_Name__c { get { return "Next Gen Console"; } }
        public string Engineer_Level__c { get { return "FL"; } }
        public string Platform__c { get; set; }
        public string Platform_Version__c { get; set; }
        public string Severity__c { get; set; }
        public string Account_ID__c { get; set; }
        public string Contact_ID__c { get; set; }
        public string Product_ID__c { get; set; }
        public string Product_Version_ID__c { get; set; }
        public string Entitlement_ID__c { get; set; }
        public string Subject__c { get; set; } //Created by BrileRo
        public string Description__c { get; set; }

        public CaseCreate() {
            Subject__c = "Created by BrileRo";
        }
    }
}
