/*
 * WPF validation rule that rejects a blank or whitespace-only license key outright and otherwise
 * accepts the key only when LicenseKey.VerifyLicenseKey approves it. Both kinds of failure return
 * the same error message.
 */
using System.Windows.Controls;
using TELTATRO.LicensingKit.Properties;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
	public class LicenseKeyValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			string key = value.ToString();

			if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
			{
				return new ValidationResult(false, S.Get(254, "Invalid License Key"));
			}
			var isValid = LicenseKey.VerifyLicenseKey(key);
			if (isValid)
			{
				return new ValidationResult(true, null);
			}

			return new ValidationResult(false, S.Get(254, "Invalid License Key"));
		}
	}
}
