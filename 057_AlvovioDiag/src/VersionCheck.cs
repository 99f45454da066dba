using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag
{
	public class VersionCheck
	{
        /// <summary>
        /// Returns false when either version is null or empty; "any" or "*" matches every product
        /// version.
        /// </summary>
        public static bool WillNodeBeParsed(string xmlNodeVersion, string productVersion)
        {
            if (string.IsNullOrEmpty(productVersion) || string.IsNullOrEmpty(xmlNodeVersion)) {return false;}

            if (xmlNodeVersion.Equals("any", StringComparison.OrdinalIgnoreCase)
                || xmlNodeVersion.Equals("*", StringComparison.OrdinalIgnoreCase)) return true;


            bool will_parse = true;

            // "+" means this version and later: the file is skipped only when the product version
            // compares Larger than the node version, e.g. "12.8+" skips product 12.7.
            if (xmlNodeVersion.Contains("+")) // If version is just like 12.8+, then this script file can be parsed for 12.8, 12.9, etc
            {
                string node_version = xmlNodeVersion.Replace("+", "");
                // A "*" inside a ranged version is read as 0, so "12.*+" is compared as "12.0".
                node_version = node_version.Replace("*", "0");  // replace * with 0 so that comparison does not fail
                SdVersion product_version_obj = new SdVersion(SdVersion.Type.Major_Minor_Build_py_Version, productVersion);

                // Compare the product version with version from xml node
                SdVersion.Result comp_result = product_version_obj.CompareTo(node_version);
                if (comp_result == SdVersion.Result.Larger) will_parse = false; // this script file cannot parsed as the script version is
                // more than the product version
            }
            else if (xmlNodeVersion.Contains("-")) // this is down level script file
            {
                string node_version = xmlNodeVersion.Replace("-", "");
                node_version = node_version.Replace("*", "0");  // replace * with 0 so that comparison does not fail
                SdVersion product_version_obj = new SdVersion(SdVersion.Type.Major_Minor_Build_py_Version, productVersion);
                // Compare the product version with version from xml node
                SdVersion.Result comp_result = product_version_obj.CompareTo(node_version);
                if (comp_result == SdVersion.Result.Larger ||
                    comp_result == SdVersion.Result.Equal) will_parse = true;
                else will_parse = false; // this script file cannot parse
            }
            else
            {
                // Exact match segment by segment; a "*" segment accepts everything after it.
                // "12.*" matches 12.3.1, "12.3" matches 12.3.9, but "12.3.1" rejects 12.3 because
                // the product has too few segments.
                string[] prod_segs = productVersion.Split(new Char[] { '.' });
                string[] node_segs = xmlNodeVersion.Split(new Char[] { '.' });
                int i = 0;
                foreach (string seg in node_segs)
                {
                    if (seg.Equals("*")) break;
                    if (i < prod_segs.Length)
                    {
                        if (!prod_segs[i].Equals(seg))
                        {
                            will_parse = false;
                            break;
                        }
                    }
                    else
                    {
                        will_parse = false;
                        break;
                    }
                    ++i;
                }
            }

            return will_parse;
        }
    }
}
