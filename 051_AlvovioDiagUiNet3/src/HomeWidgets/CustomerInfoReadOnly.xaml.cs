/*
 * Fills a read-only rich text document with the customer's name, company, case, contact and issue,
 * read from the database when the control loads. The code-behind creates the view model. The view
 * model's Update rebuilds the document on each call and falls back to an italic "no information"
 * line when nothing can be shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
	public partial class CustomerInfoReadOnly : UserControl
	{
		public CustomerInfoReadOnly()
		{
			this.InitializeComponent();
			this.DataContext = new CustomerInfoReadOnlyVM(this);
		}
	}

	public class CustomerInfoReadOnlyVM : UserControlViewModel<CustomerInfoReadOnly>
	{
		public CustomerInfoReadOnlyVM(CustomerInfoReadOnly control)
			: base(control)
		{
		}

		protected override void OnLoaded()
		{
			Update();
		}

		/////////////////////////////////////////////////////////////////////////

		internal void Update()
		{
			BlockCollection doc = View.Info.Blocks;
			// Cleared first so that repeated calls never stack old entries on top of new ones.
			doc.Clear();

			try
			{
				using (Db db = App.Current.Sdb.OpenDb())
				{
					CustomerInfo customer = CustomerInfo.Lookup(db);
					if (customer != null)
					{
						// The |= operator is used instead of || so that every AddInfo call runs;
						// short-circuiting would stop after the first non-blank field.
						bool hasInfo = false;
						hasInfo |= AddInfo(doc, "Name_LT", customer.Name);
						hasInfo |= AddInfo(doc, "Company_LT", customer.Company);
						hasInfo |= AddInfo(doc, "Case_LT", customer.Case);
						hasInfo |= AddInfo(doc, "Contact_LT", customer.Contact);
						hasInfo |= AddInfo(doc, "Issue_LT", customer.Issue);
						if (hasInfo)
						{
							// Returning skips the placeholder. Reaching the code below means there
							// was no customer, every field was blank, or something threw.
							return;
						}
					}
				}
			}
			catch
			{
				// Removes any entries added before the failure, so only the placeholder remains.
				doc.Clear();
			}

			Paragraph par = new Paragraph() { Margin = new Thickness(0) };
			InlineCollection inlines = par.Inlines;
			inlines.Add(new RunLt() { FontStyle = FontStyles.Italic, LtText = "NoInformationProvided_LT", LocalizeFrom = FlowDoc3.LocalizeType.Resource });

			doc.Add(par);
		}

		bool AddInfo(BlockCollection doc, string title, string value)
		{
			// Null and whitespace-only values become empty and add nothing; for example, "  "
			// returns false.
			value = (value ?? "").Trim();
			if (value != "")
			{
				Paragraph par = new Paragraph() { Margin = new Thickness(0) };
				InlineCollection inlines = par.Inlines;
				inlines.Add(new RunLt() { LtText = title, FontWeight = FontWeights.Bold });

				doc.Add(par);
				// The value paragraph has 5 above and 15 below, which separates it from the next
				// title.
				par = new Paragraph() { Margin = new Thickness(0, 5, 0, 15) };
				par.Inlines.Add(new RunLt() { LtText = value });

				doc.Add(par);

				return true;
			}
			return false;
		}
	}
}
