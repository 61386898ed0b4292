/*
 * Checks the kit's standalone rules without a controller: the license type a key string yields,
 * how activation XML is looked up and decrypted, how the registry wrapper stores and reads values,
 * how Url schemes map to paths, and that StringCipher needs its pass phrase. Two private helpers
 * build inputs in the formats the kit reads. Encrypt produces cipher text for the XML and cipher
 * tests. WithChecksum assembles a key from raw characters, so a test can choose its leading
 * characters while the checksum stays valid.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TELTATRO.ActivationCommonKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	public class KitRuleTests
	{
		/// <summary>
		/// A well-formed twelve-group key, used as the valid case throughout; the malformed cases
		/// below are edits of it.
		/// </summary>
		const string Standard = "STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf";
		/// <summary>
		/// A key in the older floating format, whose last group ends in "==", which still reads as
		/// Floating.
		/// </summary>
		const string OldFloating = "FL0p0u-1R663F-080T18-Gku9Nh-jMd/6a-E+qHD9-20TiRI-iDqFp+-m5Ua6g-FTPr24-O7tg==";

		[Fact]
		public void LicenseKeyFormatAndTypeTable()
		{
			Assert.Equal(LicenseType.Standard, LicenseKey.GetLicenseType(Standard));
			Assert.Equal(LicenseType.Evaluation, LicenseKey.GetLicenseType("EVrs/6-ILi8IH-n5kxsC-7tVO/H-bkQfyy-/KV5zj-R3j1tw-dTKWTd-dB+Xhk-AS1voQ-G6yyzy-N9Rc85"));
			Assert.Equal(LicenseType.Subscription, LicenseKey.GetLicenseType("SUzHYI-a4UOrG-NATMuD-JawTgs-u8PO+7-99nKSN-rh9UCa-uSDmLh-uVtcqc-YezdZ/-tDDj8h-Ys5lm0"));
			Assert.Equal(LicenseType.Floating, LicenseKey.GetLicenseType("FL5suK-cNd8Zr-a9A9sK-PxZ9W3-qLy7zK-UVQDT7-S8sTQC-BNR3Yb-Dgblep-h1QHt6-1QTC4X-ATyTuV"));
			Assert.Equal(LicenseType.EnterpriseFloating, LicenseKey.GetLicenseType("EFWS8P-Hp9NHf-YjFM5D-I4pZj5-9fhZ5R-1Py4oJ-e2JbmP-TuSgR7-cMy+Uc-U3zr1Z-toLuCr-64SAR0"));
			Assert.Equal(LicenseType.TrialExtending, LicenseKey.GetLicenseType("TXCxql-IOdNKh-iFXiQ2-hzT/pL-jHX2Ji-CLhKcI-hP6Br1-iQFeOU-hGXZnn-al5Wis-CgEBCY-8f4UWs"));
			Assert.Equal(LicenseType.Floating, LicenseKey.GetLicenseType(OldFloating));

			// Malformed: a checksum that doesn't match, a missing group, a space, a bad old-type end,
			// and a well-formed key whose first two characters name no type.
			Assert.Equal(LicenseType.None, LicenseKey.GetLicenseType(Standard.Replace("Jokfyf", "Jokfyg")));
			// Dropping the first seven characters removes one group and its dash, leaving eleven
			// groups.
			Assert.Equal(LicenseType.None, LicenseKey.GetLicenseType(Standard.Substring(7)));
			Assert.Equal(LicenseType.None, LicenseKey.GetLicenseType(Standard + " "));
			Assert.Equal(LicenseType.None, LicenseKey.GetLicenseType(OldFloating.Replace("==", "=A")));
			// This key is built with a valid checksum, so only its unknown prefix can make it
			// None.
			Assert.Equal(LicenseType.None, LicenseKey.GetLicenseType(WithChecksum("XXpZnWKHjGuGO55VmW9PArRkZjAMh9SZxWVRyMSUb/3z03evzShJy/s4qCE7AuU+8UNd")));
			// Rebuilding the valid key from its 68 data characters shows WithChecksum matches the
			// kit's checksum, which the line above relies on.
			Assert.Equal(Standard, WithChecksum("STpTyGJMuHbEL31IeL2HPcHyGcFRl1SPnXNYvMIHa/2o76umfXfKm/r5kJP1VrT+1FJo"));

			// Maintenance applies to Standard and both floating types, not to Evaluation,
			// Subscription or TrialExtending.
			Assert.Equal(new[] { true, false, false, true, true, false },
				new[] { LicenseType.Standard, LicenseType.Evaluation, LicenseType.Subscription, LicenseType.Floating, LicenseType.EnterpriseFloating, LicenseType.TrialExtending }
					.Select(LicenseKey.DoesKeyTypeHaveMaintenance));
			// Only the two floating types count as floating; None does not.
			Assert.Equal(new[] { false, true, true, false },
				new[] { LicenseType.Standard, LicenseType.Floating, LicenseType.EnterpriseFloating, LicenseType.None }.Select(LicenseKey.IsFloatingKey));
		}

		[Fact]
		public void ActivationXmlIsReadForThisKeyAndMachineAndAnUnsignedOrTamperedCodeFailsVerification()
		{
			// Both activations share the key and differ only in MachineID, so the lookup must pick
			// by machine; the second also carries a Maintenance value that is no date.
			string xml = "<Codes><Activation LicenseKey=\"" + Standard + "\" MachineID=\"other\" Code=\"AAAA\" Subscription=\"2030-01-01\"/>" +
				"<Activation LicenseKey=\"" + Standard + "\" MachineID=\"this\" Code=\"QUJD\" Subscription=\"2031-02-03\" Maintenance=\"bad\"/></Codes>";
			Assert.Equal("QUJD", ActivationCode.GetActivationCodeFromXml(xml, Standard, "this"));
			Assert.Equal(new DateTime(2031, 2, 3), ActivationCode.GetExpireDateFromXml(xml, Standard, "this", ActivationCode.SubProperty));
			// An unparsable date reads as null rather than throwing.
			Assert.Null(ActivationCode.GetExpireDateFromXml(xml, Standard, "this", ActivationCode.MaintenanceProperty));
			Assert.Null(ActivationCode.GetActivationCodeFromXml(xml, Standard, "third"));
			// The key comparison is case-sensitive: a lowercased key finds nothing.
			Assert.Null(ActivationCode.GetActivationCodeFromXml(xml, Standard.ToLowerInvariant(), "this"));

			// Encrypted, the XML opens only with "key-machineID" of the machine it was made for.
			string encrypted = Encrypt(xml, Standard + "-this");
			Assert.Equal("QUJD", ActivationCode.GetActivationCodeFromXml(encrypted, Standard, "this"));
			// With the wrong machine in the pass phrase the lookup yields null, not an exception.
			Assert.Null(ActivationCode.GetActivationCodeFromXml(Encrypt(xml, Standard + "-other"), Standard, "this"));

			Url publicKey = new Url("resources:Activation/Public.xml");
			byte[] unsigned = new byte[256];
			new Random(7).NextBytes(unsigned);
			// Random bytes, zero bytes and text that isn't base64 must each be rejected, and the
			// last shows bad input returns false rather than throwing.
			foreach (string code in new[] { Convert.ToBase64String(unsigned), Convert.ToBase64String(new byte[256]), "not base 64!" })
				Assert.False(ActivationCode.IsValidActivationCode(publicKey, code, Standard, "a@b.c", "this", "TT", 2, 1, null, new DateTime(2031, 2, 3), 2));
		}

		[Fact]
		public void RegistryTakesForwardSlashPathsAndReadsDefaultsForMissingOrUnconvertibleValues()
		{
			// A fresh GUID in the root keeps each run's keys apart.
			string root = "LicensingKitTests\\rules" + Guid.NewGuid().ToString("N");
			using (Registry parent = Registry.CreateApplicationRegistry(root))
			using (Registry child = new Registry(parent, "A/B"))
			{
				child.Set("Flag", "true");
				child.Set("Count", "7");
				child.Set("Junk", "x");
				child.Set("Days", -1);
				child.Set("On", true);
				// In order: "true" and the stored bool read as true, "x" falls back to false, "7"
				// reads as 7, -1 stays negative, "x" and a missing name fall back to 5, and a
				// missing string falls back to "d".
				Assert.Equal(new object[] { true, true, false, 7, -1, 5, 5, "d" },
					new object[] { child.GetBool("Flag", false), child.GetBool("On", false), child.GetBool("Junk", false), child.GetInt("Count", 0),
						child.GetInt("Days", 0), child.GetInt("Junk", 5), child.GetInt("Missing", 5), child.GetString("Missing", "d") });
			}

			// Reading through the platform registry shows "A/B" became nested keys A and B, and
			// the bool was stored as 1.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\" + root + "\\A\\B"))
				Assert.Equal(1, key.GetValue("On"));
		}

		[Fact]
		public void UrlSchemesNameTheResourcesAndCommonFolders()
		{
			string resources = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Activation", "Public.xml");
			Assert.Equal(resources, new Url("resources:Activation/Public.xml").ToFileSystemPath());
			// A backslash in the path maps to the same file as a forward slash.
			Assert.Equal(resources, new Url("resources:Activation\\Public.xml").ToFileSystemPath());
			Assert.True(new Url("resources:Activation/Public.xml").DoesFileExist());
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELTATRO", "Proxy.mcdat"),
				new Url("common:Proxy.mcdat").ToFileSystemPath());
			// A file URL is unescaped, %20 becoming a space; a bare absolute path passes through
			// unchanged.
			Assert.Equal("/tmp/x y.mcdat", new Url("file:///tmp/x%20y.mcdat").ToFileSystemPath());
			Assert.Equal("/tmp/a.mcdat", new Url("/tmp/a.mcdat").ToFileSystemPath());
		}

		[Fact]
		public void StringCipherDecryptsWithItsPassPhraseOnly()
		{
			string cipher = Encrypt("<data features=\"a,b\"/>", "right phrase");
			Assert.Equal("<data features=\"a,b\"/>", StringCipher.Decrypt(cipher, "right phrase"));
			// ThrowsAny accepts any CryptographicException subclass, such as a padding error from
			// the wrong key.
			Assert.ThrowsAny<CryptographicException>(() => StringCipher.Decrypt(cipher, "wrong phrase"));
		}

		/// <summary>The format StringCipher documents: base64(salt + AES-256-CBC), key and IV from PBKDF2.</summary>
		private static string Encrypt(string text, string passPhrase)
		{
			// A fixed salt, bytes 1 to 16, makes the output the same on every run.
			byte[] salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passPhrase, salt, 10000))
			using (Aes aes = Aes.Create())
			{
				// Key and IV come from one PBKDF2 stream at 10000 iterations: the first 32 bytes,
				// then the next 16, so their order matters.
				aes.Key = derive.GetBytes(32);
				aes.IV = derive.GetBytes(16);
				byte[] plain = Encoding.UTF8.GetBytes(text);
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
					return Convert.ToBase64String(salt.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
			}
		}

		/// <summary>A twelve-group key from 68 characters and the checksum LicenseKey documents.</summary>
		private static string WithChecksum(string data)
		{
			using (SHA256 sha = SHA256.Create())
			{
				// Appends the first four base64 characters of the data's SHA-256 (3 bytes encode
				// to 4 characters), so 68 + 4 = 72 characters split into twelve groups of six.
				string body = data + Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(data)), 0, 3);
				return string.Join("-", Enumerable.Range(0, 12).Select(i => body.Substring(i * 6, 6)));
			}
		}
	}
}
