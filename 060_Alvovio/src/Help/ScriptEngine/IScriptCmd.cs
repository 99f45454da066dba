/*
 * Script command that exposes a cancel flag.
 */
using System.Xml.Serialization;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.ScriptEngine
{
    public interface IScriptCmd
    {
        /// <summary>
        /// XmlIgnore keeps this flag out of XML serialization.
        /// </summary>
        [XmlIgnore]
        bool IsCanceled { get; }
    }
}
