/*
 * Parses the query part of a click URL into named values: seven fixed keys fill the string
 * properties, and every other name=value pair goes into ParameterList. The constructor splits the
 * URL once into _UrlSplit, which both GetParameterValue and SetExtendedParameters scan, so the
 * split must come first, and ParameterList must exist before SetExtendedParameters runs. For
 * example, "page?language=en&foo=1&bar" gives Language "en" and ParameterList [foo=1], and "bar"
 * is dropped because it has no '='.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class KbClickPing : IPing
    {
        #region Properties
        public string Language { get; private set; }
        public string MachineId { get; private set; }
        public string SessionId { get; private set; }
        public string Version { get; private set; }
        public string Product { get; private set; }
        public string Error { get; set; }
        public string Module { get; set; }

        public List<Parameter> ParameterList { get; set; }
        public bool ReplaceFirstOccurrence { get; set; }
        #endregion Properties

        private readonly string[] _UrlSplit;

        /// <summary>
        /// Keys read into the fixed properties, in the index order the constructor uses;
        /// SetExtendedParameters skips exactly these names. Index 2 is "build", so SessionId takes
        /// the build value.
        /// </summary>
        private readonly List<string> _NotExtended = new List<string>
                                                         {
                                                             "language", "machineid", "build", "version", "product",
                                                             "error", "module"
                                                         };

        public KbClickPing(string cedUrl)
        {
            _UrlSplit = SplitUrl(cedUrl);
            Language = GetParameterValue(_NotExtended[0]);
            MachineId = GetParameterValue(_NotExtended[1]);
            SessionId = GetParameterValue(_NotExtended[2]);
            Version = GetParameterValue(_NotExtended[3]);
            Product = GetParameterValue(_NotExtended[4]);
            Error = GetParameterValue(_NotExtended[5]);
            Module = GetParameterValue(_NotExtended[6]);
            ReplaceFirstOccurrence = false;
            ParameterList = new List<Parameter>();
            SetExtendedParameters();
        }

        #region Private

        /// <summary>
        /// Without a '?', IndexOf returns -1, so Substring(0) keeps the whole URL and the first
        /// segment is everything before the first '&amp;'. Values are not URL-decoded.
        /// </summary>
        public static string[] SplitUrl(string url)
        {
            var firstQuestionMark = url.IndexOf("?");
            var paramsStr = url.Substring(firstQuestionMark + 1);
            return paramsStr.Split('&');
        }

        /// <summary>
        /// Returns the value of the first segment that starts with name= (case-sensitive), or an
        /// empty string when none matches. A segment whose value contains name= again splits into
        /// more than two pieces and is passed over.
        /// </summary>
        private string GetParameterValue(string name)
        {
            var nameEquals = name + "=";
            foreach (var s in _UrlSplit)
            {
                if (s.StartsWith(nameEquals))
                {
                    var splitString = s.Split(new[] {nameEquals}, System.StringSplitOptions.None);
                    if (splitString.Length == 2) return splitString[1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The name is the text before the first '=' and the value is everything after it, so
        /// "a=b=c" gives (a, b=c); repeated names are all kept.
        /// </summary>
        private void SetExtendedParameters()
        {
            foreach (var s in _UrlSplit)
            {
                var indexOfEqual = s.IndexOf("=");
                if (indexOfEqual != -1)
                {
                    var paramName = s.Substring(0, indexOfEqual);
                    if (!_NotExtended.Contains(paramName))
                    {
                        ParameterList.Add(new Parameter(s.Substring(0, indexOfEqual),
                                                        s.Substring(indexOfEqual + 1)));
                    }
                }
            }
        }

        #endregion Private
    }
}
