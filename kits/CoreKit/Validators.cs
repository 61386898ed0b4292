using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
	#region EmailAddressValidator

	/// <summary>
	/// Checks that text is an email address: a local part, '@' and a domain with a dot, without
	/// spaces. Empty text passes only when allowEmpty is set.
	/// </summary>
	public class EmailAddressValidator
	{
		private static readonly Regex smPattern = new Regex( @"^[^@\s]+@[^@\s]+\.[^@\s.]+$" );
		private readonly bool mAllowEmpty;

		/// <param name="name">Display name of the field being checked (for the caller's messages).</param>
		public EmailAddressValidator( string name, bool allowEmpty )
		{
			mAllowEmpty = allowEmpty;
		}

		public bool TryValidate( string text )
		{
			if ( string.IsNullOrWhiteSpace( text ) )
				return mAllowEmpty;
			return smPattern.IsMatch( text.Trim() );
		}
	}

	#endregion EmailAddressValidator

	#region IntegerValidator

	/// <summary>
	/// Checks that text is a whole number in the Int32 range. Empty text passes only when
	/// allowEmpty is set.
	/// </summary>
	public class IntegerValidator
	{
		private readonly bool mAllowEmpty;

		/// <param name="name">Display name of the field being checked (for the caller's messages).</param>
		public IntegerValidator( string name, bool allowEmpty )
		{
			mAllowEmpty = allowEmpty;
		}

		public bool TryValidate( string text )
		{
			if ( string.IsNullOrWhiteSpace( text ) )
				return mAllowEmpty;

			int value;
			return int.TryParse( text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value );
		}
	}

	#endregion IntegerValidator
}
