using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTATRO.ActivationCommonKit
{
	/// <summary>
	/// The licence type a key names. None is the type of a malformed key; Unknown is the same value.
	/// </summary>
	public enum LicenseType
	{
		None = 0,
		Unknown = None,
		Standard,
		Evaluation,
		Subscription,
		Floating,
		EnterpriseFloating,
		TrialExtending,
	}

	/// <summary>
	/// The local format check of a licence key and the licence type it names. It decides only
	/// whether a key is worth sending: a well-formed key unlocks nothing, the activation server
	/// decides and only a signed activation code (ActivationCode) activates.
	/// <para>
	/// Format: groups of six base-64 characters (A-Z a-z 0-9 + /) joined by '-', case-sensitive,
	/// without spaces (callers trim).
	/// </para>
	/// <list type="bullet">
	/// <item>Current key: twelve groups, 83 characters. With the dashes removed, the last four of
	/// the 72 characters are the checksum: the first three bytes of the SHA-256 of the first 68
	/// characters (ASCII), base-64 encoded.</item>
	/// <item>Old type key: eleven groups, 76 characters, like the samples in BlackList. Its last
	/// eight groups are one base-64 block ending in "==" that only the server can check, so the
	/// client checks its shape only.</item>
	/// </list>
	/// <para>
	/// Type table, from the first two characters of the first group: ST = Standard (perpetual),
	/// EV = Evaluation, SU = Subscription, FL = Floating, EF = EnterpriseFloating, TX =
	/// TrialExtending. Any other pair, or a key failing the format, is LicenseType.None.
	/// Evaluation and subscription keys end on a date; Standard and the floating keys carry
	/// maintenance.
	/// </para>
	/// <para>Example of a well-formed Standard key:
	/// STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf</para>
	/// </summary>
	public static class LicenseKey
	{
		#region Members

		static readonly Regex smCurrentFormat = new Regex( @"^[A-Za-z0-9+/]{6}(-[A-Za-z0-9+/]{6}){11}\z", RegexOptions.CultureInvariant );
		static readonly Regex smOldFormat = new Regex( @"^[A-Za-z0-9+/]{6}(-[A-Za-z0-9+/]{6}){9}-[A-Za-z0-9+/]{4}==\z", RegexOptions.CultureInvariant );
		const int smChecksumLength = 4;

		#endregion
		#region Format

		public static bool VerifyLicenseKey(string key)
		{
			return GetLicenseType( key ) != LicenseType.None;
		}

		public static LicenseType GetLicenseType(string key)
		{
			if ( string.IsNullOrEmpty( key ) )
				return LicenseType.None;

			if ( smCurrentFormat.IsMatch( key ) )
			{
				string body = key.Replace( "-", string.Empty );
				string data = body.Substring( 0, body.Length - smChecksumLength );
				byte[] hash;
				using ( SHA256 sha = SHA256.Create() )
				{
					hash = sha.ComputeHash( Encoding.ASCII.GetBytes( data ) );
				}

				if ( Convert.ToBase64String( hash, 0, 3 ) != body.Substring( data.Length ) )
					return LicenseType.None;
			}
			else if ( !smOldFormat.IsMatch( key ) )
			{
				return LicenseType.None;
			}

			switch ( key.Substring( 0, 2 ) )
			{
				case "ST":
					return LicenseType.Standard;
				case "EV":
					return LicenseType.Evaluation;
				case "SU":
					return LicenseType.Subscription;
				case "FL":
					return LicenseType.Floating;
				case "EF":
					return LicenseType.EnterpriseFloating;
				case "TX":
					return LicenseType.TrialExtending;
				default:
					return LicenseType.None;
			}
		}

		/// <summary>
		/// True for a well-formed key of the old type (eleven groups).
		/// </summary>
		internal static bool IsOldType(string key)
		{
			return VerifyLicenseKey( key ) && smOldFormat.IsMatch( key );
		}

		#endregion
		#region Key Types

		public static bool IsEvaluationKey(string key)
		{
			return IsEvaluationKey( GetLicenseType( key ) );
		}

		public static bool IsEvaluationKey(LicenseType type)
		{
			return type == LicenseType.Evaluation;
		}

		public static bool IsSubscriptionKey(string key)
		{
			return IsSubscriptionKey( GetLicenseType( key ) );
		}

		public static bool IsSubscriptionKey(LicenseType type)
		{
			return type == LicenseType.Subscription;
		}

		public static bool IsFloatingKey(string key)
		{
			return IsFloatingKey( GetLicenseType( key ) );
		}

		public static bool IsFloatingKey(LicenseType type)
		{
			return type == LicenseType.Floating || type == LicenseType.EnterpriseFloating;
		}

		public static bool IsEnterpriseFloating(LicenseType type)
		{
			return type == LicenseType.EnterpriseFloating;
		}

		public static bool IsTrialExtendingKey(string key)
		{
			return GetLicenseType( key ) == LicenseType.TrialExtending;
		}

		public static bool DoesKeyTypeHaveMaintenance(LicenseType type)
		{
			return type == LicenseType.Standard || IsFloatingKey( type );
		}

		#endregion
	}
}
