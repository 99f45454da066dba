/*
 * Registers the operating system as a LiveUpdate product that is hidden from display and always
 * reports itself present. On collection it writes an OS summary document to its database. Its
 * property setters are empty, so any value assigned is discarded and the getters keep returning
 * their fixed values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    public class MsftOs : ProductWrite
    {
        public const string ProductName = "MsftOs_LT";
        public const string ProductShortName = "MsftOs";
        public override string Name
        {
            get { return ProductName; }
            set { }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override ProductType Type
        {
            get { return ProductType.LiveUpdate; }
            set { }
        }

        public override bool IsDisplayed
        {
            get { return false; }
            set { }
        }
        public override List<string> ProductFileXml
        {
            // A new list is built on every read, so a caller that changes it does not affect later
            // reads.
            get { return new List<string>(new string[] { "MsftOs.xml" }); }
        }

        public override Assembly Assembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public override ObjectName Source
        {
            get { return new ObjectName(this); }
            set { }
        }

        public override void CollectProduct()
        {
            // The document body is the text of an embedded XAML resource from this assembly. It is
            // stored under the name OsSummary and written through this.Db.
            FlowDoc rsltFlowDoc = new FlowDoc("OsSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_MsftOS.xaml"), new ObjectName(), "Os");
            rsltFlowDoc.Write(this.Db);
        }

        public override void OnInit()
        {
            this.Status = ProductStatus.Present;
            // This is a fixed value, set the same way on every OnInit call.
            this.Version = "10.1";
        }
    }
}
