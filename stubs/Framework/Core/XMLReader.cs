// Replacement for the outside framework: the XML reader (DALTETEC.XML) over System.Xml, giving element nodes with tag name, attributes, children and text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace DALTETEC.XML
{
	public class XMLNode
	{
		public string tagName = string.Empty;
		public Dictionary<string, string> attributes = new Dictionary<string, string>();
		public List<XMLNode> children = new List<XMLNode>();
		public string cdata = string.Empty;

		public string GetAttributeAsString(string name)
		{
			return GetAttributeAsString(name, null);
		}

		public string GetAttributeAsString(string name, string defaultValue)
		{
			string value;
			if (attributes.TryGetValue(name, out value))
				return value;
			return defaultValue;
		}

		public int GetAttributeAsInt(string name)
		{
			return GetAttributeAsInt(name, 0);
		}

		public int GetAttributeAsInt(string name, int defaultValue)
		{
			int result;
			string value = GetAttributeAsString(name, null);
			if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		public float GetAttributeAsFloat(string name, float defaultValue)
		{
			float result;
			string value = GetAttributeAsString(name, null);
			if (value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		public bool GetAttributeAsBool(string name)
		{
			return GetAttributeAsBool(name, false);
		}

		public bool GetAttributeAsBool(string name, bool defaultValue)
		{
			string value = GetAttributeAsString(name, null);
			if (value == null)
				return defaultValue;
			value = value.Trim();
			if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
				return true;
			if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
				return false;
			return defaultValue;
		}
	}

	public class XMLReader
	{
		// Returns the document node; its children[0] is the root element.
		public XMLNode read(string content)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(content.TrimStart('\uFEFF', ' ', '\t', '\r', '\n'));
			return ReadNode(document);
		}

		protected XMLNode ReadNode(XmlNode source)
		{
			XMLNode node = new XMLNode();
			if (source.NodeType == XmlNodeType.Element)
				node.tagName = source.Name;
			if (source.Attributes != null)
			{
				foreach (XmlAttribute attribute in source.Attributes)
					node.attributes[attribute.Name] = attribute.Value;
			}
			string text = string.Empty;
			foreach (XmlNode child in source.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
					node.children.Add(ReadNode(child));
				else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
					text += child.Value;
			}
			node.cdata = text;
			return node;
		}
	}
}
