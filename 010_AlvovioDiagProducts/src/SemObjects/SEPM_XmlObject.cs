/*
 * Turns stored metadata XML into typed objects by reflection. ParseXml loads an entry's XML and
 * picks a concrete class from the root element name. That class's Parse calls DoParseNode, which
 * runs DoParseRootElement and then, for each child node, the method named "Parse" plus the child's
 * name. Cross-object references are resolved through the shared Id dictionary by LoadObjRef, which
 * parses a target on demand, so the order entries are parsed in doesn't matter. A Processing flag
 * on each entry stops reference loops.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.SemObjects
{
    abstract class SEPM_XmlObject
    {
        // The list of XML objects that this object references.
        public List<MetadataObject> ObjRefs { get { return _ObjRefs; } }
        /// <summary>
        /// Filled by AddObjRef; references that can't be resolved are never added.
        /// </summary>
        private List<MetadataObject> _ObjRefs = new List<MetadataObject>();

        protected static void Log( string message )
        {
            DebugLog.Current.Write( DebugLog.EntryType.Information, message );
        }

        /// <summary>
        /// Wrapper signature for child handlers. A handler found by reflection is called with the
        /// child node and the shared dictionary.
        /// </summary>
        protected delegate void ParseNodeFn( XmlNode element, Dictionary<string,BasicMetadataQuery.Metadata> sem_objects );

        /// <summary>
        /// Has the handler signature, so a subclass can call it from a child handler. A missing or
        /// empty TargetId, an unknown Id, or a target that isn't a MetadataObject adds nothing.
        /// </summary>
        protected void AddObjRef( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            var obj = LoadObjRef( element, sem_objects );
            if( obj != null )
                ObjRefs.Add( obj );
        }

        /// <summary>
        /// Looks up the TargetId attribute in the dictionary and parses that entry if it isn't
        /// parsed yet. The target is returned only if it parsed to a MetadataObject. If the target
        /// is already being parsed further up the stack (a loop), ParseXml leaves its XmlObject
        /// unset and this returns null.
        /// </summary>
        protected MetadataObject LoadObjRef( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            var category_id = element.GetAttributeValue( "TargetId", null );
            if (!String.IsNullOrEmpty( category_id ))
            {
                BasicMetadataQuery.Metadata obj;
                if (sem_objects.TryGetValue( category_id, out obj ))
                {
                    ParseXml( obj, sem_objects );
                    return obj.XmlObject as MetadataObject;
                }
                // Logged only when an Id is present but not found; an empty or missing TargetId
                // returns null without a log entry.
                Log( "Unable to find element of type " + element.GetAttributeValue( "TargetType", "(null)" ) + " with ID " + category_id );
            }
            return null;
        }

        /// <summary>
        /// Parses the specified XML element and parses it into this class type.
        /// </summary>
        /// <param name="element">XML element that is the root element for the type.</param>
        /// <param name="sem_objects">List of all XML objects for resolving Id references.</param>
        /// <returns>Returns the parse object.</returns>
        public SEPM_XmlObject Parse( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            DoParseNode( element, sem_objects );
            return this;
        }

        /// <summary>
        /// Executes the ParseElement() function for all children of the element.
        /// </summary>
        protected void DoParseNode( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            Log( "Parsing " + GetType().Name );
            DoParseRootElement( element, sem_objects );
            // Every child node is tried, not just elements. Text and comment nodes have names such
            // as "#text", which match no method, so they are logged as skipped.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.Name == null)
                    continue;
                ParseNodeFn fn;
                if (FindParseFunction( node.Name, out fn ))
                    fn( node, sem_objects );
                else
                    Log( "Skipping child element of " + GetType().Name + ": " + node.Name );
            }
        }

        /// <summary>
        /// The function is called when the root element is encountered and ahead of any child elements.
        /// This can be used to grab root attributes without any overhead.
        /// </summary>
        protected virtual void DoParseRootElement( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects ){}

        /// <summary>
        /// Finds the Parse function for the specified element name.
        /// </summary>
        bool FindParseFunction( string name, out ParseNodeFn fn )
        {
            fn = null;
            try
            {
                ParseNodeFn _fn = null;
                var method_info = GetType().GetMethod( "Parse" + name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public );
                if (method_info == null)
                    return false;
                if( _fn == null )
                    _fn = ( XmlNode el, Dictionary<string, BasicMetadataQuery.Metadata> objs ) => { method_info.Invoke( this, new object[] { el, objs } ); };
                fn = _fn;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Parses the XML of object obj into its .XmlObject property.
        /// </summary>
        internal static void ParseXml( BasicMetadataQuery.Metadata obj, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            // A non-null XmlObject means the entry is already parsed, so repeated calls for the
            // same entry are no-ops.
            if (obj == null || obj.Xml == null || obj.XmlObject != null )
                return;
            // Processing is true only while this entry's own parse is still on the call stack.
            if (obj.Processing)
            {
                // Object reference loop
                Log( "Found object reference loop" );
                return;
            }
            try
            {
                var xml = new XmlDocument();
                xml.LoadXml( obj.Xml );
                // Set after LoadXml, so malformed XML exits through the catch without ever marking
                // the entry.
                obj.Processing = true;
                var root_element = xml.DocumentElement;
                // Parse runs fully before XmlObject is assigned. An exception partway through
                // therefore leaves XmlObject null rather than half-filled, and entries it already
                // resolved stay parsed.
                switch (root_element.Name)
                {
                    case "SemDomain": obj.XmlObject = new SemDomain().Parse( root_element, sem_objects ); break;
                    case "SemClientGroupTree": obj.XmlObject = new SemClientGroupTree().Parse( root_element, sem_objects ); break;
                    case "SemGroupPolicy": obj.XmlObject = new SemGroupPolicy().Parse( root_element, sem_objects ); break;
                    case "SemAgentPolicy": obj.XmlObject = new SemAgentPolicy().Parse( root_element, sem_objects ); break;
                    case "SemLocationConfig": obj.XmlObject = new SemLocationConfig().Parse( root_element, sem_objects ); break;
                    // An unknown root leaves XmlObject null, so Collect ignores the entry.
                    default: Log( "Found unexpected root element " + root_element.Name ); break;
                }
            }
            catch { }
            finally { obj.Processing = false; }
        }
    }

    /// <summary>
    /// Hides Parse to return the concrete type, so new X().Parse(...) yields an X without a cast.
    /// </summary>
    abstract class SEPM_XmlObject<T> : SEPM_XmlObject where T : SEPM_XmlObject
    {
        public new T Parse( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            DoParseNode( element, sem_objects );
            return this as T;
        }
    }

    abstract class MetadataObject : SEPM_XmlObject
    {
        public string Id { get; set; }

        /// <summary>
        /// Id is read before the children are parsed, so child handlers can use it. It is null when
        /// the attribute is absent.
        /// </summary>
        public new MetadataObject Parse( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            Id = element.GetAttributeValue( "Id", null );
            DoParseNode( element, sem_objects );
            return this;
        }
    }

    abstract class MetadataObject<T> : MetadataObject where T : MetadataObject
    {
        public new T Parse( XmlNode element, Dictionary<string, BasicMetadataQuery.Metadata> sem_objects )
        {
            Id = element.GetAttributeValue( "Id", null );
            DoParseNode( element, sem_objects );
            return this as T;
        }
    }
}
