using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace TELTATRO.CoreKit
{
	#region Value

	/// <summary>Values stored as text (invariant round-trip format).</summary>
	public static class Value
	{
		public static string GetStringValue( DateTime value )
		{
			return value.ToString( "o", CultureInfo.InvariantCulture );
		}

		/// <summary>The date written by GetStringValue; the default when the text doesn't parse.</summary>
		public static DateTime GetDateTimeValue( string value, DateTime defaultValue )
		{
			DateTime result;
			return DateTime.TryParse( value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result ) ? result : defaultValue;
		}
	}

	#endregion Value

	#region UpdateVersion

	/// <summary>A program version as the update and activation services know it.</summary>
	public class UpdateVersion
	{
		private readonly Version mVersion;

		public UpdateVersion( Version version )
		{
			mVersion = version;
		}

		/// <param name="version">Text such as "2.1" or "2.1.0.15".</param>
		public UpdateVersion( string version )
			: this( new Version( version ) )
		{
		}

		public int Major
		{
			get { return mVersion.Major; }
		}

		public int Minor
		{
			get { return mVersion.Minor; }
		}
	}

	#endregion UpdateVersion

	#region HashAlgorithmWrapper

	public static class HashAlgorithmWrapper
	{
		/// <summary>The SHA-256 hash of the UTF-8 text, as 64 upper-case hex digits.</summary>
		public static string ComputeHash( string text )
		{
			using ( SHA256 sha = SHA256.Create() )
			{
				byte[] hash = sha.ComputeHash( Encoding.UTF8.GetBytes( text ) );
				StringBuilder result = new StringBuilder( hash.Length * 2 );
				foreach ( byte b in hash )
					result.Append( b.ToString( "X2", CultureInfo.InvariantCulture ) );
				return result.ToString();
			}
		}
	}

	#endregion HashAlgorithmWrapper

	#region StringCipher

	/// <summary>
	/// Decrypts text encrypted with a pass phrase. Format: base64 of a 16-byte random salt
	/// followed by the AES-256-CBC cipher text (PKCS7 padding) of the UTF-8 plain text. The
	/// 32-byte key and then the 16-byte IV are the first 48 bytes that Rfc2898DeriveBytes
	/// (PBKDF2, HMAC-SHA1) gives for the pass phrase and salt with 10000 iterations.
	/// </summary>
	public static class StringCipher
	{
		private const int SaltSize = 16;
		private const int Iterations = 10000;

		public static string Decrypt( string cipherText, string passPhrase )
		{
			byte[] data = Convert.FromBase64String( cipherText );
			byte[] salt = new byte[SaltSize];
			Array.Copy( data, salt, SaltSize );

			using ( Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes( passPhrase, salt, Iterations ) )
			using ( Aes aes = Aes.Create() )
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = derive.GetBytes( 32 );
				aes.IV = derive.GetBytes( 16 );
				using ( ICryptoTransform decryptor = aes.CreateDecryptor() )
				{
					byte[] plain = decryptor.TransformFinalBlock( data, SaltSize, data.Length - SaltSize );
					return Encoding.UTF8.GetString( plain );
				}
			}
		}
	}

	#endregion StringCipher

	#region MachineIDGenerationException

	/// <summary>Thrown when the facts that make up the machine ID can't be gathered.</summary>
	public class MachineIDGenerationException : Exception
	{
		public MachineIDGenerationException( string message )
			: base( message )
		{
		}
	}

	#endregion MachineIDGenerationException
}
