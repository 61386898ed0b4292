/*
 * Manages the product's license state for a desktop application. It checks a stored license key
 * and activation code, either online through an activation service client or offline against a
 * public-key resource, tracks a registry-backed trial, and requests and keeps alive floating-key
 * sessions. A LicenseDataFile created at construction holds the key, activation code, dates and
 * offline-session state; most paths change it and then call SaveDataFile. Start drives startup: it
 * computes trial days, may show the UI controller's dialog, then calls CheckLicense, which chains
 * ValidateActivation, offline verification and, for floating keys, RequestSession. Derived
 * properties turn expiration data into notification text, captions and purchase URLs, and
 * OnNotificationChanged republishes them to listeners.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.ActivationCommonKit;
using System.Xml.XPath;
using Application = TELTATRO.AppKit.Application;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// One instance owns the data file, the service client, the ping controller and the
	/// offline-session timer, and releases whichever it still holds in its finalizer.
	/// </summary>
	public class LicenseController : Controller, ILicenseController, ILicenseErrorDetailsProvider, ITrialDaysLeftController
	{
		#region Fields

		/// <summary>
		/// Window passed to Start or StartNoWizardReviewMode, used as dialog owner and for thread
		/// marshalling. The session-timeout handler dereferences it without a null check, so
		/// session timeouts need a Control here.
		/// </summary>
		protected Control mOwner;

		/// <summary>
		/// Location of the public key XML. InitTrialKeyValues and ClearTrialKeyValues load this
		/// file and hash its text, so it must be set before either of them runs.
		/// </summary>
		private IUrl mPublicKey;

		/// <summary>
		/// Parent registry node. It is an application-specific node when the constructor gets a
		/// root name, and Registry.Shared otherwise, so that several applications share one license
		/// key.
		/// </summary>
		private Registry mUserParentRegistry;

		/// <summary>
		/// Child node named License under the parent. It holds the trial flag and a copy of the
		/// license key, both named with the KeyVersion suffix.
		/// </summary>
		private Registry mUserLicenseRegistry;

		/// <summary>
		/// Child node named Registration; within this class only IsRegistered reads and writes it.
		/// </summary>
		private Registry mUserRegistrationRegistry;

		/// <summary>
		/// True while the user runs in trial mode. It is set by the dialog flow or by
		/// StartNoWizardReviewMode, then copied to GlobalVariables.InTrial and to the registry.
		/// </summary>
		private bool mInTrial;

		/// <summary>
		/// True from a successful session grant until ReleaseSession. Shutdown and
		/// ReleaseActivation only send a release while it is set.
		/// </summary>
		private bool mIsActiveSession;

		/// <summary>
		/// Set by CheckLicense, ProcessValidActivation and both VerifyActivationCode paths, and
		/// cleared by ProcessActivationStatusError. The finally blocks of Start and
		/// IsValidActivation read it to decide whether to stamp LastRunDate.
		/// </summary>
		private bool mIsActivated;

		/// <summary>
		/// Third mode besides licensed and trial. StartNoWizardReviewMode falls back to it when
		/// neither a license nor any trial days remain.
		/// </summary>
		private bool mInFreeReview;

		/// <summary>
		/// The registry trial flag as it stood before Start cleared it, so callers can tell whether
		/// the previous run was a trial.
		/// </summary>
		private bool mWasInTrial = false;
		private string mTrialLimitations;
		private string mFreeReviewLimitations;
		/// <summary>
		/// Default trial length in days. A TrialExtensionLength stored in the data file replaces it
		/// when present.
		/// </summary>
		private int mTrialLength = 20;
		/// <summary>
		/// Result of InitTrialKeyValues: the days remaining, or -1 when the trial has ended or the
		/// clock check failed. The initial value only holds until that method first runs.
		/// </summary>
		private int mTrialDaysLeft = 20;
		/// <summary>
		/// Added to the public-key hash that names the trial registry values, so changing it makes
		/// the code read and write a new set of trial values.
		/// </summary>
		private int mTrialVersion = 2;
		/// <summary>
		/// Counts restarts triggered by ProcessActivationError. A retry is allowed only while it is
		/// below 1, and ProcessValidActivation resets it to 0.
		/// </summary>
		private int mRetryCount;
		/// <summary>
		/// Suffix appended to every registry value name. It is empty by default, so names read e.g.
		/// LicenseKey; setting it to 2 gives LicenseKey2, IsRegistered2 and so on.
		/// </summary>
		private string mKeyVersion = "";
		/// <summary>
		/// Key last taken from the data file by Start or CheckLicense. LicenseKeyValue falls back
		/// to it when no data file exists.
		/// </summary>
		private string mEnteredKey;
		/// <summary>
		/// Created on the first read of ServiceClient and reused afterwards.
		/// </summary>
		private ActivationClient mServiceClient;
		/// <summary>
		/// Pings the server for the current floating session. It is replaced on every successful
		/// session grant.
		/// </summary>
		private ActivationPingController mServerConnection;

		/// <summary>
		/// Persistent license data. It is null only when the constructor was told not to create it
		/// and SourceUrl has not been set; most members dereference it without a check.
		/// </summary>
		private LicenseDataFile mDataFile;

		/// <summary>
		/// Base page addresses. The matching public properties return them with a query string
		/// appended, while PurchaseUrl reads these raw fields and appends the query itself.
		/// </summary>
		private string mPurchaseProductPage = @"https://activation.vendor.example/websiteintegration/purchase";
		private string mPurchaseProductPromotionPage = @"https://activation.vendor.example/websiteintegration/purchase";
		private string mMaintenanceRenewalPage = @"https://activation.vendor.example/websiteintegration/maintenancerenewal";
		private string mMaintenanceExpiredPage = @"https://activation.vendor.example/websiteintegration/maintenanceexpired";
		private string mNoMaintenancePage = @"https://activation.vendor.example/websiteintegration/nomaintenance";
		private string mSubscriptionRenewalPage = @"https://activation.vendor.example/websiteintegration/subscriptionrenewal";
		private string mSubscriptionExpiredPage = @"https://activation.vendor.example/websiteintegration/subscriptionexpired";
		private string mEvaluationExpiredPage = @"https://activation.vendor.example/websiteintegration/evaluationexpired";
		private string mEvaluationExpiringPage = @"https://activation.vendor.example/websiteintegration/evaluationexpiring";
		private string mProductVersionsPage = @"https://activation.vendor.example/websiteintegration/versions";
		/// <summary>
		/// Runs while an offline floating session is in use. Its interval is the time left in the
		/// offline window, and its Tick is routed to one of the two timeout handlers.
		/// </summary>
		private Timer mOfflineFloatingSessionTimer;
		/// <summary>
		/// Longest time a floating key may run without reaching the server, counted from the first
		/// offline start stored in the data file.
		/// </summary>
		internal static readonly TimeSpan OfflineFloatingSessionLimit = new TimeSpan( 48, 0, 0 );


		#endregion Fields

		#region Events

		/// <summary>
		/// Raised when a session ends in the mode without UI. SessionTimeoutWithoutUIHandler
		/// exposes it as a plain delegate whose setter replaces any handler already attached.
		/// </summary>
		private event EventHandler mSessionTimeoutWithoutUI;

		#endregion Events

		#region Properties

		#region Registry Properties

		/// <summary>
		/// Process-wide cache for the fingerprint, shared by all instances.
		/// </summary>
		protected static string smMachineFingerprint = null;

		public static string MachineFingerprint
		{
			get
			{
				// Computed lazily, once. If GenerateMachineID throws, the cache stays null and the
				// next read tries again.
				if ( smMachineFingerprint == null )
					smMachineFingerprint = GenerateMachineID();

				return smMachineFingerprint;
			}
		}

		/// <summary>
		/// This is the string that is used to save the in trial status on the system
		/// </summary>
		public string InTrialString
		{
			// Reads the KeyVersion property, which returns the same field the other name
			// properties use, so all names share one suffix.
			get { return "InTrial" + KeyVersion; }
		}

		/// <summary>
		/// This is the string that is used to save the license key status on the system
		/// </summary>
		public string LicenseKeyName
		{
			get { return "LicenseKey" + mKeyVersion; }
		}

		/// <summary>
		/// This is the string that is used to save the activation status on the system
		/// </summary>
		public string ActivationTimeStampName
		{
			get { return "ActivationTs" + mKeyVersion; }
		}

		public string RegistryEmailAddress
		{
			get { return "EmailAddress" + mKeyVersion; }
		}

		public string RegistryFirstName
		{
			get { return "FirstName" + mKeyVersion; }
		}

		public string RegistryLastName
		{
			get { return "LastName" + mKeyVersion; }
		}

		public string RegistryProductKey
		{
			get { return "ProductKey" + mKeyVersion; }
		}

		public string RegistryActivationMethod
		{
			get { return "ActivationMethod" + mKeyVersion; }
		}

		/// <summary>
		/// This is the string that is used to save whether the registration check is pending
		/// </summary>
		public string CheckRegistration
		{
			get { return "CheckRegistration" + mKeyVersion; }
		}

		public bool IsRegistered
		{
			// A missing value reads as false.
			get { return mUserRegistrationRegistry.GetBool( "IsRegistered" + mKeyVersion, false ); }
			set { mUserRegistrationRegistry.Set( "IsRegistered" + mKeyVersion, value ); }
		}

		/// <summary>
		/// The default text is a localized string fetched when the instance is created; the setter
		/// may replace it.
		/// </summary>
		public string RegisterBenefits { get; set; } = S.Get( 419, "Registered users are kept informed about product updates and receive technical support." );

		public string PurchaseProductPage
		{
			// Every read rebuilds the query, so the result reflects the data file's current
			// license key.
			get { return AppendQueryStringToUrl( mPurchaseProductPage ); }
			set { mPurchaseProductPage = value; }
		}

		public string PurchaseProductPromotionPage
		{
			get { return AppendQueryStringToUrl( mPurchaseProductPromotionPage ); }
			set { mPurchaseProductPromotionPage = value; }
		}

		public string MaintenanceRenewalPage
		{
			get { return AppendQueryStringToUrl( mMaintenanceRenewalPage ); }
			set { mMaintenanceRenewalPage = value; }
		}

		public string MaintenanceExpiredPage
		{
			get { return AppendQueryStringToUrl( mMaintenanceExpiredPage ); }
			set { mMaintenanceExpiredPage = value; }
		}

		public string NoMaintenancePage
		{
			get { return AppendQueryStringToUrl( mNoMaintenancePage ); }
			set { mNoMaintenancePage = value; }
		}

		public string SubscriptionRenewalPage
		{
			get { return AppendQueryStringToUrl( mSubscriptionRenewalPage ); }
			set { mSubscriptionRenewalPage = value; }
		}

		public string SubscriptionExpiredPage
		{
			get { return AppendQueryStringToUrl( mSubscriptionExpiredPage ); }
			set { mSubscriptionExpiredPage = value; }
		}

		public string EvaluationExpiredPage
		{
			get { return AppendQueryStringToUrl( mEvaluationExpiredPage ); }
			set { mEvaluationExpiredPage = value; }
		}

		public string EvaluationExpiringPage
		{
			get { return AppendQueryStringToUrl( mEvaluationExpiringPage ); }
			set { mEvaluationExpiringPage = value; }
		}

		public string ProductVersionsPage
		{
			// Uses the version query rather than the key query: product code plus application
			// version, with no license key.
			get { return AppendVersionQueryStringToUrl( mProductVersionsPage ); }
			set { mProductVersionsPage = value; }
		}

		public string KeyVersion
		{
			get { return mKeyVersion; }
			set { mKeyVersion = value; }
		}

		public bool WasInTrial
		{
			get { return mWasInTrial; }
		}

		public string TrialLimitations
		{
			get { return mTrialLimitations; }
			set { mTrialLimitations = value; }
		}

		public int TrialLength
		{
			get { return mTrialLength; }
			set { mTrialLength = value; }
		}

		public int TrialDaysLeft
		{
			get { return mTrialDaysLeft; }
			set { mTrialDaysLeft = value; }
		}

		public int TrialVersion
		{
			get { return mTrialVersion; }
			set { mTrialVersion = value; }
		}

		public IUrl PublicKey
		{
			get { return mPublicKey; }
			set { mPublicKey = value; }
		}

		public Registry UserParentRegistry
		{
			get { return mUserParentRegistry; }
			set { mUserParentRegistry = value; }
		}
		
		public Registry UserLicenseRegistry
		{
			get { return mUserLicenseRegistry; }
			set { mUserLicenseRegistry = value; }
		}

		public Registry UserRegistrationRegistry
		{
			get { return mUserRegistrationRegistry; }
			set { mUserRegistrationRegistry = value; }
		}

		public bool InTrial
		{
			get { return mInTrial; }
			set 
			{ 
				mInTrial = value;
				OnPropertyChanged( "InTrial" );
			}
		}

		public bool InFreeReview
		{
			get { return mInFreeReview; }
			set { mInFreeReview = value; }
		}

		public string EnteredKey
		{
			get { return mEnteredKey; }
			set { mEnteredKey = value; }
		}

		public ActivationClient ServiceClient
		{
			get
			{
				// Building the client reads the proxy settings, which may open a credentials
				// dialog, so the first access can block on user input.
				if ( mServiceClient == null )
				{
					WebProxy proxy = GetWebProxy();
					mServiceClient = ActivationClientFactory.CreateClient( proxy );
				}

				return mServiceClient;
			}
		}

		public bool IsActivated
		{
			get { return mIsActivated; }
			set { mIsActivated = value; }
		}

		#endregion Registry Properties
		#region Key Data Properties

		public LicenseDataFile DataFile
		{
			get { return mDataFile; }
		}

		public DateTime? LastActivation
		{
			// Both accessors dereference the data file; only the SourceUrl getter checks it for
			// null.
			get { return mDataFile.LastActivation; }
			set { mDataFile.LastActivation = value; }
		}

		public IUrl SourceUrl
		{
			get { return mDataFile == null ? null : mDataFile.SourceUrl; }
			// Assigning a URL creates a fresh LicenseDataFile for that location rather than moving
			// the existing one; null drops the data file.
			set { mDataFile = value == null ? null : new LicenseDataFile( value.ToUrl() ); }
		}

		public string FreeReviewLimitations
		{
			get { return mFreeReviewLimitations; }
			set { mFreeReviewLimitations = value; }
		}

		#endregion Key Data Properties
		#region Event Handlers

		public EventHandler SessionTimeoutWithoutUIHandler
		{
			get { return mSessionTimeoutWithoutUI; }
			set { mSessionTimeoutWithoutUI = value; }
		}


		#endregion Event Handlers
		#region Display

		/// <summary>
		/// used by testing harness to avoid dialog flashes
		/// </summary>
		public virtual bool ShowDialogs { get; set; } = true;

		#endregion Display

		public string LicenseKeyValue
		{
			// Without a data file, the key entered through the UI stands in.
			get { return mDataFile == null ? EnteredKey : mDataFile.LicenseKey; }
		}

		public string FirstName
		{
			get { return mDataFile == null ? string.Empty : mDataFile.FirstName; }
		}

		public string LastName
		{
			get { return mDataFile == null ? string.Empty : mDataFile.LastName; }
		}

		public string EmailAddress
		{
			get { return mDataFile == null ? string.Empty : mDataFile.EmailAddress; }
		}

		public string MachineID
		{
			get { return MachineFingerprint; }
		}

		public ILicenseUIController UIController { get; set; }

		public int SessionID
		{
			// -1 means there is no ping controller, so no session has been granted in this
			// process.
			get { return mServerConnection == null ? -1 : mServerConnection.SessionID; }
		}

		public DateTime ProductExpiration
		{
			get
			{
				// A missing subscription date maps to DateTime.MaxValue. VerifyOffline and
				// IsKeyExpired treat that value as expired rather than endless.
				DateTime date = DateTime.MaxValue;
				if ( mDataFile.SubscriptionCodeDate.HasValue )
					date = mDataFile.SubscriptionCodeDate.Value;
				return date;
			}
		}

		public DateTime? MaintenanceExpiration
		{
			get { return mDataFile == null ? null : mDataFile.MaintenanceExpirationDate; }
		}


		#region Notification Message
		public ExpirationType ExpirationType
		{
			get
			{
				// The order sets precedence: a trial outranks the key's own type, and an
				// evaluation key reports Evaluation even if it would also need maintenance.
				if ( InTrial )
					return ExpirationType.Trial;
				if ( IsEvaluationKey( ) )
					return ExpirationType.Evaluation;
				if ( IsSubscriptionKey( ) )
					return ExpirationType.Subscription;
				if ( DoesKeyRequireMaintenance( ) )
					return ExpirationType.Maintenance;
					
				return ExpirationType.None;
			}
		}

		public DateTime? ExpirationUI
		{
			get
			{
				// Trial and None have no date. Maintenance may also yield null when the data file
				// has no maintenance date.
				switch ( this.ExpirationType )
				{
					case ExpirationType.Evaluation:
					case ExpirationType.Subscription:
						return this.ProductExpiration;
					case ExpirationType.Maintenance:
						return this.MaintenanceExpiration;
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// This should only show when expiration information would be useful.  License expiration could be either a valid
		/// expiration, or an expired expiration.
		/// </summary>
		public bool ShowNotification
		{
			get
			{
				// The notice shows in three cases: a date less than 90 days ahead, which includes
				// any date already past because the day count is negative; maintenance with no
				// date; or a trial. Example: a subscription ending in 30 days shows it, and one
				// ending in 120 days does not.
				return ( this.ExpirationUI != null && this.ExpirationUI.Value.Subtract( DateTime.Now ).TotalDays < 90 ) ||
						(this.ExpirationUI == null && this.ExpirationType == ExpirationType.Maintenance) ||
						this.ExpirationType == ExpirationType.Trial;
			}
		}

		public string NotificationMessage
		{
			get
			{
				DateTime? expirationTime = this.ExpirationUI;
				if ( expirationTime != null )
				{
					// The d pattern is the current culture's short date.
					string expirationDate = expirationTime.Value.ToString( "d" );
					// Compares the full timestamp, so a date-only expiration of today counts as
					// expired once midnight has passed.
					bool expired = (expirationTime.Value < DateTime.Now);
					
					string expiredMessage = null, freshMessage = null;
					switch ( this.ExpirationType )
					{
						case ExpirationType.Evaluation:
							expiredMessage = S.Get( 365, "Your evaluation expired on {0}." );
							freshMessage = S.Get( 366, "Your evaluation will expire on {0}." );
							break;
						case ExpirationType.Subscription:
							expiredMessage = S.Get( 367, "Your subscription expired on {0}." );
							freshMessage = S.Get( 368, "Your subscription will expire on {0}." );
							break;
						case ExpirationType.Maintenance:
							expiredMessage = S.Get( 369, "Your maintenance expired on {0}." );
							freshMessage = S.Get( 370, "Your maintenance will expire on {0}." );
							break;
					}
					
					string message = expired ? expiredMessage : freshMessage;
					// Only the three dated types produce a non-null expiration, and each sets both
					// texts, so a message is found whenever a date exists.
					if ( message != null )
						return String.Format( message, expirationDate );
					
				}
				else // no expiration time in ExpirationUI
				{
					// With no date, Maintenance means the key type needs maintenance but none is
					// recorded.
					if ( this.ExpirationType == ExpirationType.Maintenance )
						return S.Get( 371, "You currently do not have maintenance." );
					if ( this.ExpirationType == ExpirationType.Trial )
						return S.Get( 372, "You are currently using a trial version." );
				}
				// Null tells the UI there is nothing to show.
				return null;
			}
		}

		/// <summary>
		/// Determines the caption to show on the button to purchase a new license key, renew the maintenance or subscription.  Null indicates no message is necessary.
		/// </summary>
		public string PurchaseCaption
		{
			get
			{
				switch ( this.ExpirationType )
				{
					case ExpirationType.Evaluation:
					{
						return S.Get( 373, "Purchase Product" );
					}
					case ExpirationType.Subscription:
					{
						return S.Get( 374, "Renew Subscription" );
					}
					case ExpirationType.Trial:
					{
						return S.Get( 375, "Purchase Product" );
					}
					case ExpirationType.Maintenance:
					{
						// Compares whole dates. A maintenance end date of today still offers
						// renewal; yesterday, or no date, offers an upgrade.
						if ( this.MaintenanceExpiration != null && this.MaintenanceExpiration.Value.Date >= DateTime.Now.Date )
							return S.Get( 376, "Renew Maintenance" );
						return S.Get( 377, "Purchase Upgrade" );
					}
					default:
					{
						return null;
					}
				}
			}
		}

		public string PurchaseMessage
		{
			get
			{
				DateTime? expirationTime = this.ExpirationUI;
				ExpirationType type = this.ExpirationType;
				
				// Renewal wording appears only while a maintenance or subscription date is still
				// ahead. Expired or missing dates and evaluations get the generic contact text,
				// and trials get the promotions text.
				bool showContactSales = (expirationTime != null && expirationTime.Value > DateTime.Now) &&
										(type == ExpirationType.Maintenance || type == ExpirationType.Subscription);
				if ( showContactSales )
					return S.Get( 378, "Click here to contact TorbeTra Sales and renew." );

				if ( type == ExpirationType.Trial )
				{
					return S.Get( 379, "Contact TorbeTra Sales for this month's promotions." );
				}
				
				return S.Get( 380, "Click here to contact TorbeTra Sales." );
			}
		}

		public string PurchaseUrl
		{
			get
			{
				string url = null;
				DateTime? expirationTime = this.ExpirationUI;
				// A missing date counts as expired, which is why trials, having no date, always
				// land on the promotion page.
				bool expired = expirationTime == null || expirationTime.Value < DateTime.Now;

				string fresh = null, expiredUrl = null;
				switch ( this.ExpirationType )
				{
					case ExpirationType.Evaluation:
						fresh = mEvaluationExpiringPage;
						expiredUrl = mEvaluationExpiredPage;
						break;
					case ExpirationType.Subscription:
						fresh = mSubscriptionRenewalPage;
						expiredUrl = mSubscriptionExpiredPage;
						break;
					case ExpirationType.Maintenance:
						fresh = mMaintenanceRenewalPage;
						// Maintenance with no date goes to the no-maintenance page rather than the
						// expired one.
						expiredUrl = expirationTime != null ? mMaintenanceExpiredPage : mNoMaintenancePage;
						break;
					case ExpirationType.Trial:
						expiredUrl = mPurchaseProductPromotionPage;
						break;
				}

				// For None both candidates are null, and AppendQueryStringToUrl passes null
				// through.
				url = expired ? expiredUrl : fresh;

				return AppendQueryStringToUrl(url);
			}
		}

		public string UpdatesAvailableMessage
		{
			get { return S.Get( 381, "Updates are available. However, your maintenance has expired. Do you want to see features you may be missing and/or purchase an upgrade?" ); }
		}

		#endregion Notification Message

		/// <summary>
		/// Builds base?key=K&amp;product=P, or base?product=P when no key is stored. Example: a
		/// stored key ABC gives base?key=ABC&amp;product= followed by the brand's product code.
		/// </summary>
		private string AppendQueryStringToUrl( string url )
		{
			string returnValue = url;

			if ( url != null )
			{
				StringBuilder sb = new StringBuilder( url );
				// Always adds a question mark, so base addresses must not already carry a query.
				sb.Append( "?" );

				if ( mDataFile != null && !String.IsNullOrEmpty( mDataFile.LicenseKey ) )
					sb.AppendFormat( "key={0}&", mDataFile.LicenseKey );

				sb.AppendFormat( "product={0}", Branding.GetProductCodeForBrand( Branding.Name ) );

				returnValue = sb.ToString( );
			}

			return returnValue;
		}

		/// <summary>
		/// The notification properties are computed on every read and have no setters, so listeners
		/// must be told explicitly after license data changes; Start calls this at its end.
		/// </summary>
		private void OnNotificationChanged( )
		{
			OnPropertyChanged( "ExpirationUI" );
			OnPropertyChanged( "ShowNotification" );
			OnPropertyChanged( "NotificationMessage" );
			OnPropertyChanged( "PurchaseCaption" );
			OnPropertyChanged( "PurchaseMessage" );
			OnPropertyChanged( "PurchaseUrl" );
		}

		private string AppendVersionQueryStringToUrl( string url )
		{
			string returnValue = url;

			if ( url != null )
			{
				StringBuilder sb = new StringBuilder( url );
				// The version comes from the running application, so this page needs
				// Application.Shared to exist.
				sb.AppendFormat( "?product={0}&version={1}", Branding.GetProductCodeForBrand( Branding.Name ), Application.Shared.Version );

				returnValue = sb.ToString( );
			}

			return returnValue;
		}

		#endregion Properties

		#region Constructors and Destructors

		/// <summary>
		/// Defaults to the shared registry and a data file in the default location.
		/// </summary>
		public LicenseController()
			: this( null, true, null )
		{
		}

		/// <param name="regroot">
		/// Pass null if you are sharing a license key with the other apps.
		/// </param>
		public LicenseController( string regroot, bool createDataFile = true, Url dataPath = null )
		{
			// The registry root decides whether license values are private to one application or
			// shared with others.
			if ( regroot != null )
				mUserParentRegistry = Registry.CreateApplicationRegistry( regroot );
			else
				mUserParentRegistry = Registry.Shared;

			mUserLicenseRegistry = new Registry( mUserParentRegistry , "License" );
			mUserRegistrationRegistry = new Registry( mUserParentRegistry, "Registration" );

			// When false, no data file is made, and SourceUrl must be assigned before any member
			// that reads mDataFile.
			if ( createDataFile )
			{
				Url filePath = null;

				if ( dataPath == null )
				{
					// Uses the product configuration's title, or the global title when the
					// application or its configuration is missing; the title names the data file.
					string programTitle = Application.Shared?.ProductConfiguration?.ProductTitle
										  ?? GlobalVariables.ProgramTitle;
					filePath = new Url( string.Format( "common:{0}.mcdat", programTitle ),
										UrlParseOptions.Default,
										UriKind.RelativeOrAbsolute );
				}
				else
				{
					filePath = dataPath;
				}

				// Virtual hook, so a subclass can supply its own data file.
				InitializeDataFile( filePath );
			}
		}

		/// <summary>
		/// Releases the ping controller, the service client, the data file and the offline timer,
		/// each only if it is still held.
		/// </summary>
		~LicenseController()
		{
			if ( mServerConnection != null )
			{
				mServerConnection.Dispose();
				mServerConnection = null;
			}

			if ( mServiceClient != null )
			{
				mServiceClient.Dispose();
				mServiceClient = null;
			}

			if ( mDataFile != null )
			{
				mDataFile.Dispose();
				mDataFile = null;
			}

			if ( mOfflineFloatingSessionTimer != null )
			{
				mOfflineFloatingSessionTimer.Dispose();
				mOfflineFloatingSessionTimer = null;
			}
		}
		#endregion Constructors and Destructors

		#region Timeout With UI

		private void mServerConnection_SessionTimedOut(object sender, EventArgs e)
		{
			// Stopping the timer first keeps it from firing again while the timeout is handled.
			if ( mOfflineFloatingSessionTimer != null )
				mOfflineFloatingSessionTimer.Stop( ); // Stop offline session if exists

			// The ping controller may call in from another thread. BeginInvoke queues the handling
			// on the owner's UI thread without waiting for it.
			if ( mOwner.InvokeRequired )
			{
				mOwner.BeginInvoke( new Action( OnSessionTimedOut ) );
			}
			else
			{
				OnSessionTimedOut( );
			}
		}

		private void OnSessionTimedOut( )
		{
			// A lost session first falls back to the offline window: if time remains, a new timer
			// covers the rest and the application keeps running. Example: when the offline timer
			// itself fires after the 48 hours, the window has run out, the data file is marked
			// expired and the dialog follows.
			if ( ProcessSessionRequestNoInternet( ) )
			{
				// Persists the offline start or the expired flag changed by the fallback.
				SaveDataFile();
				return;
			}

			IWin32Window primaryEditor = Application.Shared.PrimaryEditor;

			// A minimized main window is restored so the modal dialog is visible. In a WPF host,
			// the Win32 main window is used as owner when one is available.
			if ( Application.Shared.WpfHosted )
			{
				Form wpfSurface = Application.Shared.WpfIntegrationController.GetTopLevelForm( mOwner );
				if ( Application.Shared.WpfIntegrationController.GetWindowState( wpfSurface ) == FormWindowState.Minimized )
					Application.Shared.WpfIntegrationController.RestoreMainWindow();

				primaryEditor = Application.Shared.WpfIntegrationController.GetWin32MainWindow();
				if ( primaryEditor == null )
					primaryEditor = Application.Shared.PrimaryEditor;
			}
			else if ( ((Form)Application.Shared.PrimaryEditor).WindowState == FormWindowState.Minimized )
				((Form)Application.Shared.PrimaryEditor).WindowState = FormWindowState.Normal;

			using ( LicensingTimeoutDialog timeoutDlg = new LicensingTimeoutDialog() )
			{
				timeoutDlg.Controller = this;
				// Blocks until the user closes the dialog.
				System.Windows.Forms.DialogResult result = timeoutDlg.Run( primaryEditor );
                // Saved before any exit, so state changed during the timeout is kept.
                SaveDataFile();
                // Cancel ends the application: through the editor's exit command with its default
                // argument when an editor exists, and otherwise by exiting the WinForms message
                // loop.
                if ( result == System.Windows.Forms.DialogResult.Cancel )
				{
					if ( Application.Shared.PrimaryEditor != null )
					{
						FileExitCommand command = new FileExitCommand();
						command.DefaultArgument = true;
						CommandRouter.TryInvoke( (IResponder)Application.Shared.PrimaryEditor, null, command, null );
					}
					else
						System.Windows.Forms.Application.Exit();
				}
			}
		}
		#endregion Timeout With UI
		#region Timeout Without UI

		/// <summary>
		/// Handler for the mode without UI. It stops the offline timer just as the UI handler does,
		/// then forwards to the delegate.
		/// </summary>
		private void SessionTimedOutWithoutUI(object sender, EventArgs e)
		{
			if ( mOfflineFloatingSessionTimer != null )
				mOfflineFloatingSessionTimer.Stop( ); // Stop offline session if exists

			OnSessionTimedOutWithoutUI();
		}

		private void OnSessionTimedOutWithoutUI()
		{
			// Passes null event args; nothing happens when no handler is set.
			if ( mSessionTimeoutWithoutUI != null )
				mSessionTimeoutWithoutUI( this, null );
		}

		#endregion Timeout Without UI

		#region Overrides of Controller

		public void Shutdown()
		{
			// Releases a held session before shutting the pinger down, so ReleaseSession can still
			// read the session ID from the ping controller.
			if ( mIsActiveSession )
				ReleaseSession();

			if ( mServerConnection != null )
				mServerConnection.Shutdown();
		}

		/// <summary>
		/// Used from with UI
		/// </summary>
		public bool Start( object refw )
		{
			// A non-Control argument leaves mOwner null.
			mOwner = refw as Control;
			int trialLength = (int)mTrialLength;
			if ( mDataFile != null )
			{
				// A stored trial extension overrides the default length.
				trialLength = (int?)mDataFile.TrialExtensionLength ?? (int)mTrialLength;
			}

			try
			{
				// Also detects a clock moved backwards; the first time that happens, this throws
				// and startup stops here.
				InitTrialKeyValues( trialLength );
			}
			catch ( LicensingException ex )
			{
				Application.Shared.CloseSplashForm();
				if ( ShowDialogs )
				{
					var assistant = new UserAssistent( mOwner );
					assistant.ReportException( ex.Message, S.Get(196, "Licensing Error") );
				}
				return false;
			}

			// Remembers last run's trial flag, then clears it, so the flag is only true again if
			// this run re-enters trial mode below.
			mWasInTrial = mUserLicenseRegistry.GetBool( InTrialString, false );
			mUserLicenseRegistry.Set( InTrialString, false );
			// Seeds the mode from the global flag. Whatever mInTrial holds after the dialog is
			// written back below.
			mInTrial = GlobalVariables.InTrial;
			mInFreeReview = false;
			string ep = mDataFile.LicenseKey;
			string ac = mDataFile.ActivationCode;
			string email = mDataFile.EmailAddress;

			mEnteredKey = ep;

			try
			{
				Application.Shared.CloseSplashForm();

				// A key plus a stored activation code skips the dialog and goes straight to
				// CheckLicense. If CheckLastRunDate finds today earlier than the last run instead,
				// stored activation is cleared and the dialog is shown.
				if ( !string.IsNullOrEmpty( ep ) && !string.IsNullOrEmpty( ac ) )
				{
					LicenseType licType = LicenseKey.GetLicenseType(ep);
					if ( !CheckLastRunDate(licType) )
					{
						return CheckLicense();
					}
				}

				// False from the dialog aborts startup; the finally block still saves.
				bool displayDialog = UIController.RunDialog( refw );

				if ( !displayDialog )
					return false;

				GlobalVariables.InTrial = mInTrial;
				mUserLicenseRegistry.Set( InTrialString, mInTrial );

				// Trial and free review return success without checking any license.
				if ( mInTrial )
				{
					return true;
				}

				GlobalVariables.InFreeReview = mInFreeReview;
				if ( mInFreeReview )
					return true;

				

				return CheckLicense();
			}
			finally
			{
				// Stamps today's date for subscription and evaluation keys only, giving
				// CheckLastRunDate a reference point on the next start.
				if ( IsActivated )
				{
					if ( LicenseKey.IsSubscriptionKey( mDataFile.LicenseKey ) ||
						 LicenseKey.IsEvaluationKey( mDataFile.LicenseKey ) )
					{
						mDataFile.LastRunDate = DateTime.Now.Date;
					}
				}

				SaveDataFile();
				// Keeps the registry copy of the key in step with the data file, writing only when
				// the two differ.
				if ( mDataFile.LicenseKey != mUserLicenseRegistry.GetAttributeString( LicenseKeyName ) )
					mUserLicenseRegistry.Set( LicenseKeyName, mDataFile.LicenseKey );

				// Runs on every exit path, including the early returns, so bound UI refreshes.
				OnNotificationChanged();
			}
		}

		/// <summary>
		/// Used for NWM with no UI
		/// </summary>
		public bool StartNoWizardReviewMode( object refw )
		{
			mOwner = refw as Control;

			// Closes the splash before any error can be reported.
			Application.Shared.CloseSplashForm();

			int trialLength = (int)mTrialLength;
			if ( mDataFile != null )
			{
				trialLength = (int?)mDataFile.TrialExtensionLength ?? (int)mTrialLength;
			}

			try
			{
				// Uses the same clock check as Start; a failure aborts.
				InitTrialKeyValues( trialLength );
			}
			catch ( LicensingException ex )
			{
				if ( ShowDialogs )
				{
					var assistant = new UserAssistent( mOwner );
					assistant.ReportException( ex.Message, S.Get(196, "Licensing Error"));
				}
				return false;
			}

			mInTrial = false;
			mInFreeReview = false;
			string ep = mDataFile.LicenseKey;
			string ac = mDataFile.ActivationCode;
			string email = mDataFile.EmailAddress;

			mEnteredKey = ep;

			try
			{
				// Chooses the mode without a dialog: a valid license wins, then any remaining
				// trial days (0 or more, since -1 marks an ended trial), and free review
				// otherwise. Example: 3 days left and no license gives trial; -1 gives free
				// review.
				if ( CheckLicense() )
				{
					mInTrial = false;
					mInFreeReview = false;
				}
				else if ( mTrialDaysLeft > -1 )
				{
					mInTrial = true;
					mInFreeReview = false;
				}
				else
				{
					mInTrial = false;
					mInFreeReview = true;
				}

				GlobalVariables.InTrial = mInTrial;
				GlobalVariables.InFreeReview = mInFreeReview;

				mUserLicenseRegistry.Set( InTrialString, mInTrial );
				// Returns true in all three modes; only a failed trial initialization returns
				// false.
				return true;
			}
			finally
			{
				if ( IsActivated )
				{
					if ( LicenseKey.IsSubscriptionKey( mDataFile.LicenseKey ) ||
						 LicenseKey.IsEvaluationKey( mDataFile.LicenseKey ) )
					{
						mDataFile.LastRunDate = DateTime.Now.Date;
					}
				}

				// Saved on every exit, but unlike Start this touches neither the registry key copy
				// nor the notification properties.
				SaveDataFile();
			}
		}

		#endregion Overrides of Controller

		#region Activation

		public bool CheckLicense()
		{
			// Checks against the running version and requests a session for floating keys.
			return CheckLicense(Application.Shared.Version.ToString(), true);
		}

		public bool CheckLicense(string version, bool requestSession)
		{
			// Reads the key from the data file on each call, so a key entered elsewhere must be
			// stored there first; the entered key is synced to it.
			var keyToCheck = mDataFile?.LicenseKey;
			mEnteredKey = keyToCheck;

			if ( string.IsNullOrEmpty( keyToCheck ) )
				return false;

			LicenseType licType = LicenseKey.GetLicenseType(keyToCheck);

			if ( licType == LicenseType.None )
				return false;

            // CheckActivationDate returns true when the clock reads earlier than the activation
            // date, which counts as a failure here.
            if (CheckActivationDate(licType)) return false;

            bool validActivation = ValidateActivation(keyToCheck, licType, version);
			// IsActivated follows the activation result even when the session request below fails.
			mIsActivated = validActivation;

			// Floating keys also need a session. Passing requestSession as false skips it and
			// returns the activation result alone.
			if ( validActivation && requestSession && LicenseKey.IsFloatingKey(licType) )
				return RequestSession( keyToCheck );

			return validActivation;
		}

		public bool IsValidActivation()
		{
			try
			{
                // Returns false early, but the finally block still stamps the date and saves.
                if ( !CheckLicense( ) )
                {
                    return false;
                }
            }
			finally
			{
				if ( IsActivated )
				{
					if ( LicenseKey.IsSubscriptionKey( mDataFile.LicenseKey ) ||
						 LicenseKey.IsEvaluationKey( mDataFile.LicenseKey ) )
					{
						mDataFile.LastRunDate = DateTime.Now.Date;
					}
				}

				SaveDataFile();
			}

			// Reached only when CheckLicense succeeded.
			return IsActivated;
		}

		public void ResetTrialKeyValues(DateTime? endDate)
		{
			// Deletes the stored start date and flags first, so InitTrialKeyValues writes a new
			// start date of now.
			ClearTrialKeyValues( );

			int days = 0;
			if ( endDate.HasValue )
			{
				// Days from today to the end date, clamped to the range 0 to TrialLength. Example
				// with a 20-day trial: an end date 10 days ahead gives 10, 30 days ahead gives 20,
				// and yesterday gives 0.
				TimeSpan difference = endDate.Value.Date - DateTime.Now.Date;
				days = difference.Days;
				if ( days < 0 )
					days = 0;
				else if ( days > (int)mTrialLength )
					days = (int)mTrialLength;
			}
			else
			{
				days = (int)mTrialLength;
			}

			// Stored so later runs of InitTrialKeyValues use this length instead of the default.
			mDataFile.TrialExtensionLength = (int?)days;
			// With a fresh start date, the days left begin equal to days.
			InitTrialKeyValues( days );
		}

		protected virtual void ClearTrialKeyValues()
		{
			// Must build the same value names as InitTrialKeyValues, so the hash inputs have to
			// match exactly.
			XmlDocument doc = new XmlDocument();
			doc.Load( mPublicKey.ToFileSystemPath() );
			int uniqueHash = doc.OuterXml.GetHashCode() + mTrialVersion;
			string trialKeyName = string.Format( "Trial_{0}" + mKeyVersion, uniqueHash );

			using ( Registry rgtLMachine = new Registry( Microsoft.Win32.Registry.CurrentUser ) )
			{
				using ( Registry rgtCECache = new Registry( rgtLMachine, "Software/Microsoft/ImageLists" ) )
				{
					string startDateKey = trialKeyName + "_StartDate";
					string wasEndedKey = startDateKey + "_Ended";
					string lastDaysKey = startDateKey + "_Last";
					rgtCECache.DeleteValue( startDateKey );
					rgtCECache.DeleteValue( wasEndedKey );
					rgtCECache.DeleteValue( lastDaysKey );
				}
			}
		}

		public void InitTrialKeyValues()
		{
			int trialLength = (int)mTrialLength;
			if ( mDataFile != null )
			{
				trialLength = (int?)mDataFile.TrialExtensionLength ?? (int)mTrialLength;
			}
			InitTrialKeyValues( trialLength );
		}

		protected virtual void InitTrialKeyValues(int trialLength)
		{
			// Names the values after the public key file's contents, the trial version and the key
			// version, so each combination has its own trial record.
			XmlDocument doc = new XmlDocument();
			doc.Load( mPublicKey.ToFileSystemPath() );
			int uniqueHash = doc.OuterXml.GetHashCode() + mTrialVersion;
			string trialKeyName = string.Format( "Trial_{0}" + mKeyVersion, uniqueHash );

			using ( Registry rgtLMachine = new Registry( Microsoft.Win32.Registry.CurrentUser ) )
			{
				using ( Registry rgtCECache = new Registry( rgtLMachine, @"Software/Microsoft/ImageLists" ) )
				{
					var startDateKey = trialKeyName + "_StartDate";
					var wasEndedKey = startDateKey + "_Ended";
					var lastDaysKey = startDateKey + "_Last";

					// Get start date from registry, or write one there if none exists.
					string currentDateString = rgtCECache.GetString( startDateKey, null );
					// The first run writes the start date; later runs keep it.
					if ( currentDateString == null )
					{
						currentDateString = Value.GetStringValue( DateTime.Now );
						rgtCECache.Set( startDateKey, currentDateString );
					}

					// Obtain safe start date from registry
					DateTime currentDate = Value.GetDateTimeValue( currentDateString, DateTime.MinValue );

					// Whole days are truncated. Example: a 20-day trial started 5.5 days ago gives
					// 20 - 5 = 15.
					TimeSpan elapsedTime = DateTime.Now - currentDate;
					mTrialDaysLeft = trialLength - (int)elapsedTime.TotalDays;

					// this implies that the computer clock has been set backwards and should no longer be allowed to
					bool clockBehindStart = currentDate != DateTime.MinValue && DateTime.Now.CompareTo( currentDate ) < 0;
					// A clock before the release date, or before the stored start, ends the trial
					// at once and drops any extension.
					if ( DateTime.Now.CompareTo( GlobalVariables.ApplicationReleaseDate ) < 0 || clockBehindStart )
					{
						mTrialDaysLeft = -1;
						mDataFile.TrialExtensionLength = null;
					}

					// The default of int.MaxValue means the first run never trips this check.
					// After that, days left can only stay the same or fall between runs. A larger
					// value than last time, or a clock behind the start, means the clock went back or
					// the start date was edited.
					if ( clockBehindStart || mTrialDaysLeft > 0 && rgtCECache.GetInt( lastDaysKey, int.MaxValue ) < mTrialDaysLeft )
					{
						// The ended flag marks the trial over for good and also limits the
						// exception to the first detection; later runs just get -1. Example: 15
						// days left was stored, and 18 is now computed after the clock moved back,
						// so 15 < 18 trips this branch.
						bool error = rgtCECache.GetBool( wasEndedKey, false );
						rgtCECache.Set( wasEndedKey, "true" );
						mTrialDaysLeft = -1;
						mDataFile.TrialExtensionLength = null;
						if ( !error )
							throw new LicensingException( S.Get(197, "The system clock has changed since the last check. If this is an error you may request a trial extension by contacting TorbeTra Software.") );
					}

					// Stores the value for the next run's comparison; -1 is stored too.
					rgtCECache.Set( lastDaysKey, mTrialDaysLeft );

					// A negative count, or an ended flag from any earlier run, keeps the trial
					// ended. Only ClearTrialKeyValues removes the flag.
					if ( mTrialDaysLeft < 0 || rgtCECache.GetBool( wasEndedKey, false ) )
					{
						rgtCECache.Set( wasEndedKey, "true" );
						mTrialDaysLeft = -1;
						mDataFile.TrialExtensionLength = null;
					}
				}
			}
		}

		public virtual bool IsTrialExpired()
		{
			try
			{
				// Runs the full clock check; a thrown LicensingException counts as expired.
				InitTrialKeyValues( );
			}
			catch ( LicensingException )
			{
				return true;
			}

			if ( mTrialDaysLeft == -1 )
				return true;

			return false;
		}

		/// <summary>
		/// Collects the identity fields the server expects, then chooses between an online check
		/// and offline verification of the stored activation code. A server answer of Activated
		/// stores the new code; any other status goes to ProcessActivationError.
		/// </summary>
		private bool ValidateActivation(string key, LicenseType licType, string versionString)
		{
			string userFirstName = mDataFile.FirstName;
			string userLastName = mDataFile.LastName;
			string email = mDataFile.EmailAddress;
			string machineName = Environment.MachineName;
			string machineID = MachineFingerprint;
			string machineDomain = NetworkHelpers.GetNetworkDomainName();
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			string ipAddress = NetworkHelpers.GetIPAddress();
			UpdateVersion version = new UpdateVersion(versionString);

			AppActivation activationStatus = null;

			// Floating keys ignore ShouldContactActivationServer and try the server whenever
			// connected.
			if ( LicenseKey.IsFloatingKey(key) )
			{
				if ( GlobalVariables.OperatingSystem.IsConnectedToInternet() )
				{
					bool? returnValue = null;
					bool tryOffline = false;
					// The async call's Result is read inside Task.Run, so it blocks a pool thread
					// rather than the caller's synchronization context, while Wait still blocks
					// the caller until the call finishes. Exceptions are caught inside, so Wait
					// does not throw.
					Task.Run( ( ) =>
					{
						try
						{
							activationStatus = ServiceClient.ValidateActivation( key,
							                                                      productCode,
							                                                      version,
							                                                      machineID,
							                                                      machineName,
							                                                      machineDomain,
							                                                      email,
							                                                      userFirstName,
							                                                      userLastName,
							                                                      ipAddress ).Result;
						}
						catch ( Exception )
						{
							tryOffline = true;
						}
					} ).Wait( );

					// Only an exception leads to the offline path; a call that returns normally is
					// judged by its status below.
					if ( tryOffline )
					{
						returnValue = ValidateFloatingActivationOfflineWithError( key,
						                                                          email,
						                                                          machineID,
						                                                          productCode,
						                                                          version.Major,
						                                                          version.Minor );
					}

					if ( returnValue.HasValue )
						return returnValue.Value;
				}
				else
				{
					// Offline floating check: the stored code must verify, and the 48-hour window
					// must not have run out.
					return ValidateFloatingActivationOfflineWithError( key,
					                                                   email,
					                                                   machineID,
					                                                   productCode,
					                                                   version.Major,
					                                                   version.Minor );
				}

				if ( activationStatus == null )
					return false;
			}
			else
			{
				bool useActivationStatus = true;
				// A stored activation code lets the server be skipped until
				// ShouldContactActivationServer asks for a check.
				if ( !string.IsNullOrEmpty( mDataFile.ActivationCode ) && !ShouldContactActivationServer( licType ) )
				{
					useActivationStatus = false;
				}

				if ( useActivationStatus && GlobalVariables.OperatingSystem.IsConnectedToInternet() )
				{
					Task.Run( ( ) =>
					          {
						          try
						          {
							          activationStatus = ServiceClient.ValidateActivation( key,
							                                                               productCode,
							                                                               version,
							                                                               machineID,
							                                                               machineName,
							                                                               machineDomain,
							                                                               email,
							                                                               userFirstName,
							                                                               userLastName,
							                                                               ipAddress ).Result;
						          }
						          catch ( Exception )
						          {
							          activationStatus = null;
						          }
					          } ).Wait( );
				}

				// Null means the check was offline, skipped or failed; the stored activation code
				// is then verified locally.
				if ( activationStatus == null )
				{
					return VerifyOffline( key, email, machineID, productCode, version.Major, version.Minor );
				}
			}

			if ( activationStatus.Status == ActivationStatusCode.Activated )
			{
				ProcessValidActivation( licType, activationStatus );
				return true;
			}
			else
			{
				return ProcessActivationError( activationStatus );
			}
		}

		private bool ProcessActivationError(AppActivation activationStatus)
		{
			if ( activationStatus == null )
				return false;

			// At most one retry: only for statuses where the key or its entitlement was rejected,
			// and only while mRetryCount is 0.
			bool retry = mRetryCount < 1 &&
						 (activationStatus.Status == ActivationStatusCode.ProductKeyDisabled ||
						  activationStatus.Status == ActivationStatusCode.ProductKeyInvalid ||
						  activationStatus.Status == ActivationStatusCode.ProductKeyNotEntitled ||
						  activationStatus.Status == ActivationStatusCode.ProductNotFound ||
						  activationStatus.Status == ActivationStatusCode.ProductActivationsExpired ||
						  activationStatus.Status == ActivationStatusCode.DomainActivationsExpired ||
						  activationStatus.Status == ActivationStatusCode.ProductKeyNotStarted ||
						  activationStatus.Status == ActivationStatusCode.NoActivationForThisMachine ||
						  activationStatus.Status == ActivationStatusCode.EvaluationKeyExpired ||
						  activationStatus.Status == ActivationStatusCode.KeyExpired);

			// Reports the error and clears activation. With dialogs off the report throws
			// LicensingException, so the retry below is not reached.
			ProcessActivationStatusError( activationStatus );

			if ( retry )
			{
				// The registry copy is rewritten with the current key, because clearing the
				// activation emptied it.
				if ( mUserLicenseRegistry != null )
					mUserLicenseRegistry.Set( LicenseKeyName, mDataFile.LicenseKey );
				mRetryCount++;
				// Restarts the whole Start flow with the same owner and returns the nested run's
				// result. A failure inside that run finds mRetryCount at 1 and returns false.
				return Start( mOwner );
			}
			else
				return false;
		}

		/// <summary>
		/// Combines offline code verification with the offline window. VerifyOffline runs with
		/// showDialog false, so a bad code throws and is swallowed here as a plain failure. On
		/// failure this shows the internet-required message when dialogs are allowed and showDialog
		/// is true; otherwise it throws LicensingException, so callers passing showDialog false get
		/// an exception rather than false.
		/// </summary>
		private bool ValidateFloatingActivationOfflineWithError(string licenseKey, string email, string machineID, string productCode, int majorVersion, int minorVersion, bool showDialog = true)
		{
			bool isSuccessful = false;
			try
			{
				isSuccessful = VerifyOffline( licenseKey, email, machineID, productCode, majorVersion, minorVersion, false ) &&
							   ValidateFloatingActivationOffline();
			}
			catch
			{
			}

			if ( !isSuccessful )
			{
				if ( ShowDialogs && showDialog )
				{
					var message = S.Get( 295, "Your product has been activated with a floating key. You must have an active Internet connection in order to run your product." );
					if ( UIController != null )
					{
						UIController.ShowErrorDialog( message, null, ActivationStatusCode.FloatingRequiredInternetAccess );
					}
					else
					{
						var assistant = new UserAssistent( mOwner );
						assistant.Format( message );
						assistant.ReportException();
					}
				}
				else
				{
					throw new LicensingException( S.Get( 259, "Unable to verify the activation on this machine." ) );
				}
			}
			return isSuccessful;
		}

		private bool ValidateFloatingActivationOffline()
		{
			// May also mark the data file expired when the window is used up; the caller saves.
			return HasOfflineFloatingSessionTimeLeft( mDataFile );
		}

		internal static bool HasOfflineFloatingSessionTimeLeft( LicenseDataFile dataFile )
		{
			// The expired flag is sticky until ProcessValidSession clears it after a successful
			// online session.
			if ( dataFile.IsOfflineFloatingSessionExpired == true )
				return false;

			var startTime = dataFile.OfflineFloatingSessionStart;
			if ( startTime == null )
			{
				// No offline start yet means the full window is available.
				dataFile.IsOfflineFloatingSessionExpired = false;
				return true;
			}

			var currentTime = DateTime.Now;
			// A clock earlier than the stored start ends the window.
			if ( currentTime < startTime )
			{
				dataFile.IsOfflineFloatingSessionExpired = true;
				return false;
			}

			// Example: a start 47 hours ago is within the 48-hour limit; one 49 hours ago is not,
			// and sets the flag.
			var trialResult = currentTime.Subtract( startTime.Value ) < OfflineFloatingSessionLimit;
			if ( trialResult == false )
				dataFile.IsOfflineFloatingSessionExpired = true;

			return trialResult;
		}

		internal static bool TryStartOfflineFloatingSession( LicenseDataFile dataFile )
		{
			if ( HasOfflineFloatingSessionTimeLeft( dataFile ) == false )
				return false;

			// Only the first offline start is recorded, so later reconnect attempts inside the
			// window do not extend it.
			if ( dataFile.OfflineFloatingSessionStart == null )
				dataFile.OfflineFloatingSessionStart = DateTime.Now;

			return true;
		}

		private void ProcessValidActivation(LicenseType licType, AppActivation activationStatus)
		{
			mRetryCount = 0;

			// Stores the server-issued code for later offline checks.
			mDataFile.ActivationCodeXml = activationStatus.ActivationCode;

			// Server limits are updated only when sent; a missing value keeps the stored one.
			if ( activationStatus.WarnSubscriptionDaysLeft != null )
				mDataFile.WarnSubscriptionDaysLeft = activationStatus.WarnSubscriptionDaysLeft;

			if ( activationStatus.EvaluationOnlineActivationChecks != null )
				mDataFile.EvaluationOnlineActivationChecks = activationStatus.EvaluationOnlineActivationChecks;

			mIsActivated = true;
			// Feeds the 24-hour rule in ShouldContactActivationServer.
			LastActivation = DateTime.Now;
		}

		private void ProcessActivationStatusError(AppActivation activationStatus)
		{
			try
			{
				ReportActivationError(activationStatus, new UserAssistent( mOwner ) );
			}
			finally
			{
				// In finally, so activation is cleared even when reporting throws.
				mIsActivated = false;
				ResetStoredActivationData( );
			}
		}

		/// <summary>
		/// Returns null for a non-floating key, or when neither the server nor the offline check
		/// confirms activation. When online, the lambda has no catch, so a failing call surfaces
		/// from Wait and is handled by the offline path.
		/// </summary>
		public AppActivation GetFloatingKeyActivation(string key)
		{
			AppActivation activationStatus = null;

			if ( LicenseKey.IsFloatingKey( key ) )
			{
				string userFirstName = mDataFile.FirstName;
				string userLastName = mDataFile.LastName;
				string email = mDataFile.EmailAddress;
				string machineName = Environment.MachineName;
				string machineID = MachineFingerprint;
				string machineDomain = NetworkHelpers.GetNetworkDomainName();
				string productCode = Branding.GetProductCodeForBrand( Branding.Name );
				string ipAddress = NetworkHelpers.GetIPAddress();
				UpdateVersion version = new UpdateVersion( Application.Shared.Version );

				if ( GlobalVariables.OperatingSystem.IsConnectedToInternet() )
				{
					try
					{
						Task.Run( ( ) =>
						          {
							          activationStatus = ServiceClient.ValidateActivation( key,
							                                                               productCode,
							                                                               version,
							                                                               machineID,
							                                                               machineName,
							                                                               machineDomain,
							                                                               email,
							                                                               userFirstName,
							                                                               userLastName,
							                                                               ipAddress )
															                               .Result;
						          } ).Wait( );
					}
					catch ( Exception )
					{
						if ( ValidateFloatingActivationOfflineWithError( key,
						                                                 email,
						                                                 machineID,
						                                                 productCode,
						                                                 version.Major,
						                                                 version.Minor,
						                                                 false ) )
						{
							// Built locally with only Status set; every other field stays at its
							// default.
							activationStatus = new AppActivation
							{ Status = ActivationStatusCode.Activated };
						}
					}
				}
				else if ( VerifyOffline( key,
				                         email,
				                         machineID,
				                         productCode,
				                         version.Major,
				                         version.Minor,
				                         false ) && ValidateFloatingActivationOffline() )
				{
					activationStatus = new AppActivation { Status = ActivationStatusCode.Activated };
				}
			}
			return activationStatus;
		}

		/// <summary>
		/// Makes the same decision as the non-floating path of ValidateActivation, but only returns
		/// whether the key is activated. It neither stores the server's code nor handles server
		/// error statuses. Offline, it verifies the stored activation code against the given key.
		/// </summary>
		public bool ValidateKeyActivation(string key)
		{
			if ( string.IsNullOrEmpty( key ) )
				return false;

			string userFirstName = mDataFile.FirstName;
			string userLastName = mDataFile.LastName;
			string email = mDataFile.EmailAddress;
			string machineName = Environment.MachineName;
			string machineID = MachineFingerprint;
			string machineDomain = NetworkHelpers.GetNetworkDomainName();
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			string ipAddress = NetworkHelpers.GetIPAddress();
			UpdateVersion version = new UpdateVersion( Application.Shared.Version );

			AppActivation activationStatus = null;

			LicenseType licType = LicenseKey.GetLicenseType( key );

			bool useActivationStatus = true;
			if ( !string.IsNullOrEmpty( mDataFile.ActivationCode ) && !ShouldContactActivationServer( licType ) )
			{
				useActivationStatus = false;
			}

			if ( useActivationStatus && GlobalVariables.OperatingSystem.IsConnectedToInternet() )
			{
				Task.Run( ( ) =>
				          {
					          try
					          {
						          activationStatus = ServiceClient.ValidateActivation( key,
						                                                               productCode,
						                                                               version,
						                                                               machineID,
						                                                               machineName,
						                                                               machineDomain,
						                                                               email,
						                                                               userFirstName,
						                                                               userLastName,
						                                                               ipAddress ).Result;
					          }
					          catch ( Exception )
					          {
						          activationStatus = null;
					          }
				          } )
				     .Wait( );
			}

			if ( activationStatus == null )
			{
				return VerifyOffline( key, email, machineID, productCode, version.Major, version.Minor );
			}
			else
			{
				return activationStatus.Status == ActivationStatusCode.Activated;
			}
		}

		protected virtual void ResetStoredActivationData()
		{
			// Clearing these makes the next check contact the server, because
			// ShouldContactActivationServer treats a missing last activation as due.
			mDataFile.ActivationCodeXml = string.Empty;
			LastActivation = null;
			if ( mUserLicenseRegistry != null )
			{
				// Also empties the registry copy of the key.
				mUserLicenseRegistry.Set( LicenseKeyName, string.Empty );
			}
		}

		public void ReportActivationError( AppActivation activation, UserAssistent ua )
		{
			ActivationStatusCode activationStatus = activation.Status;
			// Expired keys with a known date get the dedicated expiry dialog instead of the
			// generic message.
			if ( activation.ExpiredDate != null )
			{
				if ( activationStatus == ActivationStatusCode.KeyExpired ||
				     activationStatus == ActivationStatusCode.EvaluationKeyExpired )
				{
					ShowKeyExpiredMessage( DataFile.LicenseKey, activation.ExpiredDate.Value );
					return;
				}
			}

			string message = GetActivationErrorMessage( activationStatus );

			if ( string.IsNullOrEmpty( message ) )
				return;

			// Requires UIController when dialogs are on. With dialogs off, the message becomes a
			// LicensingException.
			if ( ShowDialogs )
			{
				UIController.ShowErrorDialog( message, ua, activationStatus );
			}
			else
			{
				throw new LicensingException( message );
			}
		}

		/// <summary>
		/// Maps each status to localized text, filling in the program title, product code, version
		/// or domain where the text needs them. Statuses not listed get a generic message.
		/// </summary>
		public string GetActivationErrorMessage( ActivationStatusCode activationStatus )
		{
			string message = string.Empty;

			string appName = GlobalVariables.ProgramTitleFullVersion;

			if ( activationStatus == ActivationStatusCode.WebConnectionFailed )
			{
				message = string.Format( S.Get(137, "The activation server experienced an error. Please try again."));
			}
			else if ( activationStatus == ActivationStatusCode.ProductNotFound )
			{
				message = string.Format( S.Get(288, "{0} {1} is not available on the activation server."), Branding.GetProductCodeForBrand( Branding.Name ), GlobalVariables.ProgramVersionValue );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyDisabled )
			{
				message = string.Format( S.Get(139, "Your activation for this product has been disabled. \n\n{0} will now exit"), appName );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyInvalid )
			{
				message = string.Format( S.Get(289, "The license key you have entered is invalid.\n\nPlease verify that the license key was entered correctly and that it does not contain any additional characters or spaces."));
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyNotEntitled )
			{
				message = string.Format( S.Get(141, "The entered license key is not entitled to work with this program: {0}"), appName );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyNotStarted )
			{
				message = S.Get(296, "Your license key has been disabled. Please contact your account administrator or TorbeTra Software for more information.");
			}
			else if ( activationStatus == ActivationStatusCode.KeyExpired )
			{
				message = string.Format( S.Get(297, "Your license key subscription for {0} has expired. To renew your subscription, please contact: \nsales@vendor.example"), appName );
			}
			else if ( activationStatus == ActivationStatusCode.EvaluationKeyExpired )
			{
				message = string.Format( S.Get(298, "Your evaluation license key for {0} has expired. If you need more time to evaluate or if you are ready to purchase, please contact: \nsales@vendor.example"), appName );
			}
			else if ( activationStatus == ActivationStatusCode.NoActivationForThisMachine )
			{
				message = string.Format( S.Get(145, "This machine has not been activated with the entered license key."));
			}
			else if ( activationStatus == ActivationStatusCode.ProductActivationsExpired )
			{
				message = string.Format( S.Get(290, "Unable to activate {0}. You have run out of activations for this product. \n\nPlease check with your account administrator to verify the usage for your license."), appName );
			}
			else if ( activationStatus == ActivationStatusCode.DomainActivationsExpired )
			{
				message = string.Format( S.Get(291, "Unable to activate {0}. You have run out of activations for this product on the domain {1} \n\nPlease check with your account administrator to verify the usage for your license."), appName, NetworkHelpers.GetNetworkDomainName( ) );
			}
			else if ( activationStatus == ActivationStatusCode.WebServiceNotFound )
			{
				message = string.Format( S.Get(292, "Unable to connect to the activation server. \n\nPlease check to see if you have an active network connection and that your firewall software is not blocking this product."));
			}
			else if ( activationStatus == ActivationStatusCode.TrialExtendingKeyInvalid )
			{
				message = string.Format( S.Get(293, "Unable to extend your trial. \n\nAn error on the server has prevented the trial extension key from being processed."));
			}
			else if ( activationStatus == ActivationStatusCode.TrialExtendingKeyAlreadyUsed )
			{
				message = string.Format( S.Get(149,"Unable to extend your trial. This key has already extended a trial."));
			}
			else if ( activationStatus == ActivationStatusCode.TrialExtendingKeyExpired )
			{
				message = string.Format( S.Get(276,"Unable to extend your trial. The trial extender key has expired."));
			}
			else if ( activationStatus == ActivationStatusCode.MachineIdNotFound )
			{
				message = string.Format( S.Get(382,"Unable to activate {0}. No machineID was sent by the request."), appName );
			}
			else if ( activationStatus == ActivationStatusCode.ProductVersionNotFound )
			{
				message = string.Format( S.Get(383,"Unable to activate {0}. {1}.{2} is not available on the server."), appName, Application.Shared.Version.Major, Application.Shared.Version.Minor );
			}
			else if ( activationStatus == ActivationStatusCode.ActivationCodeNotFound )
			{
				message = string.Format( S.Get(384,"Unable to activate {0}. The server could not create an activation code."), appName );
			}
			else if ( activationStatus == ActivationStatusCode.MaintenanceExpired )
			{
				message = string.Format( S.Get(385,"Unable to activate. {0} is not available under your maintenance plan."), appName );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyHasNoMaintenance )
			{
				message = string.Format( S.Get(386,"Unable to activate {0} because you do not have a maintenance plan"), appName );
			}
			else if ( activationStatus == ActivationStatusCode.EvaluationProductReleaseAfterExpiration )
			{
				message = string.Format( S.Get(387,"Unable to activate {0} with an evaluation key. The product was released after the evaluation expired."), appName );
			}
			else if ( activationStatus == ActivationStatusCode.SubscriptionProductReleaseAfterExpiration )
			{
				message = string.Format( S.Get(388,"Unable to activate {0} with a subscription key. The product was released after the subscription expired."), appName );
			}
			else
			{
				message = S.Get(294, "There was an error activating this product.");
			}

			return message;
		}

		public void ReportSessionRequestError( SessionRequestCode requestCode, UserAssistent ua, bool wasRunning )
		{
			string message = ReportSessionRequestError( requestCode, wasRunning );

			if ( string.IsNullOrEmpty( message ) )
				return;

			if ( UIController != null )
			{
				// Every session error is shown with the floating seat error code, whatever the
				// request code was.
				UIController.ShowErrorDialog( message, null, ActivationStatusCode.FloatingFlotSeatError );
			}
			else
			{
				ua.Format( message );
				ua.ReportException();
			}
		}

		private string ReportSessionRequestError( SessionRequestCode requestCode, bool wasRunning )
		{
			string msg = GetSessionRequestErrorMessage( requestCode );

			// Adds the closing notice when the application was already running.
			if ( wasRunning )
				msg = string.Format( "{0} \n\n{1}", msg, S.Get(178, "This product will now close. Files with unsaved changes will be saved.") );

			return msg;
		}

		/// <summary>
		/// Static, so callers without an instance can get the text. Unknown, and any code not
		/// listed, maps to the connection failure message.
		/// </summary>
		internal static string GetSessionRequestErrorMessage(SessionRequestCode requestCode)
		{
			if ( requestCode == SessionRequestCode.LicenseKeyInvalid )
				return S.Get(151,"The license key entered is invalid.");

			if ( requestCode == SessionRequestCode.ProductNotLicensed )
				return S.Get(152,"The product you are trying to create a session for is not licensed under your key.");

			if ( requestCode == SessionRequestCode.ProductKeyDisabled )
				return S.Get(153,"Your license key is disabled.");

			if ( requestCode == SessionRequestCode.ProductNotActivated )
				return S.Get(154,"The product you are requesting a session for has not been activated on this machine.");

			if ( requestCode == SessionRequestCode.InsufficientSessions )
				return S.Get(175,"The server is unable to create a session for your product at this time because all available sessions for your license key are in use. Please try again in a few minutes. \n\nIf you are frequently receiving this message you should contact your system administrator to purchase additional licenses.");

			return S.Get(198, "Unable to connect to server.");
		}

		/// <summary>
		/// Verifies the stored activation code for the given key and machine without the server.
		/// With no code stored it returns false quietly. An invalid code clears stored activation,
		/// then shows an exit message (dialogs on and showDialog true) or throws. For subscription
		/// and evaluation keys, a valid code also needs a subscription date that has not passed.
		/// </summary>
		private bool VerifyOffline(string licenseKey, string email, string machineID, string productCode, int majorVersion, int minorVersion, bool showDialog = true)
		{
			string activationCode = mDataFile.ActivationCode;

			if ( string.IsNullOrEmpty( activationCode ) )
				return false;

			DateTime? subscriptionExpiration = mDataFile.SubscriptionCodeDate;

			bool validCode = VerifyActivationCode( activationCode,
			                                       licenseKey,
			                                       machineID,
			                                       email,
			                                       productCode,
			                                       majorVersion,
			                                       minorVersion,
			                                       mDataFile.MaintenanceExpirationDate,
			                                       subscriptionExpiration );
			if ( !validCode )
			{
				ResetStoredActivationData();

				if ( ShowDialogs && showDialog )
				{
					string basicMessage = string.Format( S.Get(156, "Unable to verify the activation on this machine. {0} will now exit." ), GlobalVariables.ProgramTitle);

					if ( UIController != null )
					{
						UIController.ShowErrorDialog( basicMessage, null, ActivationStatusCode.ActivationCodeInvalid );
					}
					else
					{
						var assistant = new UserAssistent( mOwner );
						assistant.Format( string.Format( basicMessage, GlobalVariables.ProgramTitle ) );
						assistant.ReportException();
					}

					return false;
				}
				else
				{
					throw new LicensingException( S.Get( 259, "Unable to verify the activation on this machine." ) );
				}
			}

			if ( LicenseKey.IsSubscriptionKey( licenseKey ) || LicenseKey.IsEvaluationKey( licenseKey ) )
			{

				DateTime expiredTime = DateTime.MinValue;

				if ( validCode )
				{
					expiredTime = ProductExpiration;
					// A missing date (MaxValue) counts as expired. Example: an expiration of
					// yesterday is 1 day past, so the expiry dialog shows, activation is cleared
					// and the method returns false; an expiration of today gives 0 and passes.
					if ( expiredTime == DateTime.MaxValue || DateTime.Now.Date.Subtract( expiredTime.Date ).TotalDays > 0 )
					{
						ShowKeyExpiredMessage( licenseKey, expiredTime );

						ResetStoredActivationData();
					}
				}

				if ( validCode )
				{
					// Date-only comparison, so an expiration of today returns true.
					if ( expiredTime != DateTime.MaxValue )
						return expiredTime.Date.Subtract( DateTime.Now.Date ).Days >= 0;
					else
						return false;
				}
				else
					return false;
			}
			return validCode;
		}

		private void ShowKeyExpiredMessage(string licenseKey, DateTime expiredTime)
		{
			if ( !ShowDialogs )
				return;

			Application.Shared.CloseSplashForm();

			using ( SubscriptionExpiringDialog dialog = new SubscriptionExpiringDialog() )
			{
				// A key that is neither subscription nor evaluation leaves Message unset.
				bool isSubscription = LicenseKey.IsSubscriptionKey( licenseKey );

				if (isSubscription)
				{
					dialog.Message = string.Format( S.Get( 389, "Your subscription key expired on {0:d}.\n\nTo purchase an upgrade, click Buy Now or please contact Sales: \n\n\t+1-555-0100 Option 1 \n\tsales@vendor.example"), expiredTime);
				}
				else if ( LicenseKey.IsEvaluationKey( licenseKey ) )
				{
					dialog.Message = string.Format( S.Get( 390, "Your evaluation key expired on {0:d}.\n\nIf you need more time to evaluate or if you are ready to purchase, click Buy Now or contact Sales: \n\n\t+1-555-0100 Option 1 \n\tsales@vendor.example"), expiredTime);
				}

				dialog.InitLocalizedStrings( );
				dialog.SetExpiredStrings( isSubscription );
				dialog.SetClosedString( );

				// With no visible owner, the dialog is centered on screen and kept on top.
				if ( mOwner == null || !mOwner.Visible )
				{
					dialog.StartPosition = FormStartPosition.CenterScreen;
					dialog.TopMost = true;
				}

				dialog.Run( mOwner );

				// Buy Now opens the purchase page that matches the key type.
				if ( dialog.BuyNowClicked )
					PurchaseLicenseKey( isSubscription ? PurchaseMessageType.SubscriptionExpired : PurchaseMessageType.EvaluationExpired );
			}
		}

		/// <summary>
		/// Wraps the stored activation code together with the stored maintenance and subscription
		/// dates; with no stored code it returns false.
		/// </summary>
		private bool VerifyActivationCode(string licenseKey,
		                                   string email,
		                                   string machineID,
		                                   string productCode,
		                                   int majorVersion,
		                                   int minorVersion)
		{
			string activationCode = mDataFile.ActivationCode;
			if ( string.IsNullOrEmpty( activationCode ) )
				return false;

			return VerifyActivationCode( activationCode,
			                             licenseKey,
			                             machineID,
			                             email,
			                             productCode,
			                             majorVersion,
			                             minorVersion,
			                             mDataFile.MaintenanceExpirationDate,
			                             mDataFile.SubscriptionCodeDate );
		}

		/// <summary>
		/// Attempts to create a session.  Note: this will prompt for through user interface progress bar including the chance
		/// to cancel the process.  If you need to just try to create a session without any user interface, use RequestSessionWithoutUI
		/// </summary>
		public bool RequestSession()
		{
			return RequestSession(false);
		}

		/// <summary>
		/// Attempts to create a session.  Note: this will prompt for through user interface progress bar including the chance
		/// to cancel the process.  If you need to just try to create a session without any user interface, use RequestSessionWithoutUI
		/// </summary>
		public bool RequestSession( bool wasRunning )
		{
			// An empty key means there is nothing to request.
			string key = mDataFile.LicenseKey;
			if ( string.IsNullOrEmpty( key ) )
				return false;

			return RequestSession( key, wasRunning );
		}

		/// <summary>
		/// Requests a session but doesn't set the license key property.
		/// </summary>
		public bool RequestSession( string key )
		{
			return RequestSession( key, false );
		}

		/// <summary>
		/// Requests a session but doesn't set the license key property.
		/// </summary>
		public bool RequestSession( string key, bool wasRunning )
		{
			// Closes the splash because a progress dialog follows.
			Application.Shared.CloseSplashForm();

			string machineID = MachineFingerprint;
			string machineDomain = NetworkHelpers.GetNetworkDomainName();
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			int majorVersion = Application.Shared.Version.Major;
			int minorVersion = Application.Shared.Version.Minor;

			var sessionRequestResult = RequestSession( key,
			                                           productCode,
			                                           majorVersion,
			                                           minorVersion,
			                                           machineID );

			// SuccessfulRequest only means the server answered; ProcessSessionRequest decides from
			// the response code whether a session was granted.
			if ( sessionRequestResult.Status == SessionRequestStatus.SuccessfulRequest )
			{
				return ProcessSessionRequest( sessionRequestResult.Request,
				                              key,
				                              majorVersion,
				                              minorVersion,
				                              wasRunning,
				                              sessionRequestResult.ErrorMessage );
			}
			else if ( sessionRequestResult.Status == SessionRequestStatus.NoInternetAccess ||
			          sessionRequestResult.Status == SessionRequestStatus.ErrorOnRequest )
			{
				// No connection, or a failed call, falls back to the offline window with the UI
				// timeout handler.
				return ProcessSessionRequestNoInternet();
			}

			// Cancelled requests end here.
			return false;
		}

		private RequestSession RequestSession(string key,
		                                      string productCode,
		                                      int majorVersion,
		                                      int minorVersion,
		                                      string machineID )
		{
			RequestSession request = new RequestSession();

			SessionResponse sessionRequest = null;

			if ( !GlobalVariables.OperatingSystem.IsConnectedToInternet() )
			{
				request.Status = SessionRequestStatus.NoInternetAccess;
				return request;
			}

			using ( ThreadProgressDialog statusDialog = new ThreadProgressDialog() )
			{
				statusDialog.InitLocalizedStrings( );
				statusDialog.Text = S.Get(130, "Requesting Session...");

				// Runs as the dialog's background job. The lambda fills request, which this method
				// returns after the dialog closes.
				statusDialog.BackgroundJob += ( c, e ) =>
				                              {
					                              try
					                              {
						                              sessionRequest = ServiceClient.RequestSession( key,
						                                                                             productCode,
						                                                                             majorVersion,
						                                                                             minorVersion,
						                                                                             machineID ).Result;
						                              request.Status = SessionRequestStatus.SuccessfulRequest;
						                              request.Request = sessionRequest;
					                              }
					                              catch ( Exception exc )
					                              {
						                              request.ErrorMessage = string.Format( "{0} {1}",
						                                                                    S.Get(129, "Unable to connect to the activation server."),
						                                                                    exc.Message );
						                              request.Status = SessionRequestStatus.ErrorOnRequest;
					                              }
				                              };

				if ( mOwner == null || !mOwner.Visible )
				{
					statusDialog.StartPosition = FormStartPosition.CenterScreen;
					statusDialog.TopMost = true;
				}

				var dialogResult = statusDialog.Run( mOwner );

				// A cancel after the job has finished keeps the job's status, so a completed
				// request is still processed.
				if ( dialogResult == DialogResult.Cancel )
				{
					if ( request.Status == SessionRequestStatus.None )
						request.Status = SessionRequestStatus.RequestCancelled;
					return request;
				}
			}

			return request;
		}

		private bool ProcessSessionRequest(SessionResponse sessionRequest,
		                                     string key,
		                                     int majorVersion,
		                                     int minorVersion,
		                                     bool wasRunning,
		                                   string errorMessage)
		{
			// A null response with no error message is reported as an unknown session error.
			if ( sessionRequest == null ) //unknown error
			{
				if ( !string.IsNullOrEmpty( errorMessage ) )
				{
					var assistant = new UserAssistent( mOwner );
					assistant.ReportException( errorMessage );
				}
				else
				{
					ReportSessionRequestError( SessionRequestCode.Unknown,
					                           new UserAssistent( mOwner ),
					                           wasRunning );
				}
				return false;
			}

			switch ( sessionRequest.Code )
			{
				case SessionRequestCode.OK:
				{
					ProcessValidSession( key,
					                      majorVersion,
					                      minorVersion,
					                      sessionRequest );
					return true;
				}

				default:
				{
					ProcessInvalidSession( sessionRequest, wasRunning );
					return false;
				}
			}
		}

		/// <summary>
		/// Starts or continues the offline window and arms a timer for its remainder. Example: a
		/// window started 10 hours ago leaves 38 hours, an interval of 136,800,000 ms. withUI
		/// chooses between the dialog handler and the event without UI.
		/// </summary>
		private bool ProcessSessionRequestNoInternet(bool withUI = true)
		{
			bool started = TryStartOfflineFloatingSession( mDataFile );
			// Saved before the result is checked, so a new start time or expired flag persists.
			SaveDataFile();
			if ( started == false )
				return false;

			var timeDifference = DateTime.Now - mDataFile.OfflineFloatingSessionStart.Value;
			var offlineFloatingSessionLeft = OfflineFloatingSessionLimit - timeDifference;

			// Each call creates a new timer and assigns it to the field.
			mOfflineFloatingSessionTimer = new Timer();
			mOfflineFloatingSessionTimer.Interval = (int)offlineFloatingSessionLeft.TotalMilliseconds;
			if ( withUI )
				mOfflineFloatingSessionTimer.Tick += new EventHandler( mServerConnection_SessionTimedOut );
			else
				mOfflineFloatingSessionTimer.Tick += new EventHandler( SessionTimedOutWithoutUI );
			mOfflineFloatingSessionTimer.Start();
			return true;
		}

		private void ProcessValidSession(string key,
		                                   int majorVersion,
		                                   int minorVersion,
		                                   SessionResponse sessionRequest,
		                                   bool withUI = true)
		{
			// A granted session ends any offline window: its start and expired flag are cleared.
			mIsActiveSession = true;

			if ( mDataFile.OfflineFloatingSessionStart != null )
				mDataFile.OfflineFloatingSessionStart = null;
			mDataFile.IsOfflineFloatingSessionExpired = false;

			// Only one ping controller runs at a time.
			if ( mServerConnection != null )
				mServerConnection.Dispose();

			mServerConnection = new ActivationPingController( sessionRequest.PingRate,
			                                                  sessionRequest.PingTimeouts,
			                                                  key,
			                                                  majorVersion,
			                                                  minorVersion,
			                                                  sessionRequest.SessionID,
			                                                  ServiceClient.Path );

			if ( withUI )
				mServerConnection.SessionTimedOut += mServerConnection_SessionTimedOut;
			else
				mServerConnection.SessionTimedOut += SessionTimedOutWithoutUI;
			mServerConnection.Start( mOwner );
		}

		private void ProcessValidSessionWithoutUI(string key,
		                                            int majorVersion,
		                                            int minorVersion,
		                                            SessionResponse sessionRequest)
		{
			ProcessValidSession( key, majorVersion, minorVersion, sessionRequest, false );
		}

		/// <summary>
		/// Marks that no session is held, then reports the error with a dialog.
		/// </summary>
		private void ProcessInvalidSession(SessionResponse sessionRequest, bool wasRunning)
		{
			mIsActiveSession = false;
			ReportSessionRequestError( sessionRequest.Code, new UserAssistent( mOwner ), wasRunning );
		}

		private string ProcessInvalidSessionWithoutUI(SessionResponse sessionRequest, bool wasRunning)
		{
			mIsActiveSession = false;
			return ReportSessionRequestError( sessionRequest.Code, wasRunning );
		}

		/// <summary>
		/// Requests a session without user interface.
		/// </summary>
		public bool RequestSessionWithoutUI(ref RequestSession request)
		{
			// Like RequestSession, but never shows UI; the outcome details go into request for the
			// caller.
			string key = mDataFile.LicenseKey;
			if ( string.IsNullOrEmpty( key ) )
				return false;

			string machineID = MachineFingerprint;
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			int majorVersion = Application.Shared.Version.Major;
			int minorVersion = Application.Shared.Version.Minor;

			request = RequestSessionWithoutUI( key,
			                                          machineID,
			                                          productCode,
			                                          majorVersion,
			                                          minorVersion );

			if ( request.Status == SessionRequestStatus.SuccessfulRequest )
			{
				return ProcessSessionRequestWithoutUI( request,
				                                       key,
				                                       majorVersion,
				                                       minorVersion );
			}
			else if ( request.Status == SessionRequestStatus.NoInternetAccess ||
			          request.Status == SessionRequestStatus.ErrorOnRequest )
			{
				// No connection falls back to the offline window, using the timeout event without
				// UI.
				return ProcessSessionRequestNoInternet( false );
			}

			return false;
		}

		private RequestSession RequestSessionWithoutUI(string key,
		                                                       string machineID,
		                                                       string productCode,
		                                                       int majorVersion,
		                                                       int minorVersion)
		{
			RequestSession request = new RequestSession();

			SessionResponse sessionRequest = null;

			if ( !GlobalVariables.OperatingSystem.IsConnectedToInternet() )
			{
				request.Status = SessionRequestStatus.NoInternetAccess;
				return request;
			}

			// Wait rethrows a failing call wrapped in an AggregateException; the catch records its
			// message.
			try
			{
				Task.Run( ( ) =>
				          {
					          sessionRequest = ServiceClient.RequestSession( key,
					                                                         productCode,
					                                                         majorVersion,
					                                                         minorVersion,
					                                                         machineID ).Result;
				          } )
				    .Wait( );
				// The status is success even when the server returned null;
				// ProcessSessionRequestWithoutUI treats that as unknown.
				request.Status = SessionRequestStatus.SuccessfulRequest;
				request.Request = sessionRequest;
			}
			catch ( Exception exc )
			{
				request.ErrorMessage = string.Format( "{0} {1}",
				                                      S.Get(129, "Unable to connect to the activation server."),
				                                      exc.Message );
				request.Status = SessionRequestStatus.ErrorOnRequest;
			}

			return request;
		}

		private bool ProcessSessionRequestWithoutUI(RequestSession request,
		                                              string key,
		                                              int majorVersion,
		                                              int minorVersion)
		{
			// A null response fills the error message instead of showing UI.
			if ( request.Request == null ) //unknown error
			{
				request.ErrorMessage = ReportSessionRequestError( SessionRequestCode.Unknown, false );
				return false;
			}

			switch ( request.Request.Code )
			{
				case SessionRequestCode.OK:
				{
					ProcessValidSessionWithoutUI( key,
					                              majorVersion,
					                              minorVersion,
					                              request.Request );
					return true;
				}

				default:
				{
					request.ErrorMessage = ProcessInvalidSessionWithoutUI( request.Request,
					                                             false );
					return false;
				}
			}
		}

		#endregion Activation
		#region Activation and Trial Extending Key

		/// <summary>
		/// Checks the key's format only; no server is involved.
		/// </summary>
		public bool VerifyUserKey(string uiKey)
		{
			return LicenseKey.VerifyLicenseKey( uiKey );
		}

		/// <summary>
		/// Extracts the code and both expiration dates from the activation XML, looking them up
		/// with this machine's fingerprint, then validates with the machineID argument.
		/// VerifyActivationCodeOffline differs by also using machineID for the lookup.
		/// </summary>
		public bool VerifyActivationCode( string activationCodeXml,
										  string licenseKey,
										  string machineID,
										  string email,
		                                  string productCode,
		                                  int majorVersion,
		                                  int minorVersion)
		{
			LicenseType licType = LicenseKey.GetLicenseType(licenseKey);
			string xmlCode = ActivationCode.GetActivationCodeFromXml( activationCodeXml,
																	  licenseKey,
																	  MachineFingerprint );
			DateTime? subscriptionExpiration = ActivationCode.GetExpireDateFromXml(activationCodeXml,
																				   licenseKey,
																				   MachineFingerprint,
																				   ActivationCode.SubProperty);
			DateTime? maintenanceExpiration = ActivationCode.GetExpireDateFromXml(activationCodeXml,
																				  licenseKey,
																				  MachineFingerprint,
																				  ActivationCode.MaintenanceProperty);

			return VerifyActivationCode( xmlCode,
			                             licenseKey,
			                             machineID,
			                             email,
			                             productCode,
			                             majorVersion,
			                             minorVersion,
			                             maintenanceExpiration,
			                             subscriptionExpiration );
		}

		/// <summary>
		/// Rejects an empty code or a badly formed key before checking the code against the bundled
		/// public key resource. Only the full check updates IsActivated; the early returns leave it
		/// unchanged.
		/// </summary>
		public bool VerifyActivationCode(string activationCode,
										 string licenseKey,
										 string machineID,
										 string email,
		                                 string productCode,
		                                 int majorVersion,
		                                 int minorVersion,
		                                 DateTime? maintenanceExpiration,
		                                 DateTime? expireDate)
		{
			if ( string.IsNullOrEmpty( activationCode ) )
				return false;

			if ( !VerifyUserKey( licenseKey ) )
				return false;

			bool validActivationCode = ActivationCode.IsValidActivationCode( new Url( "resources:Activation/Public.xml", UrlParseOptions.Default, UriKind.RelativeOrAbsolute ),
																		     activationCode,
																			 licenseKey,
																			 email,
																			 machineID,
																			 productCode,
																			 majorVersion,
																			 minorVersion,
			                                                                 maintenanceExpiration,
																			 expireDate,
			                                                                 ActivationCode.CurrentActivationRequestVersion );

			mIsActivated = validActivationCode;
			return validActivationCode;
		}

		public bool IsSubscriptionKey()
		{
			if ( mDataFile == null )
				return false;
			return IsSubscriptionKey( mDataFile.LicenseKey );
		}

		public bool IsSubscriptionKey(string uiKey)
		{
			// A badly formed key counts as no type at all.
			if ( !VerifyUserKey( uiKey ) )
				return false;

			return LicenseKey.IsSubscriptionKey( uiKey );
		}
        
		public bool IsEvaluationKey()
		{
			return IsEvaluationKey( mDataFile.LicenseKey );
		}

		public bool IsEvaluationKey(string uiKey)
		{
			if ( !VerifyUserKey( uiKey ) )
				return false;

			return LicenseKey.IsEvaluationKey( uiKey );
		}

		public bool IsTrialExtender(string uiKey)
		{
			if ( !VerifyUserKey( uiKey ) )
				return false;
			return LicenseKey.IsTrialExtendingKey(uiKey);
		}

		public bool IsFloatingKey()
		{
			return IsFloatingKey( mDataFile.LicenseKey );
		}

		public bool IsFloatingKey(string uiKey)
		{
			if ( !VerifyUserKey( uiKey ) )
				return false;
			return LicenseKey.IsFloatingKey(uiKey);
		}

        public bool IsKeyExpired()
		{
			// No data file or no key counts as expired.
			if ( mDataFile != null && !string.IsNullOrEmpty( mDataFile.LicenseKey ) )
				return IsKeyExpired( mDataFile.LicenseKey );
            return true;
		}

        public bool IsKeyExpired(string uiKey)
        {
	        // Reads ProductExpiration, the data file's subscription date. Example: no date
	        // (MaxValue) or yesterday counts as expired; today does not.
	        DateTime expiredTime = ProductExpiration;

            if ( expiredTime == DateTime.MaxValue || DateTime.Now.Date.Subtract( expiredTime.Date ).TotalDays > 0 )
				return true;

	        return false;
        }

		/// <summary>
		/// Decides whether a check should go to the server instead of trusting the stored code.
		/// </summary>
		private bool ShouldContactActivationServer(LicenseType licenseType)
		{
			bool verifyWithServer = false;
			var lastActivationTime = LastActivation ?? DateTime.MaxValue;
			// A check is due when no activation was recorded, or when the last one fell on an
			// earlier calendar day. Example: activated at 23:50 and checked at 00:10 the next day,
			// the dates differ by one day, which is 24 hours, so the check is due.
			if ( lastActivationTime == DateTime.MaxValue || DateTime.Now.Date.Subtract( lastActivationTime.Date ).TotalHours >= 24 )
				verifyWithServer = true;

			if ( LicenseKey.IsEvaluationKey( licenseType ) )
			{
				int? checks = mDataFile.EvaluationOnlineActivationChecks;
				int? count = mDataFile.EvaluationOnlineActivationCount;
				if ( checks.HasValue )
				{
					// Evaluation keys stop contacting the server once the count reaches the
					// server-set number of checks.
					if ( count.HasValue && checks.Value <= count.Value )
						return false;

					// The count advances only when a check is due.
					if ( verifyWithServer )
						mDataFile.EvaluationOnlineActivationCount = mDataFile.EvaluationOnlineActivationCount + 1;
				}
			}
			else if ( LicenseKey.IsSubscriptionKey( licenseType ) && Branding.Name == Brand.TorbeTra )
			{
				// For this brand, an expired subscription date always forces a server check.
				DateTime date = ProductExpiration;
				if ( date != DateTime.MaxValue && date < DateTime.Now )
					verifyWithServer = true;
			}

			return verifyWithServer;
		}

		private void ReleaseSession()
		{
			string licenseKey = mDataFile.LicenseKey;
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			// -1 when no ping controller exists.
			int sessionID = mServerConnection != null ? mServerConnection.SessionID : -1;
			int majorVersion = Application.Shared.Version.Major;
			int minorVersion = Application.Shared.Version.Minor;

			bool status = false;
			Task.Run( ( ) =>
			          {
				          try
				          {
					          status = ServiceClient.ReleaseSession( licenseKey,
					                                                 productCode,
					                                                 majorVersion,
					                                                 minorVersion,
					                                                 MachineFingerprint,
					                                                 sessionID ).Result;
				          }
				          catch ( Exception exc )
				          {
					          // Failures are recorded on the execution context instead of being
					          // thrown.
					          if ( ExecContext != null )
						          ExecContext.LastException = exc;
				          }
				          finally
				          {
					          // The session counts as released even if the call failed.
					          mIsActiveSession = false;
				          }
			          } )
			     .Wait( );
		}

		public void ReleaseActivation()
		{
			if ( Application.Shared?.Version != null )
				ReleaseActivation( Application.Shared.Version.Major, Application.Shared.Version.Minor );
		}

		public void ReleaseActivation( int majorVersion, int minorVersion )
		{
			string licenseKey;
			string productCode;
			try
			{
				licenseKey = mDataFile.LicenseKey;
				productCode = Branding.GetProductCodeForBrand( Branding.Name );

				// Releases the session first, then the product activation.
				if ( mIsActiveSession )
					ReleaseSession();

				Task.Run( ( ) =>
				          {
					          bool status = ServiceClient.ReleaseProductActivation( licenseKey,
					                                                                productCode,
					                                                                MachineFingerprint,
					                                                                NetworkHelpers.GetNetworkDomainName(),
					                                                                majorVersion,
					                                                                minorVersion ).Result;
				          } )
				     .Wait( );
			}
			catch ( Exception exc )
			{
				if ( ExecContext != null )
					ExecContext.LastException = exc;
			}
			finally
			{
				// The local data file is deleted even when the server calls fail.
				mDataFile.Delete();
			}
		}

		/// <summary>
		/// Extracts the code and dates using the given machineID, validates them, and sets
		/// IsActivated from the result.
		/// </summary>
		public bool VerifyActivationCodeOffline( string activationXml,
												 string licenseKey,
		                                         string machineID,
		                                         string email,
		                                         string productCode,
		                                         int majorVersion,
		                                         int minorVersion )
		{
			string xmlCode = ActivationCode.GetActivationCodeFromXml( activationXml,
																	  licenseKey,
																	  machineID );
			DateTime? subscriptionExpiration = ActivationCode.GetExpireDateFromXml(activationXml,
																				   licenseKey,
																				   machineID,
																				   ActivationCode.SubProperty);
			DateTime? maintenanceExpiration = ActivationCode.GetExpireDateFromXml(activationXml,
																				  licenseKey,
																				  machineID,
																				  ActivationCode.MaintenanceProperty);

			bool valid = VerifyActivationCode( xmlCode,
			                                   licenseKey,
			                                   machineID,
			                                   email,
			                                   productCode,
			                                   majorVersion,
			                                   minorVersion,
			                                   maintenanceExpiration,
			                                   subscriptionExpiration );
			mIsActivated = valid;
			return valid;
		}

		#endregion Activation and Trial Extending Key
		#region Data File

		/// <summary>
		/// Virtual, so subclasses can replace persistence.
		/// </summary>
		protected virtual void SaveDataFile()
		{
			mDataFile.Save();
		}

		#endregion Data File
		#region Reactivation Checks

		/// <summary>
		/// Returns true, meaning failure, when today's date is before the stored activation date of
		/// a subscription or evaluation key. Example: activated on the 10th with the clock now
		/// reading the 9th triggers it; an earlier time on the same day does not.
		/// </summary>
		private bool CheckActivationDate(LicenseType licType)
		{
			if ( LicenseKey.IsSubscriptionKey( licType ) || LicenseKey.IsEvaluationKey( licType ) )
			{
				if ( mDataFile.ActivationDate != null )
				{
					TimeSpan span = DateTime.Now.Date - mDataFile.ActivationDate.Value.Date;
					if ( span.TotalSeconds < 0 )
					{
						// Clearing activation makes the next check go online.
						ResetStoredActivationData();
						string message = S.Get(161, "The system clock has changed since you last used this product. To continue to use this product you must activate your license key online or contact a TorbeTra customer service representative.");

						if ( ShowDialogs )
						{
							if ( UIController != null )
							{
								UIController.ShowErrorDialog( message, null, ActivationStatusCode.ActivationSystemClockError );
							}
							else
							{
								// Without a UI controller, the fallback uses mOwner's text, so an
								// owner must be set.
								UserAssistent assistant = new UserAssistent( );
								assistant.Format( message, mOwner.Text );
								assistant.ReportException( );
							}
						}
						else
						{
							throw new LicensingException( message );
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the same rule as CheckActivationDate, but against the last run date that Start
		/// and IsValidActivation stamp.
		/// </summary>
		private bool CheckLastRunDate(LicenseType licType)
		{
			if ( LicenseKey.IsSubscriptionKey( licType ) || LicenseKey.IsEvaluationKey( licType ) )
			{
				if ( mDataFile.LastRunDate != null )
				{
					TimeSpan span = DateTime.Now.Date - mDataFile.LastRunDate.Value.Date;
					if ( span.TotalSeconds < 0 )
					{
						ResetStoredActivationData();
						string message = S.Get(161, "The system clock has changed since you last used this product. To continue to use this product you must activate your license key online or contact a TorbeTra customer service representative.");

						if ( ShowDialogs )
						{
							if ( UIController != null )
							{
								UIController.ShowErrorDialog( message, null, ActivationStatusCode.ActivationSystemClockError );
							}
							else
							{
								UserAssistent assistant = new UserAssistent( );
								assistant.Format( message, mOwner.Text );
								assistant.ReportException( );
							}
						}
						else
						{
							throw new LicensingException( message );
						}
						return true;
					}
				}
			}
			return false;
		}

		#endregion Reactivation Checks

		#region Machine ID

		/// <summary>
		/// Builds a fingerprint from the BIOS board and system strings, the first CPU's identifier,
		/// the machine name and the system volume's serial number; on a virtual machine the MAC
		/// address is added. The parts are joined with a dash and hashed, so renaming the machine
		/// changes the result and any activation checked against it.
		/// </summary>
		protected static string GenerateMachineID()
		{
			string boardMai = string.Empty;
			string boardProd = string.Empty;
			string sysMan = string.Empty;
			string sysProdName = string.Empty;
			string cpuId = string.Empty;
			bool virtualMachine = false;
			uint serialNum = 0;

			try
			{
				using ( var rgtBios = new ReadOnlyRegistry( @"LocalMachine\Hardware\Description\System\Bios" ) )
				{
					boardMai = rgtBios.GetString( "BaseBoardManufacturer", string.Empty );
					boardProd = rgtBios.GetString( "BaseBoardProduct", string.Empty );
					sysMan = rgtBios.GetString( "SystemManufacturer", string.Empty );
					sysProdName = rgtBios.GetString( "SystemProductName", string.Empty );
				}

				using ( var rgtBios = new ReadOnlyRegistry( @"LocalMachine\Hardware\Description\System\CentralProcessor\0" ) )
				{
					cpuId = rgtBios.GetString( "Identifier", string.Empty );
				}

				// Root of the system directory's drive, or of the application's base directory
				// when the system directory is empty.
				string osPath = Path.GetPathRoot( Environment.SystemDirectory != string.Empty ? Environment.SystemDirectory : AppDomain.CurrentDomain.BaseDirectory );
				DriveInfo systemDrive = new DriveInfo( osPath );

				// The serial stays 0 for drives that are not fixed or not ready.
				if ( systemDrive.DriveType == DriveType.Fixed && systemDrive.IsReady )
				{
					/* Volume serial number
					 * Call the native GetVolumeInformation function,
					 * and merge its volume serial number into our own.
					 */

					// GetVolumeInformation parameters:
					StringBuilder systemDirectoryPath = new StringBuilder();  // retrieves the path of the system directory (not used)
					StringBuilder volumeName = new StringBuilder();           // retrieves the name of the volume (not used)
					uint max_component_length = 0;  // retrieves the maximum length of a filename (not used)
					uint sys_flags = 0;             // retrieves flags describing the file system (not used)

					// Collect the volume serial number

					Win32.GetVolumeInformation( osPath,
										   systemDirectoryPath,
										   0,
										   ref serialNum,
										   ref max_component_length,
										   ref sys_flags, 
										   volumeName,
										   0 );
				}

				virtualMachine = NetworkHelpers.IsVirtualMachine();
			}
			catch ( Exception exc )
			{
				// Any failure while reading hardware data becomes one localized exception.
				throw new MachineIDGenerationException( string.Format( S.Get( 195, "Error gathering system information: {0}" ), exc.Message ) );
			}

			string hashString = null;
			// The MAC address is mixed in only on a virtual machine, so on one a change of network
			// adapter changes the fingerprint.
			if (virtualMachine)
			{
				hashString = string.Join("-",  boardMai, boardProd, sysMan, sysProdName, cpuId, Environment.MachineName, NetworkHelpers.GetMACAddress(), serialNum );
			}
			else
			{
				hashString = string.Join("-",  boardMai, boardProd, sysMan, sysProdName, cpuId, Environment.MachineName, serialNum);
			}
			return HashAlgorithmWrapper.ComputeHash( hashString );
		}

		#endregion Machine ID

		#region Proxy

		/// <summary>
		/// Builds the proxy from stored settings. It returns null, meaning a direct connection,
		/// when proxies are off or the address is rejected.
		/// </summary>
		private WebProxy GetWebProxy()
		{
			WebProxy proxy = null;
			ProxyDataFile proxyData = new ProxyDataFile();
			if ( proxyData.UseProxyConnection )
			{
				int port;
				// An unparsable port falls back to 80.
				if ( !int.TryParse( proxyData.Port, out port ) )
					port = 80;
				try
				{
					proxy = new WebProxy( proxyData.Address, port );
				}
				catch
				{
					return null;
				}

				if ( proxyData.EnableAuthentication )
				{
					string user = proxyData.Username;
					string pass = proxyData.Password;
					// Missing stored credentials prompt the user. Saving them is optional; when
					// not saved, the stored values are blanked.
					if ( string.IsNullOrEmpty( user ) || string.IsNullOrEmpty( pass ) )
					{
						using ( CredentialsDialog dialog = new CredentialsDialog() )
						{
							if ( dialog.Run( mOwner ) == DialogResult.OK )
							{
								user = dialog.Username;
								pass = dialog.Password;
								if ( dialog.SaveCredentials )
								{
									proxyData.Username = user;
									proxyData.Password = pass;
								}
								else
								{
									proxyData.Username = string.Empty;
									proxyData.Password = string.Empty;
								}
							}
						}
					}
					// Credentials are attached even if the dialog was cancelled, in which case
					// they hold whatever was stored.
					proxy.Credentials = new NetworkCredential( user, pass );
				}

				// Settings are written back only when changed.
				if ( proxyData.IsDirty )
					proxyData.Save();
			}

			return proxy;
		}

		#endregion Proxy
		#region Live help


		public bool VerifyLiveHelpKey( string licenseKey, bool IsTorbeTraMode )
		{
			if ( string.IsNullOrEmpty( licenseKey ) )
				return false;

			// In this mode the server decides, and any error gives false.
			if ( IsTorbeTraMode && Application.Shared != null )
			{
				AppActivation keyStatus = null;
				Task.Run( ( ) =>
				          {
					          try
					          {
						          keyStatus = ServiceClient.IsPulseKeyValid( licenseKey ).Result;
					          }
					          catch
					          {
					          }
				          } ).Wait( );

				return keyStatus != null && keyStatus.Status == ActivationStatusCode.Activated;
			}

			// Otherwise the check is local: the key must not be an old-type key and must be well
			// formed.
			return !IsOldKeyType( licenseKey ) && VerifyUserKey( licenseKey );
		}

		private void ProcessInvalidLiveHelpKey(ActivationStatusCode activationStatus, UserAssistent ua)
		{
			string msg = string.Empty;

			if ( activationStatus == ActivationStatusCode.ProductKeyInvalid )
			{
				msg = S.Get( 199, "The entered key is invalid." );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyNotStarted )
			{
				msg = S.Get( 200, "The entered key is disabled." );
			}
			else if ( activationStatus == ActivationStatusCode.ProductNotFound )
			{
				msg = string.Format( S.Get(138, "{0} {1} is not available on the activation server. Contact TorbeTra Software."), Branding.GetProductCodeForBrand(Brand.TorbeTraHelp) );
			}
			else if ( activationStatus == ActivationStatusCode.ProductKeyNotEntitled )
			{
				msg = S.Get( 201, "The entered key will not work with this product." );
			}

			// Statuses other than the four above produce no message.
			if ( string.IsNullOrEmpty( msg ) )
				return;

			if ( ShowDialogs )
			{
				ua.Format( msg );
				ua.ReportException();
			}
			else
			{
				throw new LicensingException( msg );
			}
		}
		#endregion Live help
					
		#region Key Types

		public bool IsOldKeyType(string uiKey)
		{
			if ( string.IsNullOrEmpty( uiKey ) )
				return false;
			
			// Old keys are recognized by length alone.
			return uiKey.Length == 76;
		}
		
		#endregion Key Types

		protected virtual void InitializeDataFile(Url dataFilePath)
		{
			mDataFile = new LicenseDataFile( dataFilePath );
		}

		public bool ValidateActiveSession(int sessionID)
		{
			// Asks the server whether the session ID is still valid.
			string licenseKey = mDataFile.LicenseKey;
			string productCode = Branding.GetProductCodeForBrand( Branding.Name );
			int majorVersion = Application.Shared.Version.Major;
			int minorVersion = Application.Shared.Version.Minor;

			bool status = false;
			var wasError = false;
			Task.Run( ( ) =>
			          {
				          try
				          {
					          status = ServiceClient.ValidateActiveSession( licenseKey,
					                                                         productCode,
					                                                         majorVersion,
					                                                         minorVersion,
					                                                         MachineFingerprint,
					                                                         sessionID ).Result;
				          }
				          catch
				          {
					          wasError = true;
				          }
			          } )
			     .Wait( );

			// A failing call falls back to the offline window without UI, and the result is
			// whether time remains.
			if ( wasError )
				return ProcessSessionRequestNoInternet( false );

			return status;
		}

		public void PurchaseMaintenance()
		{
			PurchaseMaintenance( PurchaseMessageType.MaintenanceExpired );
		}

		public void PurchaseMaintenance( PurchaseMessageType messageType )
		{
			PurchaseLicenseKey( messageType );
			// Clearing the last activation makes the next check contact the server.
			LastActivation = null;
			mDataFile.Save();
		}

		public void PurchaseLicenseKey( PurchaseMessageType messageType, string licenseKey = null )
		{
			string url = null;

			// A given key is stored temporarily so the page's query includes it; afterwards the
			// data file key is set to empty.
			if ( !string.IsNullOrEmpty( licenseKey ) )
				DataFile.LicenseKey = licenseKey;

			if ( messageType == PurchaseMessageType.ProductNotActivated )
			{
				url = PurchaseProductPage;
			}
			else if ( messageType == PurchaseMessageType.ProductNotLicensed )
			{
				url = PurchaseProductPromotionPage;
			}
			else if ( messageType == PurchaseMessageType.MaintenanceRenewal )
			{
				url = MaintenanceRenewalPage;
			}
			else if ( messageType == PurchaseMessageType.MaintenanceExpired )
			{
				url = MaintenanceExpiredPage;
			}
			else if ( messageType == PurchaseMessageType.NoMaintenance )
			{
				url = NoMaintenancePage;
			}
			else if ( messageType == PurchaseMessageType.SubscriptionRenewal )
			{
				url = SubscriptionRenewalPage;
			}
			else if ( messageType == PurchaseMessageType.SubscriptionExpired )
			{
				url = SubscriptionExpiredPage;
			}
			else if ( messageType == PurchaseMessageType.EvaluationExpiring )
			{
				url = EvaluationExpiringPage;
			}
			else if ( messageType == PurchaseMessageType.EvaluationExpired )
			{
				url = EvaluationExpiredPage;
			}

			if ( !string.IsNullOrEmpty( licenseKey ) )
				DataFile.LicenseKey = string.Empty;

			// Unknown message types yield no URL, and nothing is opened.
			if ( !string.IsNullOrEmpty( url ) )
				System.Diagnostics.Process.Start( url );
		}

		public bool CanActivateProduct()
		{
			// A missing data file or version returns false without contacting the server.
			if ( mDataFile == null || Application.Shared == null || Application.Shared.Version == null )
				return false;
			
			return CanActivateProduct( Application.Shared.Version.Major, Application.Shared.Version.Minor );
		}

		public bool CanActivateProduct( int majorVersion, int minorVersion )
		{
			if ( mDataFile == null )
				return false;
			
			return CanActivateProduct( mDataFile.LicenseKey,
			                           Branding.GetProductCodeForBrand( Branding.Name ),
			                           majorVersion,
			                           minorVersion );
		}

		public bool CanActivateProduct( string licenseKey, string productCode, int majorVersion, int minorVersion )
		{
			CanProductActivateResponseTypes type = CanProductActivateResponseTypes.NotSet;
			Task.Run( ( ) =>
			          {
				          try
				          {
					          type = ServiceClient.CanActivateProduct( licenseKey, productCode, majorVersion, minorVersion ).Result;
				          }
				          catch
				          {
				          }
			          } )
			     .Wait( );
			// Any error leaves NotSet, which counts as no.
			return type == CanProductActivateResponseTypes.Yes;
		}
		
		public bool DoesKeyRequireMaintenance()
		{
			// No key means no maintenance requirement.
			if ( mDataFile == null || String.IsNullOrEmpty(mDataFile.LicenseKey) )
				return false;
			
			LicenseType type = LicenseKey.GetLicenseType( mDataFile.LicenseKey );
			
			return (LicenseKey.DoesKeyTypeHaveMaintenance( type ));
		}

	}
}
