/*
 * Hosts the licensing wizard window. It registers named pages, shows one at a time in row 2 of the
 * window grid, and keeps a stack of visited page names for Back. Pages share state through a
 * property bag filled from the proxy file and the license registry; each page reads the bag on
 * LoadContentBag and writes it on SaveContentBag. Next validates and saves the current page before
 * switching, while Back switches without either step. Finish saves the current page and then
 * persists the bag only if the controller reports activation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Collections.Generic;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LicensingKit.Properties;

namespace TELTATRO.LicensingKit
{

	/// <summary>
	/// Interaction logic for LicenseWizard.xaml
	/// </summary>
	public partial class LicenseWizard : Window
	{
		public string WizardTitle
		{
			get { return mTitleBar.Text; }
			set { mTitleBar.Text = value; }
		}

		public string WizardHeader
		{
			get { return mWizardActivationHeader.Content.ToString(); }
			set { mWizardActivationHeader.Content = value; }
		}

		/// <summary>
		/// Assigned by the caller and read by InitializeWizard, InitializePropertyBag, the pages
		/// and SaveLicenseData, so it has to be set before the window loads.
		/// </summary>
		private LicenseController mController;
		public LicenseController LicenseController
		{
			get { return mController; }
			set { mController = value; }
		}

		private bool mIsActivated;
		public bool IsActivated
		{
			get { return mIsActivated; }
			set { mIsActivated = value; }
		}

		private bool mIsInTrial;
		public bool IsInTrial
		{
			get { return mIsInTrial; }
			set { mIsInTrial = value; }
		}

		private bool mIsLicenseOk;
		public bool IsLicenseOk
		{
			get { return mIsLicenseOk; }
			set { mIsLicenseOk = value; }
		}

		private bool mInFreeReview;
		public bool InFreeReview
		{
			get { return mInFreeReview; }
			set { mInFreeReview = value; }
		}

		private TELTATRO.CoreKit.PropertyBag mBag;
		/// <summary>
		/// Pages keyed by the names that NextPage values and the history stack refer to.
		/// </summary>
		Dictionary<string, WizardPageControl> mPages = new Dictionary<string, WizardPageControl>();
		WizardPageControl mCurrentPage;

		/// <summary>
		/// Holds the names of pages left through Next; GoBack peeks at the top and pops it only
		/// after the switch back succeeds.
		/// </summary>
		Stack<string> mPageHistory = new Stack<string>();

		public LicenseWizard()
		{
			InitializeComponent();
		}

		private void LoadIcon()
		{
			// The main window's icon is preferred. Otherwise the application's icon is converted
			// into a WPF image by saving it into a memory stream and decoding it.
			if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow.Icon != null)
			{
				this.Icon = System.Windows.Application.Current.MainWindow.Icon.Clone();
			}
			else if (AppKit.Application.Shared != null && AppKit.Application.Shared.Icon != null)
			{
				var ms = new System.IO.MemoryStream();
				AppKit.Application.Shared.Icon.Save(ms);
				// Saving leaves the stream positioned after the written data, so it is rewound
				// before BitmapFrame reads from it.
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(ms);
			}
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			LoadIcon();
		}

		private void mExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void mNext_Click(object sender, RoutedEventArgs e)
		{
			this.GoNext();
		}

		private void mBack_Click(object sender, RoutedEventArgs e)
		{
			this.GoBack();
		}

		private void mFinish_Click(object sender, RoutedEventArgs e)
		{
			// Unlike Next, Finish saves the final page's input without calling ValidateInput
			// first.
			if (mCurrentPage != null)
			{
				mCurrentPage.SaveContentBag();
			}
			//save license
			this.SaveLicenseData();

			// Setting DialogResult to true lets a ShowDialog caller tell Finish apart from the
			// exit button, which closes without setting it.
			this.DialogResult = true;
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.InitializeWizard();
			// An ownerless wizard is not left sitting on top of every other window.
			if (this.Owner == null && this.Topmost)
			{
				this.Topmost = false;
			}
		}

		private void Window_LayoutUpdated(object sender, EventArgs e)
		{
			// Button states are recomputed on every layout pass, so pages do not need to notify
			// the window when their input changes; Back also requires a non-empty history.
			mBack.IsEnabled = (mPageHistory.Count > 0) && mCurrentPage != null && mCurrentPage.IsBackEnabled();
			mNext.IsEnabled = mCurrentPage != null && mCurrentPage.IsNextEnabled();
			mFinish.IsEnabled = mCurrentPage != null && mCurrentPage.IsFinishEnabled();
		}

		private void mWindowBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				this.DragMove();
			}
		}

		#region publics

		public PropertyBag Bag
		{
			get { return mBag; }
			set { mBag = value; }
		}
		/// <summary>
		/// Gets the next button.
		/// </summary>
		/// <value>The next button.</value>
		public Button NextButton
		{
			get { return mNext; }
		}
		/// <summary>
		/// Gets the back button.
		/// </summary>
		/// <value>The back button.</value>
		public Button BackButton
		{
			get { return mBack; }
		}
		/// <summary>
		/// Gets the finish button.
		/// </summary>
		/// <value>The finish button.</value>
		public Button FinishButton
		{
			get { return mFinish; }
		}
		public void InitializeWizard()
		{
			var themeColor = Colors.White;
			// If the UI controller is not a LicenseUIController, or its theme is empty, the
			// default color string is used; an unparseable string throws, and the catch falls back
			// to the same default.
			var colorTheme = (mController.UIController as LicenseUIController)?.WizardColorTheme;
			if (string.IsNullOrEmpty(colorTheme))
			{
				colorTheme = "#FFbfd62f";
			}

			try
			{
				themeColor = (Color)ColorConverter.ConvertFromString(colorTheme);
			}
			catch
			{
				themeColor = (Color)ColorConverter.ConvertFromString("#FFbfd62f");
			}

			LicenseDialogColorConverter.Instance.ColorMap["ThemeForeground"] = themeColor;

			WizardTitle = string.Format(S.Get(255, "Welcome, please activate your copy of {0}"), GlobalVariables.ProgramTitle);
			WizardHeader = S.Get(256, "trial / activation");
			// The bag has to exist before the first page is selected, because SelectPage
			// immediately calls that page's LoadContentBag, which reads from the bag.
			this.InitializePropertyBag();

			string machineFingerprint = LicenseController.MachineFingerprint;

			// Define the pages
			AddPage("ActivateProduct", new ActivateProductPage());
			// These names must match the strings pages return from NextPage, such as "End",
			// "Proxy" and "ActivationCode"; an unregistered name makes SelectPage throw
			// ArgumentException.
			AddPage("End", new ActivationCompletePage());
			AddPage("ActivationCode", new EnterActivationCodePage());
			AddPage("SelectMethod", new EnterActivationMethodPage());
			AddPage("LicenseCode", new EnterLicenseCodePage());
			AddPage("Proxy", new EnterProxyInformationPage());
			AddPage("UserInfo", new EnterUserInformationPage());

			// Select the first page
			SelectPage("LicenseCode", true);
		}

		private void InitializePropertyBag()
		{
			mBag = new PropertyBag(DialogPropertyPath.Delimiter);

			mBag["ProductKey"] = GlobalVariables.ProgramTitle;
			mBag["ActivationMethod"] = "Internet";
			//Load proxy settings.
			var proxyDataFile = new ProxyDataFile();
			// Proxy values are preloaded only when the proxy file exists and proxy use is on, and
			// the credentials are loaded only when authentication is enabled.
			if (proxyDataFile.SourceUrl.DoesFileExist() && proxyDataFile.UseProxyConnection)
			{
				mBag["ProxyEnableAuthentication"] = proxyDataFile.EnableAuthentication.ToString();
				mBag["ProxyAddress"] = proxyDataFile.Address;
				mBag["ProxyPort"] = proxyDataFile.Port;
				if (proxyDataFile.EnableAuthentication)
				{
					mBag["ProxyUsername"] = proxyDataFile.Username;
					mBag["ProxyPassword"] = proxyDataFile.Password;
				}
			}
			//Load saved values
			this.mBag["LicenseKey"] = this.LicenseController.UserLicenseRegistry.GetAttributeString(this.LicenseController.LicenseKeyName);
			this.mBag["EmailAddress"] = this.LicenseController.UserLicenseRegistry.GetAttributeString(this.LicenseController.RegistryEmailAddress);
			this.mBag["FirstName"] = this.LicenseController.UserLicenseRegistry.GetAttributeString(this.LicenseController.RegistryFirstName);
			this.mBag["LastName"] = this.LicenseController.UserLicenseRegistry.GetAttributeString(this.LicenseController.RegistryLastName);
			// Overwrites the "Internet" default set above with the method stored in the registry.
			this.mBag["ActivationMethod"] = this.LicenseController.UserLicenseRegistry.GetAttributeString(this.LicenseController.RegistryActivationMethod);

			// The placeholder "evaluationuser" is blanked, so pages that read these keys see an
			// empty value instead.
			if (mBag.GetString("FirstName") == "evaluationuser")
				mBag["FirstName"] = string.Empty;

			if (mBag.GetString("LastName") == "evaluationuser")
				mBag["LastName"] = string.Empty;

			if (mBag.GetString("EmailAddress") == "evaluationuser")
				mBag["EmailAddress"] = string.Empty;
		}

		public void AddPage(string name, WizardPageControl page)
		{
			page.PageName = name;
			page.WizardDialog = this;
			// Dictionary.Add throws ArgumentException on a duplicate name, so each name can be
			// registered only once.
			mPages.Add(name, page);
		}

		public void GoNext()
		{
			if (mCurrentPage == null)
				return;

			var currentPageName = mCurrentPage.PageName;
			var nextPageName = mCurrentPage.NextPage;
			this.SelectPage(nextPageName, true);
			// SelectPage leaves the current page in place when validation fails or the name is
			// null. Comparing names here keeps history unchanged in that case; for example, an
			// invalid activation code keeps "ActivationCode" showing and nothing is pushed.
			if (mCurrentPage != null && mCurrentPage.PageName == nextPageName)
			{
				mPageHistory.Push(currentPageName);
			}
		}

		public void GoBack()
		{
			if (mCurrentPage == null)
				return;

			if (mPageHistory.Count == 0)
				return;

			// Peek rather than Pop, so a failed switch keeps the history intact. With
			// validateAndSave false, edits on the page being left are not written to the bag.
			var lastPageName = mPageHistory.Peek();
			this.SelectPage(lastPageName, false);
			if (mCurrentPage != null && mCurrentPage.PageName == lastPageName)
			{
				mPageHistory.Pop();
			}
		}

		private bool SelectPage(string pageName, bool validateAndSave = true)
		{
			// A blank name returns false without touching the current page.
			if (string.IsNullOrWhiteSpace(pageName))
			{
				return false;
			}
			
			WizardPageControl controlPage = null;
			mPages.TryGetValue(pageName, out controlPage);
			if (controlPage == null)
				throw new ArgumentException(S.Get(257, "Can't find page named ") + pageName);

			if (mCurrentPage != null)
			{
				if (validateAndSave)
				{
					// Rejected input keeps the current page on screen and returns false.
					// SaveContentBag runs only after validation passes, and it runs before the
					// page is removed from the grid.
					if (!mCurrentPage.ValidateInput())
					{
						return false;
					}
					mCurrentPage.SaveContentBag();
				}

				mWindowGrid.Children.Remove(mCurrentPage);
			}

			// The target page loads its values from the bag before it is added to the grid, which
			// is the order that lets its Loaded handler see them.
			controlPage.LoadContentBag();
			mWindowGrid.Children.Add(controlPage);
			System.Windows.Controls.Grid.SetRow(controlPage, 2);

			mCurrentPage = controlPage;

			return true;
		}

		public void ClearPageHistory()
		{
			// After clearing, Back stays disabled until Next succeeds again and pushes a name.
			mPageHistory.Clear();
		}

		#endregion

		private void SaveLicenseData()
		{
			// Nothing is persisted unless the controller reports activation, so finishing without
			// activation leaves the data file and both registries unchanged.
			if (this.LicenseController != null && this.LicenseController.IsActivated)
			{
				//Save current activation settings.
				this.LicenseController.DataFile.SetFromPropertyBag(mBag);
				//Save currently active proxy settings.
				var strUseProxy = mBag.GetString("UseProxyConnection");
				bool useProxy = false;

				bool.TryParse(strUseProxy, out useProxy);
				// The proxy file is written only when UseProxyConnection parses as true and
				// copying the bag into it marked it dirty.
				if (useProxy)
				{
					var proxyDataFile = new ProxyDataFile();
					proxyDataFile.SetFromPropertyBag(mBag);
					if (proxyDataFile.IsDirty)
						proxyDataFile.Save();
				}

				//remove settings that should not be copied to the registry.
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("UseProxyConnection"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("ProxyAddress"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("ProxyPort"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("ProxyEnableAuthentication"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("ProxyUsername"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("ProxyPassword"));
				mBag.TryRemove(new TELTATRO.CoreKit.PropertyPath("SaveCredentials"));

				// Each bag key is mapped to the registry name that InitializePropertyBag read it
				// from, with ProductKey added.
				var registeredPaths = new Dictionary<string, string>();
				registeredPaths["LicenseKey"] = this.LicenseController.LicenseKeyName;
				registeredPaths["EmailAddress"] = this.LicenseController.RegistryEmailAddress;
				registeredPaths["FirstName"] = this.LicenseController.RegistryFirstName;
				registeredPaths["LastName"] = this.LicenseController.RegistryLastName;
				registeredPaths["ProductKey"] = this.LicenseController.RegistryProductKey;
				registeredPaths["ActivationMethod"] = this.LicenseController.RegistryActivationMethod;

				this.LicenseController.UserLicenseRegistry.Set(mBag, registeredPaths);

				this.SaveRegistrationValues();
			}
		}

		private void SaveRegistrationValues()
		{
			// Registration values are skipped entirely when there is no registration registry.
			if (this.LicenseController.UserRegistrationRegistry != null)
			{
				var firstName = mBag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("FirstName"), string.Empty) as string;
				var lastName = mBag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("LastName"), string.Empty) as string;
				var email = mBag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("EmailAddress"), string.Empty) as string;

				this.SaveRegistrationValue(this.LicenseController.RegistryFirstName, firstName);
				this.SaveRegistrationValue(this.LicenseController.RegistryLastName, lastName);
				this.SaveRegistrationValue(this.LicenseController.RegistryEmailAddress, email);
			}
		}

		private void SaveRegistrationValue(string path, string value)
		{
			// Empty or missing values are not written, so an existing registration value is kept
			// rather than cleared.
			if (!string.IsNullOrEmpty(value))
			{
				this.LicenseController.UserRegistrationRegistry.Set(path, value);
			}
		}
	}
}
