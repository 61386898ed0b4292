using System;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
	/// <summary>Loads and saves XML documents at a Url's file system path.</summary>
	public static class XmlDocumentWrapper
	{
		public static void Load( XmlDocument doc, IUrl url )
		{
			doc.Load( url.ToFileSystemPath() );
		}

		/// <summary>Saves the document, creating its folder when missing.</summary>
		public static void Save( XmlDocument doc, IUrl url )
		{
			string path = url.ToFileSystemPath();
			Directory.CreateDirectory( Path.GetDirectoryName( path ) );
			doc.Save( path );
		}
	}
}
