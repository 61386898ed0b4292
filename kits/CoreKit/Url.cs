using System;
using System.IO;

namespace TELTATRO.CoreKit
{
	#region UrlParseOptions

	/// <summary>How the text of a Url is parsed. None is another name for Default.</summary>
	public enum UrlParseOptions
	{
		Default = 0,
		None = Default
	}

	#endregion UrlParseOptions

	#region IUrl

	public interface IUrl
	{
		string ToFileSystemPath();

		bool DoesFileExist();

		Url ToUrl();
	}

	#endregion IUrl

	#region Url

	/// <summary>
	/// A location given as text, in one of three forms:
	/// <list type="bullet">
	/// <item><c>resources:X</c> - file X in the "Resources" folder beside the running assemblies
	/// (the application base directory, else the folder of this assembly).</item>
	/// <item><c>common:X</c> - file X in the folder the maker's programs share:
	/// CommonApplicationData/TELTATRO/X (e.g. C:\ProgramData\TELTATRO\X).</item>
	/// <item>anything else - an absolute URL (file:, http:, ...) or a file system path; a relative
	/// path is taken from the current directory.</item>
	/// </list>
	/// In X both '/' and '\' separate folders. ToString returns the text as given.
	/// </summary>
	public class Url : IUrl
	{
		#region Fields

		private const string ResourcesScheme = "resources:";
		private const string CommonScheme = "common:";
		private const string CommonFolderName = "TELTATRO";

		private readonly string mText;
		private readonly UriKind mKind;

		#endregion Fields

		public Url( string url )
			: this( url, UrlParseOptions.Default, UriKind.RelativeOrAbsolute )
		{
		}

		/// <param name="kind">Whether text without a scheme may be an absolute or relative URI.</param>
		public Url( string url, UrlParseOptions options, UriKind kind )
		{
			if ( url == null )
				throw new ArgumentNullException( nameof( url ) );
			mText = url;
			mKind = kind;
		}

		/// <summary>
		/// The file system path of the location; a URL that is not a file (e.g. http:) is returned
		/// as given.
		/// </summary>
		public string ToFileSystemPath()
		{
			if ( mText.StartsWith( ResourcesScheme, StringComparison.OrdinalIgnoreCase ) )
				return Path.Combine( ResourcesFolder(), Relative( mText.Substring( ResourcesScheme.Length ) ) );

			if ( mText.StartsWith( CommonScheme, StringComparison.OrdinalIgnoreCase ) )
				return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
									 CommonFolderName, Relative( mText.Substring( CommonScheme.Length ) ) );

			Uri uri;
			if ( Uri.TryCreate( mText, mKind, out uri ) && uri.IsAbsoluteUri )
				return uri.IsFile ? uri.LocalPath : mText;

			return Path.GetFullPath( mText );
		}

		public bool DoesFileExist()
		{
			return File.Exists( ToFileSystemPath() );
		}

		public Url ToUrl()
		{
			return this;
		}

		public override string ToString()
		{
			return mText;
		}

		private static string Relative( string path )
		{
			return path.Replace( '/', Path.DirectorySeparatorChar ).Replace( '\\', Path.DirectorySeparatorChar )
					   .TrimStart( Path.DirectorySeparatorChar );
		}

		private static string ResourcesFolder()
		{
			string folder = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Resources" );
			if ( Directory.Exists( folder ) )
				return folder;
			return Path.Combine( Path.GetDirectoryName( typeof( Url ).Assembly.Location ), "Resources" );
		}
	}

	#endregion Url

	#region FileSystem

	/// <summary>File operations that report failure instead of throwing.</summary>
	public class FileSystem
	{
		public static FileSystem Shared { get; } = new FileSystem();

		/// <returns>The file's text, or null when it can't be read.</returns>
		public string TryReadStringFromDisk( Url url )
		{
			try
			{
				return File.ReadAllText( url.ToFileSystemPath() );
			}
			catch ( Exception )
			{
				return null;
			}
		}

		/// <returns>false when the file could not be deleted.</returns>
		public bool TryDeleteFile( IUrl url )
		{
			try
			{
				File.Delete( url.ToFileSystemPath() );
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}
	}

	#endregion FileSystem
}
