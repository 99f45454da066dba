/*
 * Holds a contact record with its mailing address, other address and related account nested as
 * objects.
 */
namespace Alvovio.Diag.Framework.Sfdc {
    public class Contact 
	{
        public string AccountId { get; set; }
		public string Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Name { get; set; }
		public string RecordTypeId { get; set; }
		public string Phone { get; set; }
		public Address MailingAddress { get; set; }
		public Address OtherAddress { get; set; }
		public string Email { get; set; }
		public string Division { get; set; }
		public Account Account { get; set; }
		public string SymAccount_User_ID__c { get; set; }
    }
}
