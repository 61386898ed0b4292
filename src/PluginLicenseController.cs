/*
 * Manages the license lifecycle of one plugin: activation through a shared UI controller, checking
 * a stored license key and activation code online or offline, a time-limited trial tracked in the
 * current user's registry, and floating-license sessions held against the activation server. State
 * is kept in three places that the methods keep in step: a LicenseDataFile on disk, a per-product
 * "License" registry key, and trial values in a fixed current-user registry key. CheckLicense is
 * the usual entry point; it tries the stored activation first and falls back to the trial. For
 * floating keys, RequestSession then gets a server session. FloatingSession objects are tracked
 * process-wide so they can all be released together, and anything left behind can be cleaned up by
 * a later process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.ActivationCommonKit;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>PluginLicenseController class used by plugins.</summary>
	/// <remarks>
	/// <para>This class contains the logic used when controlling and managing the special licenses for plugins.</para>
	/// <para>The primary methods that will be used are <see cref="ActivatePlugin(string)"/> and <see cref="CheckLicense"/>.</para>
	/// <para>This class does not contain the UI. The UI is provided by <see cref="UIController">UIController</see> (outside this file).</para>
	/// </remarks>
	public class PluginLicenseController : Controller, TELTATRO.CommonInterfacesKit.IPluginLicenseController, TELTATRO.CoreKit.ILicenseErrorDetailsProvider, ITrialDaysLeftController
	{
		#region member variables

		/// <summary>
		/// Base addresses of the pages opened by PurchaseLicenseKey. The matching public properties
		/// return them with a query string appended, and their setters replace the base address
		/// without the query.
		/// </summary>
		private string mPurchaseProductPage = "https://activation.vendor.example/websiteintegration/purchase";
		private string mPurchaseProductPromotionPage = "https://activation.vendor.example/websiteintegration/purchase";
		private string mMaintenanceRenewalPage = "https://activation.vendor.example/websiteintegration/maintenancerenewal";
		private string mMaintenanceExpiredPage = "https://activation.vendor.example/websiteintegration/maintenanceexpired";
		private string mNoMaintenancePage = "https://activation.vendor.example/websiteintegration/nomaintenance";
		private string mSubscriptionRenewalPage = "https://activation.vendor.example/websiteintegration/subscriptionrenewal";
		private string mSubscriptionExpiredPage = "https://activation.vendor.example/websiteintegration/subscriptionexpired";
		private string mEvaluationExpiredPage = "https://activation.vendor.example/websiteintegration/evaluationexpired";
		private string mEvaluationExpiringPage = "https://activation.vendor.example/websiteintegration/evaluationexpiring";
		private string mProductVersionsPage = "https://activation.vendor.example/websiteintegration/versions";

		/// <summary>
		/// Created lazily by ServiceClient on first use and reused afterwards.
		/// </summary>
		private ActivationClient mServiceClient;
		/// <summary>
		/// Holds the license key, activation XML, user details, trial extension and offline-session
		/// state. It is loaded from mDataFilePath in Initialize and written back by SaveDataFile.
		/// </summary>
		private LicenseDataFile mDataFile;
		/// <summary>
		/// Also passed to FloatingSessionRecord, so session records are found relative to this data
		/// file.
		/// </summary>
		private Url mDataFilePath;
		/// <summary>
		/// Used both to verify activation codes and, through the hash of its XML text, to name the
		/// trial registry values.
		/// </summary>
		private Url PublicKey;
		/// <summary>
		/// Child key "License" of mUserParentRegistry. It stores the key, names, email and in-trial
		/// flag under value names suffixed with KeyVersion.
		/// </summary>
		private Registry mUserLicenseRegistry;
		private Registry mUserParentRegistry;
		/// <summary>
		/// Shared by every controller in the process. Each access locks on the list itself, because
		/// sessions add themselves in their constructor and remove themselves in Dispose.
		/// </summary>
		private static readonly List<FloatingSession> smHeldSessions = new List<FloatingSession>();
		/// <summary>
		/// Upper bound that TrySendRelease waits for a release reply, so disposing sessions or
		/// clearing orphans cannot block without limit on the server.
		/// </summary>
		private static readonly TimeSpan smReleaseTimeout = TimeSpan.FromSeconds(10);
		#endregion

		#region properties

		/// <summary>
		/// Gets the machine fingerprint for the username/computername combination.
		/// </summary>
		public static string MachineFingerprint => LicenseController.MachineFingerprint;

		/// <summary>
		/// Static, so every controller shares one UI. ActivatePlugin returns false without doing
		/// anything while this is null.
		/// </summary>
		public static TELTATRO.CoreKit.ILicenseUIController UIController { get; set; }

		private string RegistryRoot { get; set; }

		private string Product { get; set; }

		public string ProgramTitle { get; set; }

		public string ConsoleSafeProgramTitle => GlobalVariables.ToConsoleSafeText(ProgramTitle);

		/// <summary>Gets the product code for this plugin.</summary>
		public string ProductCode { get; internal set; }

		private string Company { get; set; }

		/// <summary>
		/// A system clock earlier than this date ends the trial in InitTrialKeyValues.
		/// </summary>
		private DateTime ApplicationRelease { get; set; }

		private string KeyVersion { get; set; }

		/// <summary>
		/// Added to the public-key hash when naming the trial registry values, so a different value
		/// reads and writes a separate trial.
		/// </summary>
		private int TrialVersion { get; set; }

		/// <summary>
		/// Gets the trial length.<br />
		/// The trial length is the number of days in a trial.
		/// </summary>
		public int TrialLength { get; set; }


		/// <summary>
		/// Gets the number of days left in an evaluation of this application.<br />
		/// If the evaluation has already expired, then this value is -1.
		/// </summary>
		public int TrialDaysLeft { get; set; }

		/// <summary>
		/// Gets the <see cref="LicenseDataFile">application data</see>.<br />
		/// This information is not included as part of the application license and is not good for
		/// verification purposes.
		/// </summary>
		public LicenseDataFile DataFile => mDataFile;

		/// <summary>Gets or sets the last date that the application was activated.</summary>
		public DateTime? LastActivation
		{
			// Stored in the data file; ShouldContactActivationServer compares it with today to
			// decide whether to ask the server.
			get => mDataFile.LastActivation;
			set => mDataFile.LastActivation = value;
		}

		/// <summary>Gets the current user first name being used to protect the license.</summary>
		public string FirstName
		{
			get
			{
				if (mDataFile == null)
				{
					return string.Empty;
				}
				else
				{
					return mDataFile.FirstName;
				}
			}
		}

		/// <summary>Gets the current user last name being used to protect the license.</summary>
		public string LastName
		{
			get
			{
				if (mDataFile == null)
				{
					return string.Empty;
				}
				else
				{
					return mDataFile.LastName;
				}
			}
		}

		/// <summary>Gets the current user email value being used to protect the license.</summary>
		public string EmailAddress
		{
			get
			{
				if (mDataFile == null)
				{
					return string.Empty;
				}
				else
				{
					return mDataFile.EmailAddress;
				}
			}
		}

		/// <summary>Gets the license key value.</summary>
		public string LicenseKeyValue { get; private set; }

		/// <summary>Gets true if the license is activated.</summary>
		public bool IsActivated { get; private set; }

		public bool InTrial { get; set; }

		/// <summary>Gets the version.</summary>
		public Version Version { get; private set; }

		public bool WasInTrial { get; private set; }

		/// <summary>
		/// Registry value names carry KeyVersion so that different key versions do not collide; for
		/// example, KeyVersion "2" gives "InTrial2" and "LicenseKey2".
		/// </summary>
		public string InTrialString => $"InTrial{KeyVersion}";

		public string LicenseKeyName => $"LicenseKey{KeyVersion}";

		public DateTime ProductExpiration
		{
			get
			{
				// DateTime.MaxValue stands for "no expiry" when the data file holds no
				// subscription date. VerifyOffline treats that value as a failed time-limited
				// activation.
				var retValue = DateTime.MaxValue;

				if (mDataFile.SubscriptionCodeDate.HasValue)
				{
					retValue = mDataFile.SubscriptionCodeDate.Value;
				}

				return retValue;
			}
		}

		public DateTime? MaintenanceExpiration
		{
			get
			{
				if (mDataFile == null)
				{
					return null;
				}
				else if (mDataFile.MaintenanceExpirationDate.HasValue)
				{
					return mDataFile.MaintenanceExpirationDate.Value;
				}
				else
				{
					return null;
				}
			}
		}

		// key values
		public string RegistryEmailAddress => $"EmailAddress{KeyVersion}";

		public string RegistryFirstName => $"FirstName{KeyVersion}";

		public string RegistryLastName => $"LastName{KeyVersion}";

		public string RegistryProductKey => $"ProductKey{KeyVersion}";

		public string RegistryActivationMethod => $"ActivationMethod{KeyVersion}";

		/// <summary>Gets the ActivationClient.</summary>
		public ActivationClient ServiceClient
		{
			get
			{
				// The first call builds a client from the proxy settings given by
				// ProxyDataProvider. Later calls return the same instance.
				if (mServiceClient != null)
				{
					return mServiceClient;
				}

				var proxyProvider = new ProxyDataProvider();
				var proxyService = proxyProvider.GetProxy();
				mServiceClient = ActivationClientFactory.CreateClient(proxyService);
				return mServiceClient;
			}
		}

		public Registry UserLicenseRegistry => mUserLicenseRegistry;

		public string PurchaseProductPage
		{
			get => AppendQueryStringToUrl(mPurchaseProductPage);
			set => mPurchaseProductPage = value;
		}

		public string PurchaseProductPromotionPage
		{
			get => AppendQueryStringToUrl(mPurchaseProductPromotionPage);
			set => mPurchaseProductPromotionPage = value;
		}

		public string MaintenanceRenewalPage
		{
			get => AppendQueryStringToUrl(mMaintenanceRenewalPage);
			set => mMaintenanceRenewalPage = value;
		}

		public string MaintenanceExpiredPage
		{
			get => AppendQueryStringToUrl(mMaintenanceExpiredPage);
			set => mMaintenanceExpiredPage = value;
		}

		public string NoMaintenancePage
		{
			get => AppendQueryStringToUrl(mNoMaintenancePage);
			set => mNoMaintenancePage = value;
		}

		public string SubscriptionRenewalPage
		{
			get => AppendQueryStringToUrl(mSubscriptionRenewalPage);
			set => mSubscriptionRenewalPage = value;
		}

		public string SubscriptionExpiredPage
		{
			get => AppendQueryStringToUrl(mSubscriptionExpiredPage);
			set => mSubscriptionExpiredPage = value;
		}

		public string EvaluationExpiredPage
		{
			get => AppendQueryStringToUrl(mEvaluationExpiredPage);
			set => mEvaluationExpiredPage = value;
		}

		public string EvaluationExpiringPage
		{
			get => AppendQueryStringToUrl(mEvaluationExpiringPage);
			set => mEvaluationExpiringPage = value;
		}

		public string ProductVersionsPage
		{
			get => AppendVersionQueryStringToUrl(mProductVersionsPage);
			set => mProductVersionsPage = value;
		}


		/// <summary>Gets the type of expiration used by the activated product.</summary>
		/// <returns>
		/// <para><see cref="F:TELTATRO.LicensingKit.ExpirationType.None">ExpirationType.None</see> if no expiration.</para>
		/// <para>If <see cref="P:TELTATRO.LicensingKit.LicenseController.InTrial">InTrial</see> returns
		/// <see cref="F:TELTATRO.LicensingKit.ExpirationType.Trial">ExpirationType.Trial</see>.</para>
		/// <para>If <see cref="M:TELTATRO.LicensingKit.LicenseController.IsEvaluationKey">IsEvaluationKey</see> returns
		/// <see cref="F:TELTATRO.LicensingKit.ExpirationType.Evaluation">ExpirationType.Evaluation</see>.</para>
		/// <para>If <see cref="M:TELTATRO.LicensingKit.LicenseController.IsSubscriptionKey">IsSubscriptionKey</see> returns
		/// <see cref="F:TELTATRO.LicensingKit.ExpirationType.Subscription">ExpirationType.Subscription</see>.</para>
		/// <para>If <see cref="M:TELTATRO.LicensingKit.LicenseController.DoesKeyRequireMaintenance">DoesKeyRequireMaintenance</see>
		/// returns <see cref="F:TELTATRO.LicensingKit.ExpirationType.Maintenance">ExpirationType.Maintenance</see>.</para>
		/// </returns>
		public ExpirationType ExpirationType
		{
			get
			{
				// Checked in priority order. A running trial reports Trial even if a key is
				// stored, and a key counts as Evaluation before Subscription before Maintenance.
				// The evaluation and subscription tests also require a valid key checksum.
				if (InTrial)
				{
					return ExpirationType.Trial;
				}

				if (IsEvaluationKey())
				{
					return ExpirationType.Evaluation;
				}
				else if (IsSubscriptionKey())
				{
					return ExpirationType.Subscription;
				}
				else if (DoesKeyRequireMaintenance())
				{
					return ExpirationType.Maintenance;
				}

				return ExpirationType.None;
			}
		}


		/// <summary>Gets the "Expiring" UI for Maintenance or Subscription or Evaluation.</summary>
		public DateTime? ExpirationUI
		{
			get
			{
				// Evaluation and subscription keys both report ProductExpiration, which is
				// DateTime.MaxValue when no subscription date is stored. Trial and None give null.
				switch (ExpirationType)
				{
					case ExpirationType.Evaluation:
					case ExpirationType.Subscription:
						return ProductExpiration;
					case ExpirationType.Maintenance:
						return this.MaintenanceExpiration;
					default:
						return null;
				}
			}
		}

		public string TrialLimitations { get; set; }

		public bool WasTrialInitialized => WasTrialStartDateSet();

		/// <summary>
		/// True only when both a license key and an activation code are stored, the same condition
		/// CheckLicense uses before trying validation.
		/// </summary>
		public bool HasStoredActivation => mDataFile != null && !string.IsNullOrEmpty(mDataFile.LicenseKey) && !string.IsNullOrEmpty(mDataFile.ActivationCode);

		public Url WizardResourcePath { get; internal set; }

		#endregion

		#region constructors

		/// <summary>
		/// Uses a release date of DateTime.MinValue, which never triggers the clock check in
		/// InitTrialKeyValues, along with trial version 1 and a 45-day trial.
		/// </summary>
		public PluginLicenseController(Url publicKey, Version version, string regroot, string product, string productTitle, string productCode,
								 string company, string keyVersion)
								 : this(publicKey, version, regroot, product, productTitle, productCode, company, keyVersion,
								 DateTime.MinValue, 1, 45, null)
		{
		}

		public PluginLicenseController(Url publicKey, Version version, string regroot, string product, string productTitle, string productCode,
														string company, string keyVersion, DateTime releaseDate, int trialVersion, int trialLength,
														Url wizardResourcePath = null)
		{
			this.Initialize(publicKey, version, regroot, product, productTitle, productCode, company, keyVersion, releaseDate, trialVersion, trialLength, wizardResourcePath);
		}

		public PluginLicenseController(TorbeTraPluginConfiguration pluginConfiguration)
		{
			// In this constructor the public key always comes from this resource path, not from
			// the configuration.
			var key = new Url("resources:Activation/Public.xml", UrlParseOptions.None, UriKind.RelativeOrAbsolute);
			// A trial version from the shared application's product configuration takes
			// precedence. The plugin's own value is used only when that chain yields null.
			var trialVersion = Application.Shared?.ProductConfiguration?.ProductTrialVersion ?? pluginConfiguration.TrialVersion;
			this.Initialize(key, pluginConfiguration.Version, pluginConfiguration.RegistryRoot, pluginConfiguration.Product, pluginConfiguration.ProductTitle, pluginConfiguration.ProductCode,
				pluginConfiguration.Company, pluginConfiguration.KeyVersion, pluginConfiguration.ReleaseDate, trialVersion, pluginConfiguration.TrialLength,
				pluginConfiguration.WizardResourceFile);

			// Set after Initialize, since Initialize takes no trial limitations.
			this.TrialLimitations = pluginConfiguration.TrialLimitations;
		}

		~PluginLicenseController()
		{
		}

		private void Initialize(Url publicKey, Version version, string regroot, string product, string productTitle, string productCode,
								 string company, string keyVersion, DateTime releaseDate, int trialVersion, int trialLength,
								 Url wizardResourcePath)
		{
			this.PublicKey = publicKey;
			this.Version = version;

			this.RegistryRoot = regroot;
			this.Product = product;
			this.ProgramTitle = productTitle;
			this.ProductCode = productCode;
			this.Company = company;

			this.ApplicationRelease = releaseDate;
			this.KeyVersion = keyVersion;

			this.TrialVersion = trialVersion;
			this.TrialLength = trialLength;

			// Without a registry root, the License subkey sits under Registry.Shared instead of an
			// application-specific registry.
			if (regroot != null)
			{
				this.mUserParentRegistry = Registry.CreateApplicationRegistry(regroot);
			}
			else
			{
				this.mUserParentRegistry = Registry.Shared;
			}
			this.mUserLicenseRegistry = new Registry(this.mUserParentRegistry, "License");

			// The file name is built from the product title, so controllers with the same title
			// read and write the same data file.
			this.mDataFilePath = new Url($"common:{productTitle}.mcdat", UrlParseOptions.None, UriKind.RelativeOrAbsolute);
			this.mDataFile = new LicenseDataFile(this.mDataFilePath);

			this.WizardResourcePath = wizardResourcePath;
		}
		#endregion

		#region license methods

		/// <summary>
		/// Used to start the licensing activation process for plugins.<br />
		/// The UI's <see cref="UIController">UIController</see> will be used to bring up the activation UI for the plugin.
		/// </summary>
		/// <param name="trialLimitations">
		/// The optional "trialLimitations" string is a prepended message that appears in the header when the product is
		/// activated by a license in trial mode.
		/// </param>
		public bool ActivatePlugin(string trialLimitations)
		{
			// This return comes before the try block, so the finally block that saves state does
			// not run in this case.
			if (UIController == null)
			{
				return false;
			}

			// Null keeps the current TrialLimitations; an empty string replaces them.
			if (trialLimitations != null)
			{
				this.TrialLimitations = trialLimitations;
			}

			try
			{
				//if the RunDialog returns false, the activation has been canceled and LicenseController returns false.
				if (!UIController.RunDialog(this))
				{
					return false;
				}

				//if InTrial, then there is no licensing info to store except the InTrial key state
				if (this.InTrial == true)
				{
					// Only clears the key in memory; the finally block saves the data file and
					// copies the key to the registry.
					this.mDataFile.LicenseKey = string.Empty;
					return true;
				}

				// When the dialog completes outside a trial, the return value is false; whether a
				// key got activated is left in IsActivated.
				return false;
			}
			finally
			{
				// Runs on every exit from the try block, including the cancel path. It stamps
				// LastRunDate for subscription and evaluation keys, saves the data file, and
				// copies the key into the registry only when it differs.
				if (this.IsActivated)
				{
					if (LicenseKey.IsSubscriptionKey(this.mDataFile.LicenseKey) || LicenseKey.IsEvaluationKey(this.mDataFile.LicenseKey))
					{
						this.mDataFile.LastRunDate = DateTime.Now.Date;
					}
				}

				this.SaveDataFile();

				if (this.mDataFile.LicenseKey != this.mUserLicenseRegistry.GetAttributeString(this.LicenseKeyName))
				{
					this.mUserLicenseRegistry.Set(this.LicenseKeyName, this.mDataFile.LicenseKey);
				}

				// The in-trial flag is written only when it is not already true, and it is never
				// cleared here.
				if (this.InTrial && !this.mUserLicenseRegistry.GetBool(this.InTrialString, false))	//we need this as a "here you go" variable in HKCU
				{
					this.mUserLicenseRegistry.Set(this.InTrialString, this.InTrial);
				}
			}
		}

		public bool ApplyActivation(string licenseKey, string emailAddress, string firstName, string lastName, TELTATRO.ActivationCommonKit.AppActivation activationStatus)
		{
			// The activation XML is checked against this machine's fingerprint and the plugin
			// version before anything is stored, so a failure leaves the data file and registry
			// untouched. The check also sets IsActivated.
			if (activationStatus == null || !this.VerifyActivationCode(activationStatus.ActivationCode, licenseKey, MachineFingerprint, emailAddress, this.ProductCode, this.Version.Major, this.Version.Minor))
			{
				return false;
			}

			this.mDataFile.LicenseKey = licenseKey;
			this.mDataFile.EmailAddress = emailAddress;
			this.mDataFile.FirstName = firstName;
			this.mDataFile.LastName = lastName;
			this.mDataFile.ActivationCodeXml = activationStatus.ActivationCode;
			// Server-supplied limits overwrite stored values only when present, so a null from the
			// server keeps the earlier setting.
			if (activationStatus.WarnSubscriptionDaysLeft != null)
			{
				this.mDataFile.WarnSubscriptionDaysLeft = activationStatus.WarnSubscriptionDaysLeft;
			}
			if (activationStatus.EvaluationOnlineActivationChecks != null)
			{
				this.mDataFile.EvaluationOnlineActivationChecks = activationStatus.EvaluationOnlineActivationChecks;
				// Each new set of evaluation check limits restarts the count at 1.
				this.mDataFile.EvaluationOnlineActivationCount = 1;

			}

			this.mDataFile.ActivationDate = DateTime.Now;

			// Only time-limited keys record LastRunDate, which CheckLastRunDate compares with
			// today to detect a clock set backwards.
			if (LicenseKey.IsSubscriptionKey(licenseKey) || LicenseKey.IsEvaluationKey(licenseKey))
			{
				this.mDataFile.LastRunDate = DateTime.Now.Date;
			}

			// The file is saved before the registry is updated and before IsActivated becomes
			// true.
			this.SaveDataFile();

			this.mUserLicenseRegistry.Set(this.LicenseKeyName, licenseKey);
			this.mUserLicenseRegistry.Set(this.RegistryEmailAddress, emailAddress);
			this.mUserLicenseRegistry.Set(this.RegistryFirstName, firstName);
			this.mUserLicenseRegistry.Set(this.RegistryLastName, lastName);
			this.mUserLicenseRegistry.Set(this.InTrialString, false);

			this.InTrial = false;
			this.IsActivated = true;
			return true;
		}

		/// <summary>
		/// Used to remove the activation for this plugin.
		/// </summary>
		public bool Deactivate(IUserAssistant ua)
		{
			// A "No" answer leaves the activation in place and returns false without contacting
			// the server.
			if (ua.ConfirmYesNo(S.Get(411, "Do you wish to clear the plugin activation for this machine?")) == false)
			{
				return false;
			}

			return this.ReleaseActivation();
		}

		public bool ReleaseActivation()
		{
			bool status;
			string licenseKey;
			try
			{
				// The server call runs on a pool thread and is waited on synchronously. If it
				// throws, the task faults, and Wait surfaces an AggregateException that is caught
				// below.
				licenseKey = this.mDataFile.LicenseKey;
				status = false;
				Task.Run(() =>
				{
					status = this.ServiceClient.ReleaseProductActivation(licenseKey, this.ProductCode, MachineFingerprint, NetworkHelpers.GetNetworkDomainName(), this.Version.Major, this.Version.Minor).Result;
				}).Wait();
				return status;
			}
			catch (Exception e)
			{
				// With no ExecContext, the exception is dropped and false is returned.
				if (this.ExecContext != null)
				{
					this.ExecContext.LastException = e;
				}

				return false;
			}
			finally
			{
				// Runs whatever the server answered: the local data file is deleted and the plugin
				// counts as not activated, even when the server release failed or threw.
				this.mDataFile.Delete();
				this.IsActivated = false;
			}
		}

		/// <summary>Check the validity of the license.</summary>
		public bool CheckLicense()
		{
			// Read before InTrial is reset, so a trial continues only if an earlier run recorded
			// one; on its own this method never starts a trial.
			this.WasInTrial = this.mUserLicenseRegistry.GetBool(this.InTrialString, false);
			this.InTrial = false;
			this.IsActivated = false;

			// user key used to check
			string licenseKey = this.mDataFile.LicenseKey;
			string activationCode = this.mDataFile.ActivationCode;
			var hadKey = !string.IsNullOrEmpty(licenseKey) && !string.IsNullOrEmpty(activationCode);

			if (hadKey)
			{
				// A valid stored activation ends the check at once, without reading or updating
				// any trial values.
				this.IsActivated = this.ValidateKeyActivation(licenseKey, this.Version.ToString());
				if (this.IsActivated)
				{
					return true;
				}
			}

			// A stored trial extension replaces the configured length. For example, TrialLength 45
			// with an extension of 10 counts days against 10.
			var trialLength = this.TrialLength;
			if (mDataFile != null)
			{
				if (mDataFile.TrialExtensionLength != null)
				{
					trialLength = mDataFile.TrialExtensionLength.Value;
				}
			}

			try
			{
				// InitTrialKeyValues throws LicensingException the first time it detects the clock
				// set back. That run fails, and later runs see the trial as ended.
				this.InitTrialKeyValues(trialLength);
			}
			catch (LicensingException)
			{
				return false;
			}

			// A stored key that failed validation does not fall back to the trial, even with days
			// left, although the trial registry values were still updated above.
			if (hadKey)
			{
				return false;
			}

			// Staying in trial needs at least one day left. TrialDaysLeft 0 ends the trial here,
			// although InitTrialKeyValues marks a trial ended only below zero.
			if (this.WasInTrial == true)
			{
				this.InTrial = this.TrialDaysLeft > 0;
			}

			// Saved so that the next run's WasInTrial reflects this result; a trial that has just
			// run out writes false.
			this.mUserLicenseRegistry.Set(this.InTrialString, this.InTrial);
			this.SaveDataFile();
			return this.IsActivated || this.InTrial;
		}

		/// <summary>
		/// Floating keys other than enterprise floating keys. ValidateKeyActivation rejects these
		/// outright.
		/// </summary>
		public static bool IsUnsupportedFloatingKey(LicenseType licenseType) =>
			LicenseKey.IsFloatingKey(licenseType) && !LicenseKey.IsEnterpriseFloating(licenseType);

		public IDisposable RequestSession(Action sessionTimedOut)
		{
			var key = this.mDataFile.LicenseKey;
			// A missing or non-floating key needs no session, and null is returned.
			if (string.IsNullOrEmpty(key) || !LicenseKey.IsFloatingKey(key))
			{
				return null;
			}

			// Runs first, so sessions left by an earlier process are released before this process
			// takes a new one.
			this.ReleaseOrphanedSessions(key);

			// No connection or a failed call switches to the offline period, which throws if it
			// cannot be started.
			if (!this.TrySendSessionRequest(key, out var response))
			{
				return this.UseOfflineSession();
			}

			// On InvalidKey the activation is validated again with forceOnline, which skips the
			// one-day cache, and the request is retried once. If that validation fails, the
			// InvalidKey response falls through to the error below. If the retry cannot be sent,
			// the offline period is used.
			if (response?.Code == SessionRequestCode.InvalidKey &&
				this.ValidateActivation(key, LicenseKey.GetLicenseType(key), this.Version.ToString(), true) &&
				!this.TrySendSessionRequest(key, out response))
			{
				return this.UseOfflineSession();
			}

			// A null response, meaning the call completed with no body, also ends here and is
			// reported with the message for the default code.
			if (response?.Code != SessionRequestCode.Success)
			{
				throw new LicensingException(this.FormatSessionError(LicenseController.GetSessionRequestErrorMessage(response?.Code ?? default)));
			}

			var session = new FloatingSession(this, key, response, sessionTimedOut);

			try
			{
				// A live session ends any offline period: both offline markers are cleared and
				// saved. Failures are swallowed because the session is already held.
				this.UpdateOfflinePeriod(dataFile =>
				{
					if (dataFile.OfflineFloatingSessionStart != null)
					{
						dataFile.OfflineFloatingSessionStart = null;
					}

					if (dataFile.IsOfflineFloatingSessionExpired)
					{
						dataFile.IsOfflineFloatingSessionExpired = false;
					}

					return true;
				});
			}
			catch (Exception)
			{
			}

			return session;
		}

		/// <summary>
		/// Releases every session that this process is currently holding.
		/// </summary>
		public static void ReleaseHeldSessions()
		{
			// The list is copied under the lock and the sessions are disposed outside it, because
			// each Dispose takes the same lock to remove itself.
			FloatingSession[] sessions;
			lock (smHeldSessions)
			{
				sessions = smHeldSessions.ToArray();
			}
			foreach (var session in sessions)
			{
				session.Dispose();
			}
		}

		/// <summary>
		/// Releases the server-side session of any previous process that ended without
		/// releasing it (for example, a crashed or force-killed process).
		/// </summary>
		private void ReleaseOrphanedSessions(string key)
		{
			// Best effort: any error stops the cleanup, and the remaining records are left for a
			// later call.
			try
			{
				var records = FloatingSessionRecord.FindOrphaned(this.mDataFilePath);
				if (records.Count == 0)
				{
					return;
				}

				var onServer = this.ServiceClient.Path;
				var connected = GlobalVariables.OperatingSystem.IsConnectedToInternet();
				foreach (var record in records)
				{
					// Records from a different activation server cannot be released through this
					// client, so they are discarded. Records for this server are deleted only
					// after a confirmed release, so a failed release is retried later.
					if (!string.Equals(record.ServerPath, onServer, StringComparison.OrdinalIgnoreCase))
					{
						record.Delete();
					}
					else if (connected && this.TrySendRelease(key, record.MajorVersion, record.MinorVersion, record.SessionID))
					{
						record.Delete();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private bool TrySendRelease(string key, int majorVersion, int minorVersion, int sessionID)
		{
			try
			{
				var task = Task.Run(() =>
					this.ServiceClient.ReleaseSession(key, this.ProductCode, majorVersion,
						minorVersion, MachineFingerprint, sessionID));
				// Returns false on a timeout after smReleaseTimeout as well as on a false reply. A
				// timed-out task is not cancelled and keeps running in the background.
				return task.Wait(smReleaseTimeout) && task.Result;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool TrySendSessionRequest(string key, out SessionResponse response)
		{
			response = null;

			// Being offline is reported as a failed send, which RequestSession treats as a reason
			// to use the offline period.
			if (!GlobalVariables.OperatingSystem.IsConnectedToInternet())
			{
				return false;
			}

			SessionResponse result = null;
			try
			{
				Task.Run(() =>
				{
					result = this.ServiceClient.RequestSession(key, this.ProductCode,
						this.Version.Major, this.Version.Minor, MachineFingerprint).Result;
				}).Wait();
			}
			catch (Exception)
			{
				return false;
			}

			// True means the call completed. The response may still be null or carry an error
			// code, which RequestSession checks.
			response = result;
			return true;
		}

		private IDisposable UseOfflineSession()
		{
			// LicenseController.TryStartOfflineFloatingSession decides whether the offline period
			// may start or continue. When it may, no session object is returned.
			if (!this.UpdateOfflinePeriod(LicenseController.TryStartOfflineFloatingSession))
			{
				throw new LicensingException(this.FormatSessionError(
					S.Get(295, "Your product has been activated with a floating key. You must have an active Internet connection in order to run your product.")));
			}

			return null;
		}

		/// <summary>
		/// Applies an offline-period update to the freshest copy of the data file, saving it
		/// only when the update changed something, and copies the result back to this
		/// instance's data file.
		/// </summary>
		private bool UpdateOfflinePeriod(Func<LicenseDataFile, bool> update)
		{
			// A fresh load picks up changes saved by another process. If the file on disk belongs
			// to a different key, the update goes only to the in-memory data file and nothing is
			// saved.
			var dataFile = new LicenseDataFile(this.mDataFilePath);
			if (dataFile.LicenseKey != this.mDataFile.LicenseKey)
			{
				dataFile.Dispose();
				return update(this.mDataFile);
			}

			var oldValue = dataFile.OfflineFloatingSessionStart;
			var oldExpired = dataFile.IsOfflineFloatingSessionExpired;

			var result = update(dataFile);

			// Saving only on change keeps calls that alter nothing from rewriting the file.
			if (dataFile.OfflineFloatingSessionStart != oldValue ||
				dataFile.IsOfflineFloatingSessionExpired != oldExpired)
			{
				SaveWithRetries(dataFile);
			}

			// Copies the new offline state back, so that later reads and saves through mDataFile
			// see the same values.
			if (this.mDataFile.OfflineFloatingSessionStart != dataFile.OfflineFloatingSessionStart)
			{
				this.mDataFile.OfflineFloatingSessionStart = dataFile.OfflineFloatingSessionStart;
			}

			if (this.mDataFile.IsOfflineFloatingSessionExpired != dataFile.IsOfflineFloatingSessionExpired)
			{
				this.mDataFile.IsOfflineFloatingSessionExpired = dataFile.IsOfflineFloatingSessionExpired;
			}

			return result;
		}

		/// <summary>
		/// Retries on IOException up to ten times, 100 ms apart, which is about a second in total.
		/// The eleventh failure propagates to the caller.
		/// </summary>
		private static void SaveWithRetries(LicenseDataFile dataFile)
		{
			var attempt = 0;
			while (true)
			{
				try
				{
					dataFile.Save();
					return;
				}
				catch (IOException) when (attempt < 10)
				{
					Thread.Sleep(100);
				}
				attempt++;
			}
		}

		/// <summary>
		/// For example, title "App" and message "M" give "App: M", with the title made console-safe
		/// first.
		/// </summary>
		private string FormatSessionError(string message) => $"{this.ConsoleSafeProgramTitle}: {message}";

		private bool ValidateKeyActivation(string key, string version)
		{
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			// Unknown key types and unsupported floating types are rejected without any server or
			// offline check.
			var licType = LicenseKey.GetLicenseType(key);
			if (licType == LicenseType.Unknown || IsUnsupportedFloatingKey(licType))
			{
				return false;
			}

			return this.ValidateActivation(key, licType, version);
		}

		// Checks the activation of the user key versus the stored values
		//
		// If all else fails we revert to an offline activation check
		private bool ValidateActivation(string key, LicenseType licType, string versionString, bool forceOnline = false)
		{
			var userFirstName = this.mDataFile.FirstName;
			var userLastName = this.mDataFile.LastName;
			var email = this.mDataFile.EmailAddress;
			var machineName = Environment.MachineName;
			var machineID = LicenseController.MachineFingerprint;
			var machineDomain = NetworkHelpers.GetNetworkDomainName();
			var ipAddress = NetworkHelpers.GetIPAddress();
			var version = new UpdateVersion(versionString);
			TELTATRO.ActivationCommonKit.AppActivation activationStatus = null;

			// Here testOffline means "ask the server". It becomes false only when an activation
			// code is stored, the caller did not force online, and the last activation is less
			// than a calendar day old.
			var testOffline = true;
			//if there is an activation code, then we will try this first
			if (!string.IsNullOrEmpty(this.mDataFile.ActivationCode) && !forceOnline)
			{
				if (!this.ShouldContactActivationServer(licType))
				{
					testOffline = false;
				}
			}

			// The server call is waited on synchronously. Any exception becomes a null status,
			// which falls back to the offline check just as having no connection does.
			if (testOffline && GlobalVariables.OperatingSystem.IsConnectedToInternet())
			{
				Task.Run(() =>
				{
					try
					{
						activationStatus = this.ServiceClient.ValidateActivation(key, this.ProductCode, version, machineID, machineName, machineDomain, email, userFirstName, userLastName, ipAddress).Result;
					}
					catch (Exception)
					{
						activationStatus = null;
					}
				}).Wait();
			}

			// Null means no answer at all. A server answer other than ActivationComplete returns
			// false without trying the stored code.
			if (activationStatus == null)
			{
				return this.VerifyOffline(key, email, machineID, this.ProductCode, version.Major, version.Minor);
			}
			else
			{
				if (activationStatus.Status == ActivationStatusCode.StatusActivationComplete)
				{
					// The fresh activation code and LastActivation are stored only in memory; they
					// reach disk only when a later call saves the data file.
					this.ProcessValidActivation(LicenseKey.GetLicenseType(key), activationStatus);
					return true;
				}

				return false;
			}
		}

		private bool ShouldContactActivationServer(LicenseType licenseType)
		{
			// Compares calendar dates, not times. Last activated yesterday at 23:59 and checked
			// today at 00:01 gives 24 hours, so the server is contacted. A missing LastActivation
			// always contacts it.
			var lastChecked = DateTime.MaxValue;
			if (this.LastActivation != null)
			{
				lastChecked = (DateTime)this.LastActivation;
			}

			if (lastChecked != DateTime.MaxValue)
			{
				var timeSpan = DateTime.Now.Date.Subtract(lastChecked.Date);
				return timeSpan.TotalHours >= 24;
			}

			return true;
		}

		private bool VerifyOffline(string licenseKey, string email, string machineID, string productCode, int majorVersion, int minorVersion, bool showDialog = true)
		{
			// Without a stored code nothing is verified, and the stored data stays as it is.
			var storedActivationCode = this.mDataFile.ActivationCode;
			if (string.IsNullOrEmpty(storedActivationCode))
			{
				return false;
			}

			var subCodeDate = this.mDataFile.SubscriptionCodeDate;
			// Verification also sets IsActivated. A code that no longer matches this key, machine,
			// email or version clears the stored activation.
			var verified = this.VerifyActivationCode(storedActivationCode, licenseKey, machineID, email, productCode, majorVersion, minorVersion, this.MaintenanceExpiration, subCodeDate);
			if (!verified)
			{
				this.ResetStoredActivationData();
				return false;
			}

			// Time-limited keys also need an expiry date of today or later. With expiry today the
			// difference is 0 days and the result is true. With expiry yesterday it is -1, so the
			// stored activation is cleared and false is returned. A missing subscription date
			// (MaxValue) also clears it and fails.
			if (LicenseKey.IsSubscriptionKey(licenseKey) || LicenseKey.IsEvaluationKey(licenseKey))
			{
				var prodExp = DateTime.MinValue;
				if (verified)
				{
					prodExp = this.ProductExpiration;
					if (prodExp == DateTime.MaxValue || DateTime.Now.Date.Subtract(prodExp.Date).TotalDays > 0)
					{
						this.ResetStoredActivationData();
					}
				}

				if (verified)
				{
					if (prodExp != DateTime.MaxValue)
					{
						var timeSpan = prodExp.Date.Subtract(DateTime.Now.Date);
						return timeSpan.Days >= 0;
					}
				}

				return false;
			}

			return verified;
		}

		public bool VerifyActivationCode(string activationCodeXml, string licenseKey, string machineID, string email, string productCode,
							  int majorVersion, int minorVersion)
		{
			// Extracts the code and its subscription and maintenance expiry dates from the XML
			// using the key and machine ID, then checks them with the overload below.
			var activationCode = ActivationCode.GetActivationCodeFromXml(activationCodeXml, licenseKey, machineID);
			var expireDate = ActivationCode.GetExpireDateFromXml(activationCodeXml, licenseKey, machineID, ActivationCode.SubProperty);
			var mExpire = ActivationCode.GetExpireDateFromXml(activationCodeXml, licenseKey, machineID, ActivationCode.MaintenanceProperty);

			var verified = this.VerifyActivationCode(activationCode, licenseKey, machineID, email, productCode, majorVersion, minorVersion, mExpire, expireDate);
			return verified;
		}

		public bool VerifyActivationCode(
			string activationCode,
			string licenseKey,
			string machineID,
			string email,
			string productCode,
			int majorVersion,
			int minorVersion,
			DateTime? maintenanceExpiration,
			DateTime? expireDate)
		{
			if (string.IsNullOrEmpty(activationCode))
			{
				return false;
			}

			// A key that fails its checksum is rejected before the activation code itself is
			// checked.
			if (!LicenseKey.VerifyLicenseKey(licenseKey))
			{
				return false;
			}

			// Test to see if the activation code is valid based on the data we have
			var result = ActivationCode.IsValidActivationCode(this.PublicKey, activationCode, licenseKey, email, machineID, productCode, majorVersion, minorVersion, maintenanceExpiration, expireDate, ActivationCode.CurrentActivationRequestVersion);
			// Every call records its result in IsActivated, so a failed check of any key also
			// marks the plugin as not activated.
			this.IsActivated = result;
			return result;
		}

		/// <summary>
		/// Computes TrialDaysLeft from a start date stored in the current user's registry and
		/// records values that reveal a clock set backwards. When the trial is over or the clock
		/// check fails, it sets TrialDaysLeft to -1 and clears any trial extension in memory.
		/// </summary>
		private void InitTrialKeyValues(int trialLength)
		{
			// Registry variables used for tracking trials
			var doc = new System.Xml.XmlDocument();
			doc.Load(this.PublicKey.ToFileSystemPath());
			// This is integer addition, not concatenation: a hash of 1000 with TrialVersion 1
			// gives 1001. ClearTrialKeyValues and WasTrialStartDateSet build the same name and
			// must stay identical to this.
			var pubKeyHashUriName = doc.OuterXml.GetHashCode() + this.TrialVersion;
			var productNameId = this.RegistryRoot.GetHashCode();

			var productTrialValue = "Trial_" + pubKeyHashUriName + "_" + productNameId + this.KeyVersion;
			// Trial values live in a fixed key under the current user, apart from the product's
			// License key, so clearing the License key does not reset the trial.
			using (var HKCU = new Registry(Microsoft.Win32.Registry.CurrentUser))
			{
				using (var baseKey = new Registry(HKCU, @"Software/Microsoft/ImageLists"))
				{
					// starting Date
					var initializeDate = productTrialValue + "_StartDate";
					var endedDate = initializeDate + "_Ended";
					var lastDate = initializeDate + "_Last";
					// The first call stores the current time as the start date; later calls read
					// it back.
					var startDate = baseKey.GetString(initializeDate, null);
					if (startDate == null)
					{
						startDate = Value.GetStringValue(DateTime.Now);
						baseKey.Set(initializeDate, startDate);
					}
					var tempStart = Value.GetDateTimeValue(startDate, DateTime.MinValue);
					TimeSpan deltaTime = DateTime.Now - tempStart;
					// Elapsed days are truncated. With a 45-day trial started 10.7 days ago,
					// (int)10.7 = 10, so 35 days are left.
					this.TrialDaysLeft = trialLength - (int)deltaTime.TotalDays;

					// make sure clock hasn't been set backwards
					if (DateTime.Now.CompareTo(this.ApplicationRelease) < 0)
					{
						this.TrialDaysLeft = -1;
						this.mDataFile.TrialExtensionLength = null;
					}
					else if ((tempStart != DateTime.MinValue) && (DateTime.Now.CompareTo(tempStart) < 0))
					{
						this.TrialDaysLeft = -1;
						this.mDataFile.TrialExtensionLength = null;
					}
					else if ((this.TrialDaysLeft > 0) && (baseKey.GetInt(lastDate, Int32.MaxValue) < this.TrialDaysLeft)) // make sure clock hasn't been set back
					{
						// this is the 2nd time in here
						// but first test to see it it's the first time for backward clock
						var clockAlert = baseKey.GetBool(endedDate, false);
						// Days left can only shrink between runs. A count higher than the last
						// stored value (Int32.MaxValue when none exists) means the clock moved
						// back: stored 30 and now 33 ends the trial. The exception is thrown only
						// on the run that first sets the _Ended flag.
						baseKey.Set(endedDate, "true");

						this.TrialDaysLeft = -1;
						this.mDataFile.TrialExtensionLength = null;
						if (!clockAlert)
						{
							throw new LicensingException(S.Get(197, "The system clock has changed since the last check. If this is an error you may request a trial extension by contacting TorbeTra Software."));
						}
					}

					// Recorded on every run, including -1, for the next run's backward-clock test.
					baseKey.Set(lastDate, this.TrialDaysLeft);

					// Once _Ended is set, the trial stays over on every later run even if the
					// clock is corrected; only ClearTrialKeyValues removes the flag.
					if ((this.TrialDaysLeft < 0) || baseKey.GetBool(endedDate, false)) // make sure clock hasn't been set back
					{
						baseKey.Set(endedDate, "true");
						this.TrialDaysLeft = -1;
						this.mDataFile.TrialExtensionLength = null;
					}
				}

				return;
			}
		}

		/// <summary>
		/// Returns true and clears the stored activation when today's date is before the date of
		/// LastRunDate; times of day are ignored. LastRunDate must have a value.
		/// </summary>
		private bool CheckLastRunDate()
		{
			// returns true if the machine time has been set backwards
			var timeSpan = DateTime.Now.Date - this.mDataFile.LastRunDate.Value.Date;
			if (timeSpan.TotalSeconds < 0)
			{
				this.ResetStoredActivationData();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Clears the activation code, LastActivation and the registry copy of the key, but keeps
		/// the key in the data file. Nothing is saved here.
		/// </summary>
		protected virtual void ResetStoredActivationData()
		{
			this.mDataFile.ActivationCodeXml = string.Empty;
			this.LastActivation = null;
			if (this.mUserLicenseRegistry != null)
			{
				this.mUserLicenseRegistry.Set(this.LicenseKeyName, string.Empty);
			}
		}

		/// <summary>
		/// Maps each status code to a message text from S.Get, filling in the program title,
		/// product code, version or domain where the text has placeholders. Any other code gets a
		/// general failure message.
		/// </summary>
		public string GetActivationErrorMessage(ActivationStatusCode activationStatus)
		{
			var message = string.Empty;

			if (activationStatus == ActivationStatusCode.StatusServerError)
			{
				message = string.Format(S.Get(137, "The activation server experienced an error. Please try again."));
			}
			else if (activationStatus == ActivationStatusCode.StatusProductNotAvailable)
			{
				message = string.Format(S.Get(288, "{0} {1} is not available on the activation server."), this.ProductCode, this.Version.Major);
			}
			else if (activationStatus == ActivationStatusCode.StatusIPActivationProhibited)
			{
				message = string.Format(S.Get(139, "Your activation for this product has been disabled. \n\n{0} will now exit"), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusInvalidKey)
			{
				message = string.Format(S.Get(289, "The license key you have entered is invalid.\n\nPlease verify that the license key was entered correctly and that it does not contain any additional characters or spaces."));
			}
			else if (activationStatus == ActivationStatusCode.StatusInvalidProduct)
			{
				message = string.Format(S.Get(141, "The entered license key is not entitled to work with this program: {0}"), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusLicenseDisabled)
			{
				message = S.Get(296, "Your license key has been disabled. Please contact your account administrator or TorbeTra Software for more information.");
			}
			else if (activationStatus == ActivationStatusCode.StatusSubscriptionKeyExpired)
			{
				message = string.Format(S.Get(297, "Your license key subscription for {0} has expired. To renew your subscription, please contact: \nsales@vendor.example"), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusEvaluationKeyExpired)
			{
				message = string.Format(S.Get(298, "Your evaluation license key for {0} has expired. If you need more time to evaluate or if you are ready to purchase, please contact: \nsales@vendor.example"), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusNotActivated)
			{
				message = string.Format(S.Get(145, "This machine has not been activated with the entered license key."));
			}
			else if (activationStatus == ActivationStatusCode.StatusActivationKeyTimeLimit)
			{
				message = string.Format(S.Get(290, "Unable to activate {0}. You have run out of activations for this product. \n\nPlease check with your account administrator to verify the usage for your license."), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusActivationKeyDomainTimeLimit)
			{
				message = string.Format(S.Get(291, "Unable to activate {0}. You have run out of activations for this product on the domain {1} \n\nPlease check with your account administrator to verify the usage for your license."), this.ProgramTitle, NetworkHelpers.GetNetworkDomainName());
			}
			else if (activationStatus == ActivationStatusCode.StatusServerLost)
			{
				message = string.Format(S.Get(292, "Unable to connect to the activation server. \n\nPlease check to see if you have an active network connection and that your firewall software is not blocking this product."));
			}
			else if (activationStatus == ActivationStatusCode.StatusTrialExtensionError)
			{
				message = string.Format(S.Get(293, "Unable to extend your trial. \n\nAn error on the server has prevented the trial extension key from being processed."));
			}
			else if (activationStatus == ActivationStatusCode.StatusTrialExtensionUsed)
			{
				message = string.Format(S.Get(149, "Unable to extend your trial. This key has already extended a trial."));
			}
			else if (activationStatus == ActivationStatusCode.StatusTrialExtensionExpired)
			{
				message = string.Format(S.Get(276, "Unable to extend your trial. The trial extender key has expired."));
			}
			else if (activationStatus == ActivationStatusCode.StatusInvalidMachineID)
			{
				message = string.Format(S.Get(397, "Unable to activate {0}. No machineID was sent by the request."), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusInvalidVersion)
			{
				message = string.Format(S.Get(398, "Unable to activate {0}. {1}.{2} is not available on the server."), this.ProgramTitle, this.Version.Major, this.Version.Minor);
			}
			else if (activationStatus == ActivationStatusCode.StatusBadActivatationCode)
			{
				message = string.Format(S.Get(399, "Unable to activate {0}. The server could not create an activation code."), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusProductNotUnderActiveMaintenance)
			{
				message = string.Format(S.Get(400, "Unable to activate. {0} is not available under your maintenance plan."), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusProductMaintenanceExpired)
			{
				message = string.Format(S.Get(401, "Unable to activate {0} because you do not have a maintenance plan"), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusEvaluationKeyNotValid)
			{
				message = string.Format(S.Get(402, "Unable to activate {0} with an evaluation key. The product was released after the evaluation expired."), this.ProgramTitle);
			}
			else if (activationStatus == ActivationStatusCode.StatusSubscriptionKeyNotValid)
			{
				message = string.Format(S.Get(403, "Unable to activate {0} with a subscription key. The product was released after the subscription expired."), this.ProgramTitle);
			}
			else
			{
				message = S.Get(404, "There was an error activating this product.");
			}

			return message;
		}

		/// <summary>
		/// Used to bring up a UI to purchase more license keys.
		/// </summary>
		/// <param name="messageType">
		/// The type of link to go to.<br />
		/// You may use MessageTypes.BuyProductPage for most situations.
		/// </param>
		public void PurchaseLicenseKey(PurchaseMessageType messageType, string licenseKey = null)
		{
			string purchaseURL = null;
			// A supplied key is placed in the data file only while the URL is built, so the key
			// query parameter carries it. Afterwards the in-memory key is left empty.
			if (!string.IsNullOrEmpty(licenseKey))
			{
				this.DataFile.LicenseKey = licenseKey;
			}

			if (messageType == PurchaseMessageType.BuyProductPage)
			{
				purchaseURL = this.PurchaseProductPage;
			}
			else if (messageType == PurchaseMessageType.BuyProductPromotionPage)
			{
				purchaseURL = this.PurchaseProductPromotionPage;
			}
			else if (messageType == PurchaseMessageType.ProductMaintenanceRenewalPage)
			{
				purchaseURL = this.MaintenanceRenewalPage;
			}
			else if (messageType == PurchaseMessageType.ProductMaintenanceExpiredPage)
			{
				purchaseURL = this.MaintenanceExpiredPage;
			}
			else if (messageType == PurchaseMessageType.ZeroMaintenancePage)
			{
				purchaseURL = this.NoMaintenancePage;
			}
			else if (messageType == PurchaseMessageType.ProductSubscriptionRenewalPage)
			{
				purchaseURL = this.SubscriptionRenewalPage;
			}
			else if (messageType == PurchaseMessageType.ProductSubscriptionExpiredPage)
			{
				purchaseURL = this.SubscriptionExpiredPage;
			}
			else if (messageType == PurchaseMessageType.ProductEvaluationExpiringPage)
			{
				purchaseURL = this.EvaluationExpiringPage;
			}
			else if (messageType == PurchaseMessageType.ProductEvaluationExpiredPage)
			{
				purchaseURL = this.EvaluationExpiredPage;
			}

			if (!string.IsNullOrEmpty(licenseKey))
			{
				this.DataFile.LicenseKey = string.Empty;
			}

			// A message type with no page above leaves the URL null, and nothing is opened.
			if (!string.IsNullOrEmpty(purchaseURL))
			{
				Process.Start(purchaseURL);
			}
		}

		/// <summary>
		/// For example, base B with stored key K and product code P gives "B?key=K&amp;product=P";
		/// without a stored key it gives "B?product=P". A null base returns null.
		/// </summary>
		private string AppendQueryStringToUrl(string url)
		{
			if (url != null)
			{
				var nextUrl = new StringBuilder(url);
				nextUrl.Append("?");
				if (mDataFile != null)
				{
					if (!string.IsNullOrEmpty(mDataFile.LicenseKey))
					{
						nextUrl.AppendFormat("key={0}&", mDataFile.LicenseKey);
					}
				}

				nextUrl.AppendFormat("product={0}", this.ProductCode);

				return nextUrl.ToString();
			}

			return url;
		}

		private string AppendVersionQueryStringToUrl(string url)
		{
			if (url != null)
			{
				var nextUrl = new StringBuilder(url);
				// For example, product P and version 2.1 give "B?product=P&version=2.1".
				nextUrl.AppendFormat("?product={0}&version={1}", this.ProductCode, this.Version);

				return nextUrl.ToString();
			}

			return url;
		}

		/// <summary>
		/// Deletes the three trial values that InitTrialKeyValues writes, using the same name
		/// derivation, so the next initialization starts a new trial from the current time.
		/// </summary>
		protected void ClearTrialKeyValues()
		{
			// Registry variables used for tracking trials
			var doc = new System.Xml.XmlDocument();
			doc.Load(this.PublicKey.ToFileSystemPath());
			var pubKeyHashUriName = doc.OuterXml.GetHashCode() + this.TrialVersion;
			var productNameId = this.RegistryRoot.GetHashCode();

			var productTrialValue = "Trial_" + pubKeyHashUriName + "_" + productNameId + this.KeyVersion;
			using (var HKCU = new Registry(Microsoft.Win32.Registry.CurrentUser))
			{
				using (var baseKey = new Registry(HKCU, "Software/Microsoft/ImageLists"))
				{
					// starting Date
					var initializeDate = productTrialValue + "_StartDate";
					var endedDate = initializeDate + "_Ended";
					var lastDate = initializeDate + "_Last";

					baseKey.DeleteValue(initializeDate);
					baseKey.DeleteValue(endedDate);
					baseKey.DeleteValue(lastDate);

					return;
				}
			}
		}

		/// <summary>
		/// Extends or resets the trial by putting <paramref name="endDate" /> as the end date of the trial (days from today).<br />
		/// If <paramref name="endDate" /> is null, then a full-length trial is assumed.
		/// </summary>
		public void ResetTrialKeyValues(DateTime? endDate)
		{
			this.ClearTrialKeyValues();
			int trialValue = 0;
			if (endDate != null)
			{
				// With TrialLength 45: an end date 10 days ahead gives 10, one 60 days ahead is
				// capped at 45, and a past date gives 0. A null end date gives the full 45.
				var trialLength = endDate.Value.Date - DateTime.Now.Date;
				trialValue = trialLength.Days;

				//trimming on the edges
				if (trialValue < 0)
				{
					trialValue = 0;
				}
				else if (trialValue > this.TrialLength)
				{
					trialValue = this.TrialLength;
				}
			}
			else
			{
				trialValue = this.TrialLength;
			}

			// Stored so that CheckLicense uses this length instead of TrialLength; the data file
			// is not saved here.
			this.mDataFile.TrialExtensionLength = trialValue;
			// Runs on freshly cleared values, so the start is now and TrialDaysLeft equals
			// trialValue, with no clock-check exception possible.
			this.InitTrialKeyValues(trialValue);
		}

		/// <summary>
		/// Returns <see langword="true" /> if the current <see cref="DataFile">DataFile.LicenseKey</see> is an Evaluation key, which will have an activation end date.
		/// </summary>
		public bool IsEvaluationKey()
		{
			return this.IsEvaluationKey(this.mDataFile.LicenseKey);
		}

		/// <summary>Returns <see langword="true" /> if the <paramref name="uiKey" /> is an Evaluation key, which will have an activation end date.</summary>
		/// <param name="uiKey">The key to test.</param>
		public bool IsEvaluationKey(string uiKey)
		{
			if (!this.VerifyUserKey(uiKey))
			{
				return false;
			}

			return LicenseKey.IsEvaluationKey(uiKey);
		}

		/// <summary>Returns <see langword="true" /> if the <paramref name="uiKey" /> is a Trial Extender key.</summary>
		/// <param name="uiKey">The key to test.</param>
		public bool IsTrialExtender(string uiKey)
		{
			if (!this.VerifyUserKey(uiKey))
			{
				return false;
			}

			return LicenseKey.IsTrialExtendingKey(uiKey);
		}

		/// <summary>
		/// Returns <see langword="true" /> if the <paramref name="uiKey" /> checksum is correct.
		/// </summary>
		public bool VerifyUserKey(string uiKey)
		{
			return LicenseKey.VerifyLicenseKey(uiKey);
		}

		/// <summary>
		/// Returns <see langword="true" /> if the current <see cref="DataFile">DataFile.LicenseKey</see> is a Subscription key, which will have an activation end date when the server
		/// validates the activation.
		/// </summary>
		public bool IsSubscriptionKey()
		{
			if (this.mDataFile == null)
			{
				return false;
			}

			return this.IsSubscriptionKey(this.mDataFile.LicenseKey);
		}

		/// <summary>
		/// Returns <see langword="true" /> if the <paramref name="uiKey" /> is a Subscription key, which will have an activation end date when the server
		/// validates the activation.
		/// </summary>
		/// <param name="uiKey">The key to test.</param>
		public bool IsSubscriptionKey(string uiKey)
		{
			if (!this.VerifyUserKey(uiKey))
			{
				return false;
			}

			return LicenseKey.IsSubscriptionKey(uiKey);
		}

		/// <summary>
		/// Returns <see langword="true" /> if the current license key type carries maintenance.
		/// </summary>
		public bool DoesKeyRequireMaintenance()
		{
			// Unlike the evaluation and subscription checks, this one does not verify the key
			// checksum.
			if (this.mDataFile == null || string.IsNullOrEmpty(this.mDataFile.LicenseKey))
			{
				return false;
			}

			return LicenseKey.DoesKeyTypeHaveMaintenance(LicenseKey.GetLicenseType(this.mDataFile.LicenseKey));
		}

		/// <summary>
		/// Returns <see langword="true" /> if valid.<br />
		/// If it's false, then you can call <see cref="GetActivationErrorMessage">GetActivationErrorMessage()</see> to get a
		/// message for the user pertaining to the failed activation.
		/// </summary>
		public bool VerifyActivationCodeOffline(
			string activationXml, string licenseKey, string machineID, string email, string productCode,
								  int majorVersion, int minorVersion)
		{
			// Same steps as the XML overload of VerifyActivationCode, which already sets
			// IsActivated; the assignment below sets it again to the same value.
			var activationCode = ActivationCode.GetActivationCodeFromXml(activationXml, licenseKey, machineID);
			var expireDate = ActivationCode.GetExpireDateFromXml(activationXml, licenseKey, machineID, ActivationCode.SubProperty);
			var mExpire = ActivationCode.GetExpireDateFromXml(activationXml, licenseKey, machineID, ActivationCode.MaintenanceProperty);
			var verified = this.VerifyActivationCode(activationCode, licenseKey, machineID, email, productCode, majorVersion, minorVersion, mExpire, expireDate);
			this.IsActivated = verified;
			return verified;
		}

		private void SaveDataFile()
		{
			this.mDataFile.Save();
		}


		private bool WasTrialStartDateSet()
		{
			// Only reads: reports whether InitTrialKeyValues has ever stored a start date under
			// the same derived name.
			var doc = new System.Xml.XmlDocument();
			doc.Load(this.PublicKey.ToFileSystemPath());
			var pubKeyHashUriName = doc.OuterXml.GetHashCode() + this.TrialVersion;
			var productNameId = this.RegistryRoot.GetHashCode();

			var productTrialValue = "Trial_" + pubKeyHashUriName + "_" + productNameId + this.KeyVersion;
			using (var HKCU = new Registry(Microsoft.Win32.Registry.CurrentUser))
			{
				using (var baseKey = new Registry(HKCU, @"Software/Microsoft/ImageLists"))
				{
					// starting Date
					var initializeDate = productTrialValue + "_StartDate";
					var startDate = baseKey.GetString(initializeDate, null);
					return !string.IsNullOrEmpty(startDate);
				}
			}
		}

		private void ProcessValidActivation(LicenseType licType, TELTATRO.ActivationCommonKit.AppActivation activationStatus)
		{
			// Replaces the stored activation XML with the server's fresh code and stamps
			// LastActivation, which restarts the one-day window in ShouldContactActivationServer.
			mDataFile.ActivationCodeXml = activationStatus.ActivationCode;
			this.LastActivation = DateTime.Now;
		}
		#endregion

		#region private class method

		/// <summary>
		/// One held floating-license session. It pings the server while alive and releases the
		/// session on Dispose. Its FloatingSessionRecord lets a later process release it through
		/// ReleaseOrphanedSessions if Dispose never runs.
		/// </summary>
		private sealed class FloatingSession : IDisposable
		{
			private readonly PluginLicenseController mController;
			private readonly string mLicenseKey;
			private readonly int mSessionID;
			private readonly FloatingSessionRecord mRecord;
			private ActivationPingController mPingController;

			public FloatingSession(PluginLicenseController controller, string licenseKey,
				SessionResponse response, Action sessionTimedOut)
			{
				this.mController = controller;
				this.mLicenseKey = licenseKey;
				this.mSessionID = response.SessionID;

				// Recorded so that a future process can clean up if this one
				// ends without running the dispose path (crash, force kill, or
				// power loss).
				this.mRecord = FloatingSessionRecord.TryCreate(controller.mDataFilePath,
					this.mSessionID, controller.Version, controller.ServiceClient.Path);

				// Pings at the rate and timeout count given by the server. The optional callback
				// runs when the ping controller reports that the session timed out.
				this.mPingController = new ActivationPingController(response.PingRate,
					response.PingTimeouts, licenseKey, controller.Version.Major,
					controller.Version.Minor, response.SessionID,
					controller.ServiceClient.Path, controller.ProductCode,
					new ProxyDataProvider().GetProxy());

				if (sessionTimedOut != null)
				{
					this.mPingController.SessionTimedOut += (sender, e) => sessionTimedOut();
				}

				this.mPingController.Start(null);

				// Registered last, after pinging has started, so ReleaseHeldSessions sees only
				// fully built sessions.
				lock (smHeldSessions)
				{
					smHeldSessions.Add(this);
				}
			}

			public void Dispose()
			{
				// The exchange lets only one Dispose call do the work, even if calls are repeated
				// or concurrent; later calls find null and return.
				var pingController = Interlocked.Exchange(ref this.mPingController, null);
				if (pingController == null)
				{
					return;
				}

				lock (smHeldSessions)
				{
					smHeldSessions.Remove(this);
				}

				pingController.Dispose();

				// The record is deleted only after the server confirms the release within the
				// timeout; otherwise it stays so that a later process can retry.
				if (this.mController.TrySendRelease(this.mLicenseKey, this.mController.Version.Major,
					this.mController.Version.Minor, this.mSessionID))
				{
					this.mRecord?.Delete();
				}
			}
		}
		#endregion
	}
}
