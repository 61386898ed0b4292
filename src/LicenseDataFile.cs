/*
 * Keeps licence and evaluation data as attributes on the root element of one small XML document,
 * loaded from and saved to an IUrl. Each property reads or writes its own attribute, and every
 * setter that changes a value raises IsDirty so that Save() knows to write the file. Dates and day
 * counts are stored as DateTime.ToBinary() numbers. The activation code is stored encrypted, and
 * Features and the pulse user counts decrypt it on each read with a key built from the licence key
 * and sometimes the machine fingerprint. If the file is missing or unreadable, InitDocument starts
 * from an empty root and marks the instance dirty, so the next Save() creates a valid file.
 */
using System;
using TELTATRO.CoreKit;
using System.Xml;
using System.Windows.Forms;
using TELTATRO.XmlKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit {
	public class LicenseDataFile : Controller, IDisposable {
		/// <summary>
		/// Set by every setter that changes the document and read by Save(); nothing in this class
		/// sets it back to false.
		/// </summary>
		public Boolean IsDirty { get; set; }
		/// <summary>
		/// Null for instances made with the parameterless constructor, and then Save() never
		/// writes.
		/// </summary>
		IUrl mSourceUrl;
		/// <summary>
		/// Every property reads the root element of this document, so any access after Dispose()
		/// throws NullReferenceException.
		/// </summary>
		XmlDocument mDocument;

		/// <summary>
		/// The fallback document used when there is no file, the file can't be loaded, or the
		/// content is empty at save time.
		/// </summary>
		const string smDataXml = "<mcldata />";

		/// <summary>
		/// Returns null unless both the stored activation code and the licence key are non-empty;
		/// otherwise the decoding is done by ActivationCommonKit using the machine fingerprint.
		/// </summary>
		public String ActivationCode {
			get {
				if (String.IsNullOrEmpty(ActivationCodeXml)) {
					return null;
				}
				if (String.IsNullOrEmpty(LicenseKey)) {
					return null;
				}

				return TELTATRO.ActivationCommonKit.ActivationCode.GetActivationCodeFromXml(
							ActivationCodeXml, LicenseKey, LicenseController.MachineFingerprint);
			}
		}
		public String ActivationCodeXml {
			get {
				return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "ActivationCode", String.Empty, true, null, true);
			}
			set {
				SetAttributeString("ActivationCode", value);
			}
		}
		public String LicenseKey {
			get {
				return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "LicenseKey", String.Empty, true, null, true);
			}
			set {
				SetAttributeString("LicenseKey", value);
			}
		}
		/// <summary>
		/// Needs both the activation code and the licence key, like ActivationCode, and asks for
		/// the maintenance expiry property.
		/// </summary>
		public DateTime? MaintenanceExpirationDate {
			get {
				if (String.IsNullOrEmpty(ActivationCodeXml)) {
					return null;
				}
				if (String.IsNullOrEmpty(LicenseKey)) {
					return null;
				}

				return TELTATRO.ActivationCommonKit.ActivationCode.GetExpireDateFromXml(
							ActivationCodeXml, LicenseKey, LicenseController.MachineFingerprint,
							TELTATRO.ActivationCommonKit.ActivationCode.MaintenanceProperty);
			}
		}
		/// <summary>
		/// Only the activation code is checked here, so an empty licence key is still passed on to
		/// GetExpireDateFromXml.
		/// </summary>
		public DateTime? SubscriptionCodeDate {
			get {
				if (String.IsNullOrEmpty(ActivationCodeXml)) {
					return null;
				}

				return TELTATRO.ActivationCommonKit.ActivationCode.GetExpireDateFromXml(
							ActivationCodeXml, LicenseKey, 
							LicenseController.MachineFingerprint,
							TELTATRO.ActivationCommonKit.ActivationCode.SubProperty);
			}
		}

		public String EmailAddress {
			get {
				return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "EmailAddress", String.Empty, true, null, true);
			}
			set {
				SetAttributeString("EmailAddress", value);
			}
		}

		public String FirstName {
			get {
				return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "FirstName", String.Empty, true, null, true);
			}
			set {
				SetAttributeString("FirstName", value);
			}
		}
		public String LastName {
			get {
				return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "LastName", String.Empty, true, null, true);
			}
			set {
				SetAttributeString("LastName", value);
			}
		}

		/// <summary>
		/// Stored under the attribute "WarnSubscriptionEndingDays"; text that isn't a whole number
		/// reads back as null.
		/// </summary>
		public Int32? WarnSubscriptionDaysLeft {
			get {
				String result = XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "WarnSubscriptionEndingDays", String.Empty, true, null, true);
				if (!String.IsNullOrEmpty(result)) {
					Int32 days = Int32.MinValue;
					if (Int32.TryParse(result, out days)) {
						return days;
					}
				}
				return null;
			}
			// The setter always marks the file dirty, even if the value is unchanged; null writes
			// an empty string, which the getter reads back as null.
			set {
				if (value.HasValue) {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "WarnSubscriptionEndingDays", value.Value);
					IsDirty = true;
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "WarnSubscriptionEndingDays", String.Empty);
					IsDirty = true;
				}
			}
		} 

		/// <summary>
		/// Indicates the number of times when this product had to do an online activation check.
		/// </summary>
		public Int32? EvaluationOnlineActivationChecks {
			get {
				String result = XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "EvaluationOnlineActivationChecks", String.Empty, true, null, true);
				if (!String.IsNullOrEmpty(result)) {
					Int32 days = Int32.MinValue;
					if (Int32.TryParse(result, out days)) {
						return days;
					}
				}
				return null;
			}
			set {
				if (value.HasValue) {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "EvaluationOnlineActivationChecks", value.Value);
					IsDirty = true;
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "EvaluationOnlineActivationChecks", String.Empty);
					IsDirty = true;
				}
			}
		} 

		/// <summary>
		/// The day count is stored as a date offset from DateTime.MinValue, not as a plain number.
		/// For example, setting 30 stores MinValue.AddDays(30).ToBinary(), and the getter subtracts
		/// MinValue again to get 30 days. A missing or unparsable value reads back as 0, not null.
		/// </summary>
		public Int32? EvaluationOnlineActivationCount {
			get {
				String result = XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "EvaluationTs", String.Empty, true, null, true);
				if (String.IsNullOrEmpty(result)) {
					return 0;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return (DateTime.FromBinary(ts) - DateTime.MinValue).Days;
				}
				return 0;
			}
			set {
				if (value.HasValue) {
					DateTime dateVal = DateTime.MinValue.AddDays(value.Value);
					Int64 tsVal = dateVal.ToBinary();
					XmlNodeWrapper.SetAttribute(
								mDocument.DocumentElement, 
								"EvaluationTs", tsVal);
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, 
								"EvaluationTs", String.Empty);
				}
				IsDirty = true;
			}
		} 

		/// <summary>
		/// Returns 0 when the current brand's product isn't a feedback pulse product. It returns 10
		/// while in trial or while the key or activation code is missing. Otherwise it returns the
		/// "external" count from the decrypted activation code.
		/// </summary>
		public int ExternalPulseUsers {
			get {
				if (!TELTATRO.ActivationCommonKit.ActivationCode.IsFeedbackPulseProduct(
							TELTATRO.CoreKit.Branding.GetProductCodeForBrand(
									Branding.Name))) {
					return 0;
				}

				if (GlobalVariables.InTrial ||
					String.IsNullOrEmpty(LicenseKey) ||
					String.IsNullOrEmpty(ActivationCodeXml)) {
					return 10;
				}

				return GetExternalPulseUsers();
			}
		}

		/// <summary>
		/// Follows the same rules as ExternalPulseUsers, but reads the "internal" count.
		/// </summary>
		public int InternalPulseUsers {
			get {
				if(!TELTATRO.ActivationCommonKit.ActivationCode.IsFeedbackPulseProduct(
							TELTATRO.CoreKit.Branding.GetProductCodeForBrand(
										Branding.Name))) {
					return 0;
				}

				if(GlobalVariables.InTrial ||
					String.IsNullOrEmpty(LicenseKey) ||
					String.IsNullOrEmpty(ActivationCodeXml)) {
					return 10;
				}

				return GetInternalPulseUsers();
			}
		}

		/// <summary>
		/// Decoded with DateTime.FromBinary, so the DateTimeKind saved by ToBinary is restored.
		/// </summary>
		public DateTime? ActivationDate {
			get {
				String result = XmlNodeWrapper.GetAttributeString(
							mDocument.DocumentElement, "LogDate1", 
							String.Empty, true, 
							null, true);

				if (String.IsNullOrEmpty(result)) {
					return null;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return DateTime.FromBinary(ts);
				}

				return null;
			}
			set {
				String result = XmlNodeWrapper.GetAttributeString(
							mDocument.DocumentElement, 
							"LogDate1", String.Empty, 
							true, null, true);

				//write the timestamp only
				if (value.HasValue && (String.IsNullOrEmpty(result))) {
					DateTime date = value.Value.Date;
					Int64 ts = date.ToBinary();
					if (String.Compare(result, ts.ToString()) != 0) {
						XmlNodeWrapper.SetAttribute(
									mDocument.DocumentElement, 
									"LogDate1", ts);
						IsDirty = true;
					}
				}
			}
		}

		public DateTime? LastRunDate {
			get {
				String result = XmlNodeWrapper.GetAttributeString(
										mDocument.DocumentElement,
										"LastLog", 
										String.Empty, 
										true, 
										null, true);
				if (String.IsNullOrEmpty(result)) {
					return null;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return DateTime.FromBinary(ts);
				}

				return null;
			}
			// Stores the date part only and writes only when the binary text differs from what is
			// stored, so repeated runs on the same day leave IsDirty unchanged.
			set {
				if (value.HasValue) { 
					DateTime date = value.Value.Date;
					Int64 ts = date.ToBinary();

					if (String.Compare(
								XmlNodeWrapper.GetAttributeString(
											mDocument.DocumentElement, "LastLog", String.Empty, 
											true, null, true), ts.ToString()) != 0) {
						XmlNodeWrapper.SetAttribute(
									mDocument.DocumentElement, 
									"LastLog", ts);
						IsDirty = true;
					}
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, 
								"LastLog", String.Empty);
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Returns date and time for the last valid activation.
		/// </summary>
		public DateTime? LastActivation {
			get {
				String result = XmlNodeWrapper.GetAttributeString(
										mDocument.DocumentElement,
										"LastActivation", 
										String.Empty, 
										true, 
										null, true);
				if (String.IsNullOrEmpty(result)) {
					return null;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return DateTime.FromBinary(ts);
				}

				return null;
			}
			set {
				// Unlike LastRunDate, this keeps the full time of day.
				if (value.HasValue) { 
					DateTime date = value.Value;
					Int64 ts = date.ToBinary();

					if (String.Compare(
								XmlNodeWrapper.GetAttributeString(
											mDocument.DocumentElement, 
											"LastActivation", 
											String.Empty, true, 
											null, true), ts.ToString()) != 0) {
						XmlNodeWrapper.SetAttribute(
									mDocument.DocumentElement, 
									"LastActivation", 
									ts);
						IsDirty = true;
					}
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, 
								"LastActivation", String.Empty);
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Uses the same day-offset encoding as EvaluationOnlineActivationCount, but a missing or
		/// unparsable value reads back as null rather than 0.
		/// </summary>
		public Int32? TrialExtensionLength {
			get {
				String result = XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "TEL", String.Empty, true, null, true);
				if (String.IsNullOrEmpty(result)) {
					return null;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return (DateTime.FromBinary(ts) - DateTime.MinValue).Days;
				}
				return null;
			}
			set {
				if (value.HasValue) { 
					DateTime dateVal = DateTime.MinValue.AddDays(value.Value);
					Int64 tsVal = dateVal.ToBinary();
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "TEL", tsVal);
				} else {
					XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, "TEL", String.Empty);
				}
				IsDirty = true;
			}
		}

		/// <summary>
		/// Uses the same key choice as GetPulseUsers. The decrypted text is parsed as XML, and the
		/// comma-separated "features" attribute of its root is returned as a list. An empty
		/// activation code gives null.
		/// </summary>
		public StringList Features {
			get {
				// for trial there will not be any lic key nor activation code
				if (String.IsNullOrEmpty(ActivationCodeXml)) {
					return null;
				}

				String decryptedValue = null;
				if (TELTATRO.ActivationCommonKit.ActivationCode.UseLicenseKeyActivationCode(
							LicenseKey,
							TELTATRO.ActivationCommonKit.ActivationCode.CurrentActivationRequestVersion)) {
					decryptedValue = StringCipher.Decrypt(ActivationCodeXml, LicenseKey);
				} else {
					decryptedValue = StringCipher.Decrypt(ActivationCodeXml, 
								String.Format("{0}-{1}", LicenseKey, LicenseController.MachineFingerprint));
				}

				XmlDocument doc = new XmlDocument {
					InnerXml = decryptedValue
				};

				return XmlNodeWrapper.GetAttributeStringList(doc.DocumentElement,
							"features", ',');
			}
		}

		public DateTime? OfflineFloatingSessionStart {
			get {
				String result = XmlNodeWrapper.GetAttributeString(
										mDocument.DocumentElement,
										"FloatingSessionStart", 
										String.Empty, 
										true, 
										null, true);
				if (String.IsNullOrEmpty(result)) {
					return null;
				}

				Int64 ts = 0;
				if (Int64.TryParse(result, out ts)) {
					return DateTime.FromBinary(ts);
				}

				return null;
			}
			// Keeps the full timestamp. Null removes the attribute entirely instead of writing an
			// empty string, so the getter then returns null.
			set {
				if (value.HasValue) { 
					DateTime date = value.Value;
					Int64 ts = date.ToBinary();

					if (String.Compare(
								XmlNodeWrapper.GetAttributeString(
											mDocument.DocumentElement, 
											"FloatingSessionStart", 
											String.Empty, true, 
											null, true), ts.ToString()) != 0) {
						XmlNodeWrapper.SetAttribute(
									mDocument.DocumentElement, 
									"FloatingSessionStart", 
									ts);
						IsDirty = true;
					}
				} else {
					XmlNodeWrapper.RemoveAttribute(mDocument.DocumentElement, 
								"FloatingSessionStart", true, null);
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Reads false when the attribute is absent.
		/// </summary>
		public bool IsOfflineFloatingSessionExpired {
			get {
				return XmlNodeWrapper.GetAttributeBool(
							mDocument.DocumentElement,
							"Chekov",
							false);
			}
			// True is written only if it isn't already stored. False removes the attribute, so the
			// getter's false default applies, and it always marks the file dirty.
			set {
				if(value) {
					if(value != IsOfflineFloatingSessionExpired) { 
						XmlNodeWrapper.SetAttribute(
									mDocument.DocumentElement,
									"Chekov",
									value);
						IsDirty = true;
					}
				} else { 
					XmlNodeWrapper.RemoveAttribute(
								mDocument.DocumentElement,
								"Chekov",
								true, 
								null);
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Compares against the stored value with false as its default, so writing false when
		/// nothing is stored changes nothing.
		/// </summary>
		void SetAttributeBool(String attribute, Boolean value) {
			if (XmlNodeWrapper.GetAttributeBool(mDocument.DocumentElement, attribute, false) != value) {
				XmlNodeWrapper.SetAttribute(mDocument.DocumentElement, attribute, value);
				IsDirty = true;
			}
		}

		/// <summary>
		/// String.Compare is culture-sensitive and case-sensitive here, so a value that differs
		/// only in case still counts as a change and is written.
		/// </summary>
		void SetAttributeString(String attribute, String value) {
			if (String.Compare(
						XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement,
							attribute, String.Empty, true, null, true),
						value) != 0) {
				XmlNodeWrapper.SetAttributeString(
							mDocument.DocumentElement,
							attribute, 
							value, true, null);
				IsDirty = true;
			}
		}

		/// <summary>
		/// Copies only the four identity fields; dates, counters and the activation code stay out
		/// of the bag.
		/// </summary>
		public void CopyToPropertyBag(PropertyBag bag) {
			bag["FirstName"] = FirstName;
			bag["LastName"] = LastName;
			bag["EmailAddress"] = EmailAddress;
			bag["LicenseKey"] = LicenseKey;
		}

		/// <summary>
		/// Each value goes through SetAttributeString, so unchanged values leave IsDirty alone; a
		/// bag value that isn't a string makes the cast throw InvalidCastException.
		/// </summary>
		public void SetFromPropertyBag(PropertyBag bag) {
			FirstName = (String)bag["FirstName"];
			LastName = (String)bag["LastName"];
			EmailAddress = (String)bag["EmailAddress"];
			LicenseKey = (String)bag["LicenseKey"];
		}

		int GetExternalPulseUsers() {
			return GetPulseUsers("external");
		}
		int GetInternalPulseUsers() {
			return GetPulseUsers("internal");
		}

		/// <summary>
		/// If UseLicenseKeyActivationCode accepts the key for the current request version, the key
		/// alone decrypts the code. Otherwise the key is the licence key and fingerprint joined by
		/// a hyphen, for example "ABC" and "F1" give "ABC-F1". The named integer attribute is read
		/// from the decrypted root with 0 as the default.
		/// </summary>
		int GetPulseUsers(String attribute) {
			if (String.IsNullOrEmpty(ActivationCodeXml)) {
				return 0;
			}

			String decryptedValue = null;
			if (TELTATRO.ActivationCommonKit.ActivationCode.UseLicenseKeyActivationCode(
							LicenseKey, 
							TELTATRO.ActivationCommonKit.ActivationCode.CurrentActivationRequestVersion)) {
				decryptedValue = StringCipher.Decrypt(
							ActivationCodeXml, 
							LicenseKey);
			} else {
				decryptedValue = StringCipher.Decrypt(
							ActivationCodeXml,
							String.Format("{0}-{1}",
									LicenseKey, LicenseController.MachineFingerprint));
			}

			XmlDocument doc = new XmlDocument() {
				InnerXml = decryptedValue
			};
			return XmlNodeWrapper.GetAttributeInt(doc.DocumentElement, attribute, 0);
		}

		/// <summary>
		/// Uses the same binary-timestamp decoding as the date properties above.
		/// </summary>
		private DateTime? GetPropertyDate(String property) {
			String result = XmlNodeWrapper.GetAttributeString(
					mDocument.DocumentElement,
					property,
					String.Empty,
					true,
					null, true);
			if (String.IsNullOrEmpty(result)) {
				return null;
			}

			Int64 ts = 0;
			if (Int64.TryParse(result, out ts)) {
				return DateTime.FromBinary(ts);
			}

			return null;
		}
		/// <summary>
		/// Writes, and marks the file dirty, only on a real change. Null clears only a non-empty
		/// value, and a date is cut to midnight before comparing.
		/// </summary>
		private void SetPropertyDate(String property, DateTime? value) {
			String result = XmlNodeWrapper.GetAttributeString(
					mDocument.DocumentElement,
					property,
					String.Empty,
					true,
					null, true);
			if (!value.HasValue) {
				if (!String.IsNullOrEmpty(result)) {
					XmlNodeWrapper.SetAttribute(
							mDocument.DocumentElement,
							property,
							String.Empty);
					IsDirty = true;
				}
			} else {
				DateTime date = value.Value.Date;
				Int64 ts = date.ToBinary();

				if (String.Compare(result, ts.ToString()) != 0) {
					XmlNodeWrapper.SetAttribute(
							mDocument.DocumentElement,
							property, ts);
					IsDirty = true;
				}
			}
		}

		public IUrl SourceUrl {
			get {
				return mSourceUrl;
			}
		}

		/// <summary>
		/// Starts with the empty root but leaves IsDirty false and has no source URL.
		/// </summary>
		public LicenseDataFile() {
			mDocument = new XmlDocument();
			mDocument.InnerXml = smDataXml;
		}

		/// <summary>
		/// Loads at once; the URL is kept for Save() and Delete().
		/// </summary>
		public LicenseDataFile(Url source) {
			mSourceUrl = source;
			InitDocument(source);
		}

		/// <summary>
		/// Any exception while loading is caught and replaced by the empty root, so a corrupt file
		/// is silently reset and then rewritten on the next Save().
		/// </summary>
		void InitDocument(IUrl source) {
			mDocument = new XmlDocument();
			if (source.DoesFileExist()) {
				try {
					XmlDocumentWrapper.Load(mDocument, source);
				} catch  {
					mDocument.InnerXml = smDataXml;
					IsDirty = true;
				}
			} else {
				mDocument.InnerXml = smDataXml;
				IsDirty = true;
			}
		}

		/// <summary>
		/// Dispose(false) releases nothing, because the XmlDocument holds no unmanaged resources.
		/// </summary>
		~LicenseDataFile() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(Boolean disposing) {
			if (disposing) {
				mDocument = null;
			}
		}

		/// <summary>
		/// Writes only when dirty and file-backed; an empty document is first reset to the root
		/// element so that a valid file is written.
		/// </summary>
		public void Save() {
			if (IsDirty) {
				if (mSourceUrl != null) {
					if (String.IsNullOrEmpty(mDocument.InnerXml)) {
						mDocument.InnerXml = smDataXml;
					}
					XmlDocumentWrapper.Save(mDocument, mSourceUrl);
				}
			}
		}

		/// <summary>
		/// Writes to the given URL whether or not the document is dirty, and leaves SourceUrl and
		/// IsDirty unchanged.
		/// </summary>
		public void Save(IUrl url) {
			XmlDocumentWrapper.Save(mDocument, url);
		}

		/// <summary>
		/// After the file is deleted, InitDocument finds no file and resets to an empty, dirty
		/// document, so the next Save() writes a fresh file in its place.
		/// </summary>
		public void Delete() {
			if (mSourceUrl != null) {
				if (mSourceUrl.DoesFileExist()) {
					FileSystem.Shared.TryDeleteFile(mSourceUrl);
				}
			}
			InitDocument(mSourceUrl);
		}
	}
}
