using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	#region ExternalImageManager

	/// <summary>Loads images from files named by Urls, and keeps them for the next request.</summary>
	public class ExternalImageManager
	{
		#region Fields

		private const int SmallSize = 16;
		private const int LargeSize = 32;

		private static readonly ExternalImageManager smShared = new ExternalImageManager();

		private readonly Dictionary<string, Image> mImages = new Dictionary<string, Image>( StringComparer.OrdinalIgnoreCase );

		#endregion Fields

		public static ExternalImageManager Shared
		{
			get { return smShared; }
		}

		/// <summary>
		/// The image in the file at the Url's path; null when there is no such file. An icon file
		/// gives its image of 16 (small) or 32 pixels; another image is scaled to 16 pixels when
		/// small is set.
		/// </summary>
		/// <param name="reload">Reads the file again instead of returning the image kept before.</param>
		public Image GetImage( IUrl url, bool small, bool reload = false )
		{
			string path = url != null ? url.ToFileSystemPath() : null;
			if ( string.IsNullOrEmpty( path ) || !File.Exists( path ) )
			{
				return null;
			}

			string key = path + ( small ? "|small" : "|large" );
			lock ( mImages )
			{
				Image image;
				if ( reload || !mImages.TryGetValue( key, out image ) )
				{
					image = Load( path, small );
					mImages[key] = image;
				}
				return image;
			}
		}

		private static Image Load( string path, bool small )
		{
			int size = small ? SmallSize : LargeSize;

			if ( string.Equals( Path.GetExtension( path ), ".ico", StringComparison.OrdinalIgnoreCase ) )
			{
				using ( Icon icon = new Icon( path, size, size ) )
				{
					return icon.ToBitmap();
				}
			}

			using ( Image source = Image.FromFile( path ) )
			{
				return small ? new Bitmap( source, size, size ) : new Bitmap( source );
			}
		}
	}

	#endregion ExternalImageManager

	#region WebBrowserEx

	/// <summary>The browser control the dialogs show web pages in.</summary>
	public class WebBrowserEx : WebBrowser
	{
	}

	#endregion WebBrowserEx
}
