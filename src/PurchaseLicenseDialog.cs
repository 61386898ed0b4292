/*
 * Shows an embedded browser on the license controller's purchase page and captures the key once
 * the purchase completes. OnDialogInit hooks the browser's navigation events and then navigates to
 * PurchaseUrl, so outside preview mode LicenseController must be set before the dialog
 * initializes. Each navigation updates the status label. When the order confirmation page loads,
 * its customer fields are copied into the property bag. If that page also has a Key element, its
 * text becomes License and the dialog closes after a confirmation message.
 */
using System;
using System.Text;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
    public partial class PurchaseLicenseDialog : Dialog
    {
        private LicenseController mLicenseController;
        public LicenseController LicenseController
        {
            get { return mLicenseController; }
            set { mLicenseController = value; }
        }

        /// <summary>
        /// Purchased key; it stays null until a confirmation page supplies a Key element.
        /// </summary>
        String mLicense;
        public String License
        {
            get { return mLicense; }
            set { mLicense = value; }
        }

        /// <summary>
        /// Read in OnDialogInit, so it takes effect only if set before the dialog initializes.
        /// </summary>
        bool mShowEvaulationKeyTitle;
        public bool ShowEvaulationKeyTitle
        {
            get { return mShowEvaulationKeyTitle; }
            set { mShowEvaulationKeyTitle = value; }
        }


        public PurchaseLicenseDialog()
        {
            InitializeComponent();
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            mMessage.Text = S.Get(5 ,"You are now connected to the TorbeTra ecommerce website:");
            this.Text = S.Get(6 ,"Purchase License");
        }

        protected override bool OnControlClicked (System.Windows.Forms.Control c)
        {
            return base.OnControlClicked (c);
        }
        protected override void OnDialogActivated (System.EventArgs e)
        {
            base.OnDialogActivated (e);
        }
        protected override void OnDialogInit (System.EventArgs e)
        {
            base.OnDialogInit (e);

            // Initial connecting text, which the Navigated handler replaces.
            mMessage.Text = S.Get(1 ,"Connecting to the TorbeTra eCommerce WebSite...");


            mBrowser.Navigated += ( mBrowser_Navigated ); 
	        mBrowser.DocumentCompleted += ( mBrowser_DocumentCompleted );

            if ( mShowEvaulationKeyTitle )
            this.Text = S.Get(113 ,"Evaluation Expiring");

            if (!this.PreviewMode)
            {
                String url = mLicenseController.PurchaseUrl; 
                mBrowser.Navigate(url);
            }
        }



        void mBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Url u = new Url(mBrowser.Url.ToString());
            // Only the order confirmation page is examined; every other loaded page is ignored.
            if (u.ToString().StartsWith("https://www.vendor.example/store/orderconfirmation.aspx"))
            {
                String [] fieldIds = new String []
                {   "ZipCode",
	                "Company",
	                "FirstName",
 	                "MiddleInitial",
	                "LastName",
                  
	                "Address1",
	                "Address2",
	                "State",
	                "Country",
	                "Phone",
                };
                // Values already in the bag are kept, so page values only fill gaps, and fields
                // missing from the page are skipped.
                foreach (String fieldId in fieldIds)
                {
                    HtmlElement element = mBrowser.Document.GetElementById(fieldId);
                    if (element != null)
                        if (this.PropertyBag.GetString(fieldId) == null)
                            this.PropertyBag[fieldId] = element.InnerText;
                }

                HtmlElement key = mBrowser.Document.GetElementById("Key");
                if (key != null)
                {
                    // The caller reads this value through License after the dialog closes.
                    mLicense = key.InnerText;
              
                    this.UA.Format(S.Get(2 ,"Congratulations, you have successfully purchased a license key for {0}"), GlobalVariables.ProgramTitle);
                    this.UA.ConfirmOK();
                    this.CloseDialog();
                }
            }
        }

        void mBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            String url = mLicenseController.PurchaseUrl; 
            // A navigation whose address equals PurchaseUrl is shown as a failed connection in
            // bold red; any other address shows the connected message.
            if (e.Url.Equals(url))
            {
                
                mMessage.Text = S.Get(3 ,"Failed to connect to the TorbeTra eCommerce WebSite");
                // Derives a bold copy of the label's current font.
                mMessage.Font = new System.Drawing.Font( mMessage.Font , System.Drawing.FontStyle.Bold );
                mMessage.ForeColor = System.Drawing.Color.Red;
                return;
            }
           
            mMessage.Text = S.Get(4 ,"You are now connected to the TorbeTra eCommerce WebSite");
        }

        protected override void OnDialogVisible (System.EventArgs e)
        {
            base.OnDialogVisible (e);
        }
        protected override void OnSelectedIndexChanged (System.Windows.Forms.Control c)
        {
            base.OnSelectedIndexChanged (c);
        }
        protected override void OnUpdateUI (System.Windows.Forms.Control c)
        {
            base.OnUpdateUI (c);
        }
        protected override void OnValidateInput (System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateInput (e);
        }
    }
}
