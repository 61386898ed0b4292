using System;
using System.Collections.Generic;
using System.Globalization;

namespace TELTATRO.CoreKit
{
	#region StringList

	/// <summary>A list of strings that can be written as one delimited string.</summary>
	public class StringList : List<string>
	{
		public string Save( string delimiter )
		{
			return string.Join( delimiter, this );
		}
	}

	#endregion StringList

	#region StringManager

	/// <summary>
	/// Looks up the user interface strings. A string is named by its scope (the type that owns
	/// it) and its id, and the caller gives its English text. No translation tables ship with the
	/// kit, so the English text is the text shown.
	/// </summary>
	public class StringManager
	{
		/// <summary>
		/// The user interface languages in order of preference: the current UI culture, its
		/// parent cultures, then "en", the language of the built-in texts.
		/// </summary>
		public static StringList Languages
		{
			get
			{
				StringList languages = new StringList();
				for ( CultureInfo culture = CultureInfo.CurrentUICulture; !string.IsNullOrEmpty( culture.Name ); culture = culture.Parent )
					languages.Add( culture.Name );
				if ( !languages.Contains( "en" ) )
					languages.Add( "en" );
				return languages;
			}
		}

		public static string Get( Type scope, int id, string s )
		{
			return Get( Languages, scope, id, s );
		}

		/// <summary>The string in the first of the languages that has it; else s.</summary>
		public static string Get( StringList langs, Type scope, int id, string s )
		{
			return s;
		}

		/// <summary>The string in the source language (English), e.g. for logs.</summary>
		public static string GetSL( Type scope, int id, string s )
		{
			return s;
		}
	}

	#endregion StringManager
}
