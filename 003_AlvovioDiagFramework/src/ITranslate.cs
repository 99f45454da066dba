using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Translate language specific strings to corresponding generic strings
    /// </summary>
    public interface ITranslate
    {
        /// <summary>
        /// Translate <paramref name="ltid"/> to a displayable string 
        /// on <paramref name="db"/>(that is a string in the language of the DB)
        /// currently used to translate language specific responses
        /// to language neutral ones
        /// </summary>
        /// <returns>a displayable string, sans "\nLTID: NNNNNN" and
        /// possible parameters (CR LF)</returns>
        String TranslateString(String ltid, DbLang db);
    }
}
