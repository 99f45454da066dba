/*
 * Adds the state every script command shares to the tree node: a run flag, a display name, a
 * source id, a short name and a product. The source id, short name and product come from the
 * enclosing ScriptRoot when there is one, and otherwise from local fields. Lookups go through
 * Node.GetScriptRoot, which throws when no ScriptRoot ancestor exists, and the try/catch wrappers
 * turn that into the local fallback.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public abstract class CmdNode : Node
    {
        private ObjectName _Source;
        private string _ShortName = string.Empty;
        private string _ForProduct = string.Empty;

        [XmlIgnore]
        public bool CanRun { get; set; }

        [XmlIgnore]
        public virtual ObjectName Source
        {
            // Without an explicit source, a new ObjectName is built from this node on every read;
            // nothing is cached.
            get { return (_Source == null) ? new ObjectName(this) : _Source; }
            internal set { _Source = value; }
        }

        [XmlIgnore]
        public string Name { get; set; }
        
        /// <summary>
        /// Throws NodeNotFoundException when the node has no ScriptRoot ancestor.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, ScriptItem> ScriptItemList { get { return GetScriptRoot().GetScriptItemList(); } }
 
        /// <summary>
        /// With no ScriptRoot ancestor this returns _ShortName, which nothing in this class sets,
        /// so the result is empty.
        /// </summary>
        public string ShortName { get { try { return GetScriptRoot().ShortName; } catch (Exception){ return _ShortName; } } }
        public string ForProduct { get { try { return GetScriptRoot().ForProduct; } catch (Exception) { return _ForProduct; } } }
        
        protected CmdNode() { Init(); }
        /// <summary>
        /// Only the parameterless constructor runs Init, so a node built with a parent keeps CanRun
        /// at its default of false.
        /// </summary>
        public CmdNode(INode parent) : base(parent) {}

        private void Init()
        {
            CanRun = true;
        }

        public void SetSource(ObjectName source) { Source = source; }

        /// <summary>
        /// Writes to the script root when one is found, otherwise keeps the value locally for the
        /// ForProduct fallback.
        /// </summary>
        public void SetForProduct(string forProduct) 
        {
            try
            {
                GetScriptRoot().ForProduct = forProduct;
            }
            catch (Exception) { _ForProduct = forProduct; }
        }
    }
}
