/*
 * Holds plain data classes for case-site records: accounts, addresses, cases and their comments.
 * They carry no logic, and property names follow the site's field names exactly, where a __c
 * suffix marks a custom field and a __r suffix a related record.
 */
using System;

namespace Alvovio.Diag.Framework.Sfdc
{
    public class Account
    {
        public string Name { get; set; }
        public string RecordTypeId { get; set; }
        public string Familiar_Account_Name__c { get; set; }
        /// <summary>
        /// ShippingAddress is a plain string while BillingAddress below is a structured Address, so
        /// the two cannot be handled alike.
        /// </summary>
        public string ShippingAddress { get; set; }
        public string Division { get; set; }
        public string Region__c { get; set; }
        public string Id { get; set; }
        public string D_B_Account_Name__c { get; set; }
        public string GEO__c { get; set; }
        public Address BillingAddress { get; set; }
    }

    public class Address
    {
        public string city { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, so a caller must parse them before any numeric use.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string postalCode { get; set; }
        public string state { get; set; }
        public string stateCode { get; set; }
        public string street { get; set; }
    }

    public class Case
    {
        public string AccountId { get; set; }
        public string CaseNumber { get; set; }
        public string ContactId { get; set; }
        public string Description { get; set; }
        public string EntitlementId { get; set; }
        public string Id { get; set; }
        public string Status { get; set; }
        public string Subject { get; set; }
        public string Alternate_Phone_ESS__c { get; set; }
        public string Case_Age_In_Business_Hours__c { get; set; }
        public CaseComments CaseComments { get; set; }
        /// <summary>
        /// Date fields such as ClosedDate, CreatedDate and Due_Date__c are kept as unparsed
        /// strings.
        /// </summary>
        public string ClosedDate { get; set; }
        public string Contact_Email__c { get; set; }
        /// <summary>
        /// The bool fields default to false whenever they are not set, so false cannot tell an
        /// absent value from a real one.
        /// </summary>
        public bool Courtesy_case__c { get; set; }
        public User CreatedBy { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string Device_Serial_Number__c { get; set; }
        public string Due_Date__c { get; set; }
        public bool eHub__c { get; set; }
        public string Engineer_Level__c { get; set; }
        public string Hardware_Support_Provider__c { get; set; }
        public User LastModifiedBy { get; set; }
        public string LastModifiedById { get; set; }
        public string Model_Number__c { get; set; }
        public string Notify_Contact_for_Case_creation__c { get; set; }
        public string Origin { get; set; }
        public bool Override_Skill_Group__c { get; set; }
        public string OwnerId { get; set; }
        public string Platform__c { get; set; }
        public string Platform_Version__c { get; set; }
        public string Priority { get; set; }
        public string Product_Bundle__c { get; set; }
        /// <summary>
        /// Product_ESS__c holds the related product's id and Product_ESS__r the related record
        /// itself; Product_Version_ESS__c and its __r pair the same way.
        /// </summary>
        public string Product_ESS__c { get; set; }
        public Product Product_ESS__r { get; set; }
        public string Product_Version_ESS__c { get; set; }
        public ProductVersion Product_Version_ESS__r { get; set; }
        public string RecordTypeId { get; set; }
        public string Resolution_ESS__c { get; set; }
        public bool Restrict_Portal_Access__c { get; set; }
        public string Secondary_Status__c { get; set; }
        public string Send_to_Additional_Email__c { get; set; }
        public string Severity__c { get; set; }
        public string Type { get; set; }
    }

    public class CaseComment
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
    }

    public class CaseComments
    {
        /// <summary>
        /// done and totalSize are strings rather than bool and int, so callers must parse them;
        /// records stays null unless set.
        /// </summary>
        public string done { get; set; }
        public CaseComment[] records { get; set; }
        public string totalSize { get; set; }
    }
}
