using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.ActivationCommonKit
{
	/// <summary>
	/// Reads and verifies activation codes. The activation XML is the text the activation server
	/// returns (AppActivation.ActivationCode) or the phone vendor sends; the data file stores it
	/// as given. It holds one or more elements:
	/// <code>&lt;Activation LicenseKey="key" MachineID="id" Code="signature" Subscription="yyyy-MM-dd" Maintenance="yyyy-MM-dd" /&gt;</code>
	/// anywhere in the document; the element whose LicenseKey and MachineID equal the ones asked
	/// for (ordinal) is used. Code is the base-64 RSA signature, Subscription (SubProperty) and
	/// Maintenance (MaintenanceProperty) the optional expiry dates (invariant "yyyy-MM-dd"). The
	/// feature data of the XML (features="a,b", internal="n", external="n") sits on the
	/// document element.
	/// <para>
	/// The text is either that XML itself or that XML encrypted with StringCipher. The pass phrase
	/// is the licence key alone when UseLicenseKeyActivationCode says so, else "key-machineID",
	/// so an encrypted code made for another machine does not decrypt.
	/// </para>
	/// <para>
	/// Code signs, with RSA PKCS#1 v1.5 over SHA-256, the UTF-8 bytes of these fields joined by
	/// '\n', in this order: request version, licence key, e-mail (trimmed, lower case), machine
	/// ID, product code, major version, minor version, maintenance date, subscription date (dates
	/// "yyyy-MM-dd", empty when absent; numbers invariant). Only the vendor's private key can
	/// make it; the kit ships the public key only.
	/// </para>
	/// </summary>
	public static class ActivationCode
	{
		#region Members

		const string smActivationElement = "Activation";
		const string smLicenseKeyAttribute = "LicenseKey";
		const string smMachineIDAttribute = "MachineID";
		const string smCodeAttribute = "Code";
		const string smDateFormat = "yyyy-MM-dd";

		#endregion
		#region Properties

		/// <summary>
		/// Version 1 requests had their code data bound to the licence key alone; version 2 binds
		/// it to the key and the machine.
		/// </summary>
		public static int CurrentActivationRequestVersion
		{
			get { return 2; }
		}

		public static string SubProperty
		{
			get { return "Subscription"; }
		}

		public static string MaintenanceProperty
		{
			get { return "Maintenance"; }
		}

		#endregion
		#region Activation XML

		public static string GetActivationCodeFromXml(string xml, string licenseKey, string machineID)
		{
			XmlElement activation = FindActivation( xml, licenseKey, machineID );
			if ( activation == null )
				return null;

			string code = activation.GetAttribute( smCodeAttribute );
			return string.IsNullOrEmpty( code ) ? null : code;
		}

		/// <summary>
		/// Returns the date in the attribute named property (SubProperty or MaintenanceProperty),
		/// or null when the activation, the attribute or a valid date is missing.
		/// </summary>
		public static DateTime? GetExpireDateFromXml(string xml, string licenseKey, string machineID, string property)
		{
			XmlElement activation = FindActivation( xml, licenseKey, machineID );
			if ( activation == null || string.IsNullOrEmpty( property ) )
				return null;

			DateTime date;
			if ( DateTime.TryParseExact( activation.GetAttribute( property ), smDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date ) )
				return date;

			return null;
		}

		/// <summary>
		/// True when the code's data is bound to the licence key alone: requests before version 2
		/// and old type keys, which predate machine binding. Otherwise the pass phrase is
		/// "key-machineID".
		/// </summary>
		public static bool UseLicenseKeyActivationCode(string licenseKey, int requestVersion)
		{
			return requestVersion < 2 || LicenseKey.IsOldType( licenseKey );
		}

		/// <summary>
		/// The feedback pulse product is the live help product (Brand.TorbeTraHelp), whose
		/// activation carries internal and external user counts.
		/// </summary>
		public static bool IsFeedbackPulseProduct(string productCode)
		{
			return !string.IsNullOrEmpty( productCode ) &&
				   string.Equals( productCode, Branding.GetProductCodeForBrand( Brand.TorbeTraHelp ), StringComparison.OrdinalIgnoreCase );
		}

		private static XmlElement FindActivation(string xml, string licenseKey, string machineID)
		{
			if ( string.IsNullOrEmpty( xml ) || string.IsNullOrEmpty( licenseKey ) || string.IsNullOrEmpty( machineID ) )
				return null;

			try
			{
				string text = xml.Trim();
				if ( !text.StartsWith( "<", StringComparison.Ordinal ) )
				{
					string passPhrase = UseLicenseKeyActivationCode( licenseKey, CurrentActivationRequestVersion ) ? licenseKey : licenseKey + "-" + machineID;
					text = StringCipher.Decrypt( text, passPhrase );
				}

				XmlDocument doc = new XmlDocument { XmlResolver = null };
				doc.LoadXml( text );
				foreach ( XmlElement activation in doc.GetElementsByTagName( smActivationElement ) )
				{
					if ( activation.GetAttribute( smLicenseKeyAttribute ) == licenseKey &&
						 activation.GetAttribute( smMachineIDAttribute ) == machineID )
						return activation;
				}
			}
			catch ( Exception )
			{
			}

			return null;
		}

		#endregion
		#region Verification

		/// <summary>
		/// Verifies the signature in activationCode over the request's fields (see the class) with
		/// the RSA public key in the XML file at publicKey. Any failure (missing file, bad key,
		/// bad base-64, mismatch) is false.
		/// </summary>
		public static bool IsValidActivationCode(Url publicKey,
		                                         string activationCode,
		                                         string licenseKey,
		                                         string email,
		                                         string machineID,
		                                         string productCode,
		                                         int majorVersion,
		                                         int minorVersion,
		                                         DateTime? maintenanceExpiration,
		                                         DateTime? expireDate,
		                                         int requestVersion)
		{
			if ( publicKey == null || string.IsNullOrEmpty( activationCode ) || string.IsNullOrEmpty( licenseKey ) || string.IsNullOrEmpty( machineID ) )
				return false;

			string fields = string.Join( "\n",
			                             requestVersion.ToString( CultureInfo.InvariantCulture ),
			                             licenseKey,
			                             (email ?? string.Empty).Trim().ToLowerInvariant(),
			                             machineID,
			                             productCode ?? string.Empty,
			                             majorVersion.ToString( CultureInfo.InvariantCulture ),
			                             minorVersion.ToString( CultureInfo.InvariantCulture ),
			                             FormatDate( maintenanceExpiration ),
			                             FormatDate( expireDate ) );
			try
			{
				using ( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider() )
				{
					rsa.PersistKeyInCsp = false;
					rsa.FromXmlString( File.ReadAllText( publicKey.ToFileSystemPath() ) );
					return rsa.VerifyData( Encoding.UTF8.GetBytes( fields ),
					                       Convert.FromBase64String( activationCode.Trim() ),
					                       HashAlgorithmName.SHA256,
					                       RSASignaturePadding.Pkcs1 );
				}
			}
			catch ( Exception )
			{
				return false;
			}
		}

		private static string FormatDate(DateTime? date)
		{
			return date.HasValue ? date.Value.ToString( smDateFormat, CultureInfo.InvariantCulture ) : string.Empty;
		}

		#endregion
	}
}
