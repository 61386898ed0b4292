/*
 * Drives the license step of a wizard, where the user either enters a license key, uses the trial,
 * or, for one brand, uses a free review. The page reads and writes the wizard's shared property
 * bag and delegates every key check to the wizard's license controller. Its checkbox state decides
 * which wizard buttons are enabled and which page follows. Two value converters below support the
 * page's markup: one turns a color string into a brush and caches it, the other loads an image
 * file from the wizard theme folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Resources;
using TELTATRO.CoreKit;
using System.Windows.Forms;

using System.Globalization;

namespace TELTATRO.LicensingKit
{
	public partial class EnterLicenseCodePage : WizardPageControl
	{
		/// <summary>
		/// With the license option checked, evaluation keys and trial-extender keys go to
		/// "SelectMethod" and all other keys go to "UserInfo". Otherwise null is returned, which
		/// matches IsNextEnabled returning false for the trial and free review paths.
		/// </summary>
		public override string NextPage
		{
			get
			{
				// GetValueOrDefault treats an indeterminate (null) checkbox as unchecked; the same
				// pattern is used throughout the page.
				if (mLicenseOption.IsChecked.GetValueOrDefault())
				{
					var wK = mLicenseKey.Text;
                    if (WizardDialog.LicenseController.IsEvaluationKey(wK) || WizardDialog.LicenseController.IsTrialExtender(wK))
						return "SelectMethod";
					return "UserInfo";
				}
				return null;
			}
		}

		public EnterLicenseCodePage()
		{
			InitializeComponent();
			// Subscribed in code so that focusing the key box switches the page to the license
			// option.
			mLicenseKey.IsKeyboardFocusedChanged += mLicenseKey_IsKeyboardFocusedChanged;
		}

        /// <summary>
        /// Fills every caption from S.Get with an id and fallback text. The free review option
        /// exists visually only for the TorbeTraFreeReview brand.
        /// </summary>
        private void WizardPageControl_Initialized(object sender, EventArgs e)
        {
            mLicenseOption.Content = S.Get(222, "Provide your license code");
            mLicenseKeyMessage.Text = S.Get(223, "Enter the license code or copy and paste it from the download notification email.");
            mTrialOption.Content = S.Get(224, "Use as trial");
            mDaysLeftMessage.Content = S.Get(225, "Days Left");
            mLicensePurchaseHeader.Content = S.Get(226, "To purchase a license...");
            mLicensePurchaseOptions.Text = S.Get(227, "Purchase Online at shop.example or contact Sales");
            mLicensePurchaseCall.Content = S.Get(228, "Call: +1 555.010.0100 opt. 1");
            mLicensePurchaseEmail.Content = S.Get(229, "Email: sales@shop.example");
            mLicensePurchaseTrialExtension.Text = S.Get(230, "To request a trial extension contact Sales using the information above.");
            mLicensePurchase.Content = S.Get(231, "PURCHASE ONLINE");
            mFreeReviewOption.Content = S.Get(232, @"Use Free Review");

            if (Branding.Name == Brand.TorbeTraFreeReview)
            {
                mFreeReviewOption.Visibility = Visibility.Visible;
            }
            else
            {
                mFreeReviewOption.Visibility = Visibility.Collapsed;
            }
        }

		private void WizardPageControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Less than one trial day left (zero or negative) disables the trial, forces the
			// license option and shows the trial-extension hint.
			if (WizardDialog.LicenseController.TrialDaysLeft < 1)
			{
                mTrialOption.Content = S.Get(233, @"Your trial has expired");
				mTrialOption.IsChecked = false;
				mTrialOption.IsEnabled = false;
				mLicensePurchaseTrialExtension.Visibility = Visibility.Visible;
				mLicenseOption.IsChecked = true;
			}
			else
			{
				mLicensePurchaseTrialExtension.Visibility = Visibility.Collapsed;
				// An empty key with no earlier trial preselects the trial. Otherwise the checkbox
				// mirrors WasInTrial, so a non-empty key with WasInTrial false leaves the trial
				// unchecked.
				if (string.IsNullOrEmpty(mLicenseKey.Text) && WizardDialog.LicenseController.WasInTrial == false)
					mTrialOption.IsChecked = true;
				else
					mTrialOption.IsChecked = WizardDialog.LicenseController.WasInTrial;
			}

			mTrialWarningText.Content = WizardDialog.LicenseController.TrialLimitations;

            if (Branding.Name == Brand.TorbeTraFreeReview)
            {
                mFreeReviewWarningText.Content = WizardDialog.LicenseController.FreeReviewLimitations;
            }
		}

		public override void LoadContentBag()
		{
			// Defaults to an empty string when the bag has no key yet.
			var wLicenseKey = (string)WizardDialog.Bag.TryGetProperty(new TELTATRO.CoreKit.PropertyPath("LicenseKey"), string.Empty);
			mLicenseKey.Text = wLicenseKey;

			// A stored key brings the page back with the license option selected.
			if (!string.IsNullOrEmpty(wLicenseKey))
				mLicenseOption.IsChecked = true;
		}

		public override void SaveContentBag()
		{
			// The key is saved trimmed and only when the license path is chosen. A key typed
			// before switching to the trial is therefore not kept.
			if (mLicenseOption.IsChecked.GetValueOrDefault())
				WizardDialog.Bag["LicenseKey"] = mLicenseKey.Text.Trim();
			if (mTrialOption.IsChecked.GetValueOrDefault())
            {
                // The trial flag is stored as the string "True" under the controller-supplied
                // name.
                WizardDialog.Bag[WizardDialog.LicenseController.InTrialString] = true.ToString();
                WizardDialog.IsInTrial = true;
            }

            if (Branding.Name == Brand.TorbeTraFreeReview)
            {
                if (mFreeReviewOption.IsChecked.GetValueOrDefault())
                    WizardDialog.InFreeReview = true;
            }
			// Evaluation keys skip the UserInfo page (see NextPage), so placeholder user details
			// are written here instead.
			var wK = mLicenseKey.Text.Trim();

			if (WizardDialog.LicenseController.IsEvaluationKey(wK))
			{
				WizardDialog.Bag["FirstName"] = "evaluationuser";
				WizardDialog.Bag["LastName"] = "evaluationuser";
				WizardDialog.Bag["EmailAddress"] = "evaluationuser";
			}
		}

        public override bool IsNextEnabled()
		{
			return mLicenseOption.IsChecked.GetValueOrDefault();
		}
		public override bool IsFinishEnabled()
		{
			// Next and Finish depend on different options, so the license path continues the
			// wizard while the trial and free review paths end it.
			return mTrialOption.IsChecked.GetValueOrDefault() || mFreeReviewOption.IsChecked.GetValueOrDefault();
		}

		public override bool ValidateInput()
		{
			// Only the license path is validated; the trial and free review choices always pass.
			if (mLicenseOption.IsChecked.GetValueOrDefault())
			{
				var wK = mLicenseKey.Text.Trim();
				if (WizardDialog.LicenseController.VerifyUserKey(wK) == false)
				{
					System.Windows.MessageBox.Show(S.Get(69, "Please enter a valid license key"), "License Key", MessageBoxButton.OK, MessageBoxImage.Hand);
					return false;
				}
				// Set only after VerifyUserKey accepts the trimmed key; a rejected key shows a
				// message box and keeps the user on the page.
				WizardDialog.IsLicenseOk = true;
			}
			return true;
		}

		private void mLicensePurchase_Click(object sender, RoutedEventArgs e)
		{
			// The purchase dialog shares this wizard's controller and bag and is disposed when the
			// block ends.
			using (var wDialog = new PurchaseLicenseDialog())
			{
                wDialog.LicenseController = WizardDialog.LicenseController;
                wDialog.PropertyBag = WizardDialog.Bag;
                var wOwner = new System.Windows.Interop.WindowInteropHelper(WizardDialog).Owner;
				var wResult = wDialog.Run(null);
				if (wResult == DialogResult.OK)
				{
					// Setting the text also raises TextChanged, which refreshes the valid and
					// invalid indicators.
					mLicenseKey.Text = wDialog.License;
					mLicenseOption.IsChecked = true;
				}
			}
		}

		private void mLicenseKey_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Gives live feedback on every edit. Exactly one of the two indicators is visible
			// afterwards.
			var wLicenseKeyVerified = TELTATRO.ActivationCommonKit.LicenseKey.VerifyLicenseKey(mLicenseKey.Text);

			if (wLicenseKeyVerified)
			{
				mLicenseKeyValid.Visibility = Visibility.Visible;
				mLicenseKeyInvalid.Visibility = Visibility.Collapsed;
			}
			else
			{
				mLicenseKeyInvalid.Visibility = Visibility.Visible;
				mLicenseKeyValid.Visibility = Visibility.Collapsed;
			}
		}

        private void mLicenseKey_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool? wNewValue = null;
            try
            {
                // A NewValue that is not a bool makes the cast throw, leaving null, which is then
                // treated as false.
                wNewValue = (bool)e.NewValue;
            }
            catch { }

            // Only gaining focus matters; losing focus leaves the options as they are.
            if (wNewValue.GetValueOrDefault())
            {
                if (mLicenseOption.IsChecked.GetValueOrDefault() == false)
                {
                    mLicenseOption.IsChecked = true;
                }
            }
        }
    }

    /// <summary>
    /// Maps the binding parameter, not the bound value, to a SolidColorBrush.
    /// </summary>
    public class LicenseDialogColorConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance lets every binding that references it reuse one color cache.
        /// </summary>
        public static LicenseDialogColorConverter Instance = new LicenseDialogColorConverter();

        public LicenseDialogColorConverter()
        {
            mColorMap = new Dictionary<string, System.Windows.Media.Color>();
        }

        public Dictionary<string, System.Windows.Media.Color> ColorMap
        {
            get { return mColorMap; }
        }

        private Dictionary<string, System.Windows.Media.Color> mColorMap;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With a null parameter the result is a white brush.
            var wColor = System.Windows.Media.Colors.White;

            if (parameter != null)
            {
                var wData = parameter.ToString();

                // Lookup order is the cache first, then ColorConverter parsing of a named or hex
                // color such as "#FF0000", with white when parsing fails. Failures are cached too,
                // so each distinct string is parsed once.
                if (mColorMap.TryGetValue(wData, out wColor) == false)
                {
                    try
                    {
                        wColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(wData);
                    }
                    catch
                    {
                        wColor = System.Windows.Media.Colors.White;
                    }

                    mColorMap.Add(wData, wColor);
                }
            }
            // A new brush is created on every call, even for a cached color.
            return new SolidColorBrush(wColor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Turns a file name given as the binding parameter into an image from the wizard theme folder.
    /// </summary>
    public class LicenseDialogImageLoader : IValueConverter
    {
        public static LicenseDialogImageLoader Instance = new LicenseDialogImageLoader();
        
        private LicenseController mController;
        public LicenseController Controller
        {
            get { return mController; }
            set { mController = value; }
        }

        /// <summary>
        /// Missing, empty or unloadable files return UnsetValue, so the binding falls back to its
        /// default instead of showing a broken image.
        /// </summary>
        public static object LoadImage(string file, IUrl wizardResourcePath)
        {
            var wPath = Path.Combine(wizardResourcePath.ToFileSystemPath(), file); ;
            var wFile = new FileInfo(wPath);

            if (wFile.Exists && wFile.Length > 0)
            {
                var wBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                try
                {
                    wBitmapImage.BeginInit();
                    wBitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // Need to load bitmap
                    wBitmapImage.UriSource = new Uri(wFile.FullName);
                    wBitmapImage.EndInit();
                    return wBitmapImage;
                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            return DependencyProperty.UnsetValue;
        }


        /// <summary>
        /// The bound value is ignored. Without a Controller assigned, no theme path is known and
        /// UnsetValue is returned.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
                return DependencyProperty.UnsetValue;

            IUrl wPath = null;
            if (mController != null)
                wPath = (mController.UIController as LicenseUIController)?.WizardThemePath;
            else
                return DependencyProperty.UnsetValue;

            return LoadImage(parameter.ToString(), wPath);
        }

        /// <summary>
        /// Both converters are one-way; writing back from the target throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
