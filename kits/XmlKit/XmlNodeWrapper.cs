using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
	/// <summary>
	/// Reads and writes the attributes of an element. Numbers and bools are written in XML form
	/// (invariant, "true"/"false"); a missing attribute, or one that doesn't convert, reads as the
	/// default. Parameters found on some members:
	/// <list type="bullet">
	/// <item>ignoreCase - the attribute name matches in any letter case (an existing attribute
	/// named "licensekey" is found, replaced or removed for "LicenseKey").</item>
	/// <item>namespaceUri - the attribute's namespace; null for an attribute without one.</item>
	/// <item>trim - white space around the value is dropped.</item>
	/// </list>
	/// </summary>
	public static class XmlNodeWrapper
	{
		#region Reading

		public static string GetAttributeString( XmlNode node, string name, string defaultValue, bool ignoreCase, string namespaceUri, bool trim )
		{
			XmlAttribute attribute = FindAttribute( node, name, ignoreCase, namespaceUri );
			if ( attribute == null )
				return defaultValue;
			return trim ? attribute.Value.Trim() : attribute.Value;
		}

		/// <summary>"true"/"false" in any case, or "1"/"0".</summary>
		public static bool GetAttributeBool( XmlNode node, string name, bool defaultValue )
		{
			string text = GetAttributeString( node, name, string.Empty, false, null, true );
			bool result;
			if ( bool.TryParse( text, out result ) )
				return result;
			return text == "1" ? true : text == "0" ? false : defaultValue;
		}

		public static int GetAttributeInt( XmlNode node, string name, int defaultValue )
		{
			int result;
			return int.TryParse( GetAttributeString( node, name, string.Empty, false, null, true ),
								 NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) ? result : defaultValue;
		}

		/// <summary>The attribute's items between separators, trimmed, empty ones left out.</summary>
		public static StringList GetAttributeStringList( XmlNode node, string name, char separator )
		{
			StringList list = new StringList();
			list.AddRange( GetAttributeString( node, name, string.Empty, false, null, false )
				.Split( separator ).Select( item => item.Trim() ).Where( item => item.Length > 0 ) );
			return list;
		}

		#endregion Reading

		#region Writing

		public static void SetAttribute( XmlNode node, string name, string value )
		{
			SetAttributeString( node, name, value, false, null );
		}

		public static void SetAttribute( XmlNode node, string name, int value )
		{
			SetAttributeString( node, name, XmlConvert.ToString( value ), false, null );
		}

		public static void SetAttribute( XmlNode node, string name, long value )
		{
			SetAttributeString( node, name, XmlConvert.ToString( value ), false, null );
		}

		public static void SetAttribute( XmlNode node, string name, bool value )
		{
			SetAttributeString( node, name, XmlConvert.ToString( value ), false, null );
		}

		/// <summary>Sets the attribute's value, adding the attribute when it is missing.</summary>
		public static void SetAttributeString( XmlNode node, string name, string value, bool ignoreCase, string namespaceUri )
		{
			XmlAttribute attribute = FindAttribute( node, name, ignoreCase, namespaceUri );
			if ( attribute == null )
			{
				attribute = node.OwnerDocument.CreateAttribute( name, namespaceUri );
				node.Attributes.Append( attribute );
			}
			attribute.Value = value ?? string.Empty;
		}

		public static void RemoveAttribute( XmlNode node, string name, bool ignoreCase, string namespaceUri )
		{
			XmlAttribute attribute = FindAttribute( node, name, ignoreCase, namespaceUri );
			if ( attribute != null )
				node.Attributes.Remove( attribute );
		}

		#endregion Writing

		private static XmlAttribute FindAttribute( XmlNode node, string name, bool ignoreCase, string namespaceUri )
		{
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return node.Attributes.Cast<XmlAttribute>().FirstOrDefault( a => namespaceUri == null
				? string.Equals( a.Name, name, comparison )
				: string.Equals( a.LocalName, name, comparison ) && a.NamespaceURI == namespaceUri );
		}
	}
}
