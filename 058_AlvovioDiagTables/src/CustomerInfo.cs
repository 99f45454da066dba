/*
 * Holds six customer text values and stores each one in the database as its own variable named
 * "<member>.Customer". The Db constructor, which Lookup calls, reads all six through DbVar.Get,
 * and Write stores them back through DbVar.Set. Both use CreateVarName, so reads and writes always
 * agree on variable names. The indexer returns a value by enum member instead of by property name.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;
    
    public class CustomerInfo
    {
        // Methods
        public CustomerInfo()
        {
        }

        /// <summary>
        /// Reads each value separately and passes string.Empty as the fallback argument to
        /// DbVar.Get.
        /// </summary>
        public CustomerInfo(Db db)
        {
            this.Name = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.Name), string.Empty);
            this.Company = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.Company), string.Empty);
            this.Case = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.Case), string.Empty);
            this.Contact = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.Contact), string.Empty);
            this.Issue = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.Issue), string.Empty);
            this.ProductFamily = DbVar.Get<string>(db, this.CreateVarName(CustomerInfoType.ProductFamily), string.Empty);
        }

        private string CreateVarName(CustomerInfoType type)
        {
            // The enum member's name becomes part of the variable name, so
            // CustomerInfoType.ProductFamily becomes "ProductFamily.Customer". Renaming a member
            // changes the stored name, and values written under the old name would no longer be
            // read.
            return (type.ToString() + ".Customer");
        }

        public static CustomerInfo Lookup(Db db)
        {
            return new CustomerInfo(db);
        }

        public void Write(Db db)
        {
            // One context, built from this object, is passed to all six Set calls.
            ObjectName context = new ObjectName(this);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.Name), this.Name, context);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.Company), this.Company, context);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.Case), this.Case, context);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.Contact), this.Contact, context);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.Issue), this.Issue, context);
            DbVar.Set<string>(db, this.CreateVarName(CustomerInfoType.ProductFamily), this.ProductFamily, context);
        }

        // Properties
        public string this[CustomerInfoType type]
        {
            get
            {
                // Each of the six members maps to the property with the same name.
                switch (type)
                {
                    case CustomerInfoType.Name:
                        return this.Name;

                    case CustomerInfoType.Company:
                        return this.Company;

                    case CustomerInfoType.Case:
                        return this.Case;

                    case CustomerInfoType.Contact:
                        return this.Contact;

                    case CustomerInfoType.Issue:
                        return this.Issue;

                    case CustomerInfoType.ProductFamily:
                        return this.ProductFamily;
                }
                // Reached only for a value that is not one of the six members, such as an
                // out-of-range integer cast to the enum.
                return null;
            }
        }

        public string Name { get; set; }

        public string Company { get; set; }

        public string Case { get; set; }

        public string Contact { get; set; }

        public string Issue { get; set; }

        public string ProductFamily { get; set; }

        // Nested Types
        public enum CustomerInfoType
        {
            /// <summary>
            /// The members are alphabetical, and their names, not their numeric values, are used to
            /// build the variable names.
            /// </summary>
            Case,
            Company,
            Contact,
            Issue,
            Name,
            ProductFamily
        }
    }
}
