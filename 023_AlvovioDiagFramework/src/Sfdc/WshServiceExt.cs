using System;
using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Sfdc {
    static class WshServiceExt {
        /// <summary>Converts a JSON-encoded string into a JSON document that can be used.</summary>
        public static string ToJson(this string result) {
            if (string.IsNullOrEmpty(result))
                return result;
			// The returned result is wrapped in quotes, so trim them off
            if (result.Length > 2)
				result = result.Substring(1, result.Length - 2);
            
			// Unescape the quotes
            result = result.Unescape();
            return result;
        }
    }
}
