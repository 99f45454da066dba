/*
 * A user control exposes a two-way bindable company name, and static helpers read and write the
 * company field of the customer record through databases opened from the application's Sdb. Both
 * helpers swallow every exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class CompanyNameUI : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding on CompanyName pushes edits back to its source without
        /// stating a mode.
        /// </summary>
        public static readonly DependencyProperty CompanyNameProperty = DependencyProperty.Register(
            "CompanyName", 
            typeof(string), 
            typeof(CompanyNameUI), 
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });
        public CompanyNameUI()
        {
            InitializeComponent();
            // Bindings under LayoutRoot resolve against this control, so they can reach
            // CompanyName directly.
            LayoutRoot.DataContext = this;
        }

        public string CompanyName
        {
            get { return (string)GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }
        public static string ReadCompanyName()
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    CustomerInfo customerInfo = CustomerInfo.Lookup(db);
                    return customerInfo.Company;
                }
            }
            catch (Exception)
            {
                // Any failure yields an empty string, including a null lookup result, whose
                // Company access throws.
                return "";
            }
        }

        public static void WriteCompanyName(string name)
        {
            CustomerInfo customerInfo;
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    customerInfo = CustomerInfo.Lookup(db);
                }
            } catch (Exception)
            {
                customerInfo = null;
            }

            // A failed or empty lookup leaves null, so a fresh record is built and the write still
            // runs.
            if (customerInfo == null)
                customerInfo = new CustomerInfo();
            customerInfo.Company = name;
            try
            {
                // A separate database is opened for the write, and any failure is discarded, so
                // callers get no signal.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    customerInfo.Write(db);
                }
            } catch (Exception)
            {
            }
        }
    }
}
