namespace Alvovio.Diag.Products.SEE
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Database;
    using Framework;
    using Help;
    using Tables;

    internal abstract class SeeProduct : ProductWrite
    {
        public override ProductBrand Brand
        {
            get { return ProductBrand.Alvovio; }
        }

        public override ProductType Type
        {
            get { return ProductType.Enterprise; }
            set { }
        }

        public override bool IsDisplayed
        {
            get { return true; }
            set { }
        }

        public override ObjectName Source
        {
            get { return new ObjectName(this); }
            set { }
        }

        public override Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        public override string FamilyName
        {
            get { return "EndpointEncryption_LT"; }
        }

        public override ProductDataCollectionType DataCollectionDefault
        {
            get { return ProductDataCollectionType.Full; }
        }

        protected string FileDateTime { get; set; }

        protected void SetRidInfo(ProductStatus productStatus, string productShortName, string productName)
        {
            RId = 55414;

            if (productStatus == ProductStatus.NotInstalled)
            {
                return;
            }

            SdProdVersion version = SEE.Version.Find(Version, productShortName, productName);

            if (version == null)
            {
                SEE.Version.UnknownVersionPing(Version, productShortName, FileDateTime);
                return;
            }

            RVersion = version.RVersion;
        }

        protected void SetVersionInfo(string dir, List<string> versionFiles)
        {
            foreach (string file in versionFiles)
            {
                string path = Path.Combine(dir, file);

                if (!File.Exists(path))
                {
                    continue;
                }

                try
                {
                    Version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                    FileDateTime = File.GetCreationTime(path).ToShortDateString();
                    return;
                }
                catch
                {
                }
            }

            throw new FileNotFoundException(string.Format("Could not get versions from: {0}", versionFiles.ToDelimitedList(",")));
        }
    }
}
