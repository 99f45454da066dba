using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Alvovio.Diag.Framework
{
	public class ParseXmlFile
	{


		/// <remarks>
		/// method name has to exactly match xml node tag
		/// </remarks>
		public void ParseXmlNodes(XmlNode node)
		{
			// parse childern first
			XmlNode itConfig = node.FirstChild;
			while (itConfig != null)
			{
				ParseXmlNode(itConfig);
				itConfig = itConfig.NextSibling;
			}
		}


		/// <remarks>
		/// method name has to exactly match xml node tag
		/// </remarks>
		public void ParseXmlNode(XmlNode node)
		{
			Object[] obj = null;
			// Only non-public instance methods match, by exact, case-sensitive name. #text and
			// #comment nodes never match. An overloaded name makes GetMethod throw.
			MethodInfo mi = this.GetType().GetMethod(node.Name, BindingFlags.NonPublic | BindingFlags.Instance);
			if (mi != null)
			{
				// get xml tag value
				ParameterInfo[] param = mi.GetParameters();
				// A first parameter not named value or node leaves obj null, so the method is
				// invoked with no arguments.
				if (param.Length == 0)
					obj = null;
				else if (param[0].Name.CompareTo("value") == 0)
					obj = new Object[] { NodeValue(node) };
				else if (param[0].Name.CompareTo("node") == 0)
					obj = new Object[] { node };
				mi.Invoke(this, obj);
			}
		}


		public string NodeValue(XmlNode node)
		{
			return XmlNodeLib.XmlNodeValue(node);
		}


	}
}
