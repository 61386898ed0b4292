using System;
using System.Collections;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
	#region DialogPropertyPath

	/// <summary>Paths of the values that dialogs and their pages share.</summary>
	public static class DialogPropertyPath
	{
		/// <summary>Separates the segments of a path, e.g. "Proxy/Address".</summary>
		public const char Delimiter = '/';
	}

	#endregion DialogPropertyPath

	#region PropertyPath

	/// <summary>
	/// The path of a value in a PropertyBag; its segments are separated by
	/// DialogPropertyPath.Delimiter.
	/// </summary>
	public class PropertyPath
	{
		private readonly string[] mSegments;

		public PropertyPath( string path )
		{
			mSegments = path.Split( DialogPropertyPath.Delimiter );
		}

		internal string[] Segments
		{
			get { return mSegments; }
		}
	}

	#endregion PropertyPath

	#region PropertyBag

	/// <summary>
	/// Named values that dialogs and pages share. A value is stored under its key; a PropertyPath
	/// names the key made of its segments joined by the bag's delimiter. Enumerating the bag
	/// yields every key and value.
	/// </summary>
	public class PropertyBag : IEnumerable<KeyValuePair<string, object>>
	{
		#region Fields

		private readonly char mDelimiter;
		private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

		#endregion Fields

		public PropertyBag( char delimiter )
		{
			mDelimiter = delimiter;
		}

		/// <summary>The value stored under the key; null when there is none.</summary>
		public object this[string key]
		{
			get
			{
				object value;
				return mValues.TryGetValue( key, out value ) ? value : null;
			}
			set { mValues[key] = value; }
		}

		/// <summary>The value as text; null when there is none.</summary>
		public string GetString( string key )
		{
			return this[key]?.ToString();
		}

		/// <summary>A bool value, or text that parses as one; otherwise the default.</summary>
		public bool GetBoolean( string key, bool defaultValue )
		{
			object value = this[key];
			if ( value is bool )
				return (bool)value;

			bool result;
			return value != null && bool.TryParse( value.ToString(), out result ) ? result : defaultValue;
		}

		public object TryGetProperty( PropertyPath path, object defaultValue )
		{
			object value;
			return mValues.TryGetValue( KeyOf( path ), out value ) ? value : defaultValue;
		}

		/// <returns>true when a value was removed.</returns>
		public bool TryRemove( PropertyPath path )
		{
			return mValues.Remove( KeyOf( path ) );
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return mValues.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private string KeyOf( PropertyPath path )
		{
			return string.Join( mDelimiter.ToString(), path.Segments );
		}
	}

	#endregion PropertyBag
}
