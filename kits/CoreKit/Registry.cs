using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace TELTATRO.CoreKit
{
	#region Registry

	/// <summary>
	/// A registry key for reading and writing values (Microsoft.Win32; file-backed under Mono).
	/// <list type="bullet">
	/// <item>Shared: HKEY_CURRENT_USER\Software\TELTATRO, the key the maker's programs share.</item>
	/// <item>CreateApplicationRegistry(regroot): HKEY_CURRENT_USER\Software\regroot, one program's key.</item>
	/// </list>
	/// Subkey paths may separate keys with '/' or '\'. Bools and ints are stored as DWORDs; a
	/// missing value, or one that doesn't convert, reads as the default.
	/// </summary>
	public class Registry : IDisposable
	{
		#region Fields

		private const string SoftwareKey = "Software";
		private const string SharedKeyName = "TELTATRO";

		private RegistryKey mKey;
		private readonly bool mOwnsKey;

		#endregion Fields

		#region Construction

		/// <summary>Wraps an open key, e.g. Microsoft.Win32.Registry.CurrentUser; Dispose leaves it open.</summary>
		public Registry( RegistryKey key )
		{
			mKey = key;
		}

		/// <summary>Opens the subkey of the parent for writing, creating it when missing.</summary>
		public Registry( Registry parent, string subKey )
		{
			mKey = parent.mKey.CreateSubKey( subKey.Replace( '/', '\\' ) );
			mOwnsKey = true;
		}

		/// <summary>Opens the shared key; each call gives a new wrapper that the caller may dispose.</summary>
		public static Registry Shared
		{
			get { return CreateApplicationRegistry( SharedKeyName ); }
		}

		public static Registry CreateApplicationRegistry( string regroot )
		{
			using ( Registry user = new Registry( Microsoft.Win32.Registry.CurrentUser ) )
				return new Registry( user, SoftwareKey + "\\" + regroot );
		}

		public void Dispose()
		{
			if ( mOwnsKey && mKey != null )
				mKey.Close();
			mKey = null;
		}

		#endregion Construction

		#region Reading

		public string GetString( string name, string defaultValue )
		{
			object value = mKey.GetValue( name );
			return value == null ? defaultValue : Convert.ToString( value, CultureInfo.InvariantCulture );
		}

		/// <summary>The value as text; empty when missing.</summary>
		public string GetAttributeString( string name )
		{
			return GetString( name, string.Empty );
		}

		/// <summary>A DWORD (non-zero is true) or text "true"/"false"/a number.</summary>
		public bool GetBool( string name, bool defaultValue )
		{
			object value = mKey.GetValue( name );
			if ( value is int )
				return (int)value != 0;

			string text = value as string;
			bool result;
			int number;
			if ( bool.TryParse( text, out result ) )
				return result;
			if ( int.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number ) )
				return number != 0;
			return defaultValue;
		}

		public int GetInt( string name, int defaultValue )
		{
			object value = mKey.GetValue( name );
			if ( value is int )
				return (int)value;

			int result;
			return int.TryParse( value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out result ) ? result : defaultValue;
		}

		#endregion Reading

		#region Writing

		/// <summary>Writes the text; null is written as empty text.</summary>
		public void Set( string name, string value )
		{
			mKey.SetValue( name, value ?? string.Empty, RegistryValueKind.String );
		}

		public void Set( string name, bool value )
		{
			mKey.SetValue( name, value ? 1 : 0, RegistryValueKind.DWord );
		}

		public void Set( string name, int value )
		{
			mKey.SetValue( name, value, RegistryValueKind.DWord );
		}

		/// <summary>Writes every value of the bag under its key.</summary>
		public void Set( PropertyBag bag )
		{
			foreach ( KeyValuePair<string, object> pair in bag )
				SetObject( pair.Key, pair.Value );
		}

		/// <summary>
		/// Writes the bag values whose keys the map lists, each under the value name it maps to.
		/// </summary>
		public void Set( PropertyBag bag, Dictionary<string, string> pathMap )
		{
			foreach ( KeyValuePair<string, string> pair in pathMap )
				SetObject( pair.Value, bag[pair.Key] );
		}

		public void DeleteValue( string name )
		{
			mKey.DeleteValue( name, false );
		}

		/// <summary>Writes a bool or int as a DWORD and anything else as text; null writes nothing.</summary>
		private void SetObject( string name, object value )
		{
			if ( value is bool )
				Set( name, (bool)value );
			else if ( value is int )
				Set( name, (int)value );
			else if ( value != null )
				Set( name, Convert.ToString( value, CultureInfo.InvariantCulture ) );
		}

		#endregion Writing
	}

	#endregion Registry

	#region ReadOnlyRegistry

	/// <summary>
	/// A registry key opened for reading by its full path, whose first segment names the hive
	/// (e.g. "LocalMachine\Hardware\Description\System\Bios"). A missing key reads as defaults.
	/// </summary>
	public class ReadOnlyRegistry : IDisposable
	{
		private RegistryKey mKey;

		public ReadOnlyRegistry( string path )
		{
			string[] parts = path.Replace( '/', '\\' ).Split( new[] { '\\' }, 2 );
			RegistryHive hive = (RegistryHive)Enum.Parse( typeof( RegistryHive ), parts[0], true );
			mKey = RegistryKey.OpenBaseKey( hive, RegistryView.Default );
			if ( parts.Length > 1 )
			{
				RegistryKey root = mKey;
				mKey = root.OpenSubKey( parts[1], false );
				root.Close();
			}
		}

		public string GetString( string name, string defaultValue )
		{
			object value = mKey?.GetValue( name );
			return value == null ? defaultValue : Convert.ToString( value, CultureInfo.InvariantCulture );
		}

		public void Dispose()
		{
			mKey?.Close();
			mKey = null;
		}
	}

	#endregion ReadOnlyRegistry
}
