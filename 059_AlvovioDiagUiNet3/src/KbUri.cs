/*
 * Builds support-site search URLs for a BrileRoLink product. Search stores the product and the
 * terms; Forward and Backward then build paging URLs from the stored terms and SearchId, so Search
 * has to run before paging. The product is found by matching the link's CedId against a fixed
 * table, which supplies both the product finder text and the selector key.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// One row of the product table: the CedId to match, the product_finder text with words joined
    /// by plus signs, and the numeric productselectorkey.
    /// </summary>
    class ProductFinder
    {
        internal string CedId { get; set; }
        internal string Finder { get; set; }
        internal int Key { get; set; }
        internal ProductFinder(string cedId, string finder, int key)
        {
            CedId = cedId;
            Finder = finder;
            Key = key;
        }
    }

    class KbUri
    {
        /// <summary>
        /// FindMap takes the first row whose CedId equals the link's CedId.
        /// </summary>
        List<ProductFinder> ProductFinderMap = new List<ProductFinder>
        {
            new ProductFinder("BE.0", "Backup+Exec+Product+Family", 51340),
            new ProductFinder("EPClient.0", "Endpoint+Protection", 54619),
            new ProductFinder("EPClient.1", "Endpoint+Protection+Small+Business+Edition", 55357),
            new ProductFinder("PELVEZO.0", "Mail+Security+for+Microsoft+Exchange", 51980),
            new ProductFinder("SSR.0", "System+Recovery+Desktop+Edition", 53847),
            new ProductFinder("SSR.1", "System+Recovery+Server+Edition", 53845),
        };

        private const string MainUrl = "http://support.example/business/support/index?page=answers";
        private const string SearchUrl = "&startover=y&language=Change+Support+Language&myclicker.x=0&myclicker.y=0";
        private const string QuestionBox = "&question_box=";
        private const string TypeStr = "&type=";
        private const string SearchIdStr = "&searchid=";
        private const string ProductFinderStr = "&product_finder={0}";
        private const string ProductSelectorKeyStr = "&productselectorkey={0}";

        /// <summary>
        /// ToString writes the member name into the type parameter, so renaming a member changes
        /// the URLs.
        /// </summary>
        private enum Direction { forward, backward };

        private BrileRoLink _BrileRoLink;
        /// <summary>
        /// Search empties it; Forward and Backward append whatever value it holds at the time.
        /// </summary>
        internal string SearchId { get; set; }
        internal string SearchTerms { get; set; }

        /// <summary>
        /// Spaces become plus signs, so disk full becomes disk+full. The query carries the search
        /// parameters, the product finder, the selector key and then the terms, in that order.
        /// </summary>
        internal Uri Search(BrileRoLink brileRoLink, string searchTerms)
        {
            _BrileRoLink = brileRoLink;
            SearchId = string.Empty;
            SearchTerms = searchTerms.Replace(" ", "+");

            string url = MainUrl +
                SearchUrl +
                CreateProductFinderStr() +
                CreateProductSelectorKeyStr() +
                QuestionBox + SearchTerms;

            return new Uri(url);
        }

        internal Uri Forward()
        {
            return new Uri(CreateUrl(Direction.forward));
        }

        internal Uri Backward()
        {
            return new Uri(CreateUrl(Direction.backward));
        }

        /// <summary>
        /// Paging URLs carry the selector key, terms, direction and SearchId, but not the product
        /// finder or the startover parameters.
        /// </summary>
        private string CreateUrl(Direction direction)
        {
            string url = MainUrl + 
                CreateProductSelectorKeyStr() +
                QuestionBox + SearchTerms + TypeStr + direction.ToString() + SearchIdStr + SearchId;
            return url;
        }

        private string CreateProductFinderStr()
        {
            return string.Format(ProductFinderStr, FindMap().Finder);
        }

        private string CreateProductSelectorKeyStr()
        {
            return string.Format(ProductSelectorKeyStr, FindMap().Key);
        }

        private ProductFinder FindMap()
        {
            return ProductFinderMap.Find(p => p.CedId.Equals(_BrileRoLink.CedId));
        }
    }
}
