/*
 * Registers the user with a remote service on a background thread while showing a marquee progress
 * bar. OnDoBackgroundThreadTask calls StartRegisterProcess, which reads the license key from the
 * controller's data file and the user details from the root property bag. It calls
 * ServiceClient.RegisterUser and waits for the result, storing it in mRegistrationStatus. After
 * the thread finishes, OnBackgroundThreadFinished resets the bar and calls CheckMessage.
 * CheckMessage either reports an error or marks the controller as registered and moves to the
 * "End" page.
 */
using System;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
    public class RegisterUserRegisterDialogPage : Dialog
    {
        /// <summary>
        /// Written by the background task and read in OnBackgroundThreadFinished. It keeps its
        /// prior value (false initially) when RegisterUser throws, which makes CheckMessage report
        /// a failure.
        /// </summary>
        bool mRegistrationStatus;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private ProgressBar mProgress;
        private Label label2;

        public RegisterUserWizardDialog RegisterUserWizardDialog
        {
            get
            {
                return (RegisterUserWizardDialog)WizardDialog;
            }
        }

        /// <summary>
        /// Gives the base class this page's own bar, which SetProgress(0, 0) resets after the task.
        /// </summary>
        public override ProgressBar ProgressBar
        {
            get
            {
                return mProgress;
            }
        }
        public RegisterUserRegisterDialogPage()
        {
            InitializeComponent();
            // These flags are set after InitializeComponent, so the controls exist before any
            // background work can start.
            this.DelayVisibility = false;
            this.EnableBackgroundThread = true;
            this.EnableWhileBackgroundThreadRunningTimer = true;
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            label2.Text = S.Get(23, "Waiting for response from contoso.example...");
            this.Text = S.Get(15, "Start");
            label1.Text = S.Get(266, "Attempting to activate your product. Please wait while we contact Contoso Labs.");


        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        protected override bool OnControlClicked(Control c)
        {
            return base.OnControlClicked(c);
        }

        protected override void OnDialogDeactivated(EventArgs e)
        {
            base.OnDialogDeactivated(e);
        }

        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            if (!PreviewMode)
            {
                WizardDialog.WizardSubheading = S.Get(114,
                    "Registering Product");

                // While registration runs there is neither a next page nor a finish action.
                // CheckMessage sets "End" only on success.
                WizardDialog.SetNextPage(null);
                WizardDialog.FinishAction = null;
            }
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }

        protected override void OnSelectedIndexChanged(Control c)
        {
            base.OnSelectedIndexChanged(c);
        }

        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }


            base.OnValidateInput(e);
        }

        protected override void OnStartBackgroundThread(EventArgs e)
        {
            // Marquee style shows ongoing activity because the task gives no measurable progress.
            mProgress.Style = ProgressBarStyle.Marquee;
            base.OnStartBackgroundThread(e);
        }

        protected override void OnBackgroundThreadFinished(EventArgs e)
        {
            // The bar goes back to block style and zero before the outcome is checked.
            mProgress.Style = ProgressBarStyle.Blocks;
            SetProgress(0, 0);
            this.CheckMessage();
        }

        protected void CheckMessage()
        {
            // On failure the page reports an error through UA and stays put, with no next page
            // set.
            if (!mRegistrationStatus)
            {
                UA.Format(S.Get(169, "There was an error connecting to the registration server.\n\nPlease contact Contoso Labs for further assistance."));
                UA.ReportException();
                return;
            }

            // The next page must be "End" before GoNext can move there.
            WizardDialog.SetNextPage("End");
            RegisterUserWizardDialog.LicenseController.IsRegistered = true;
            // If Next is disabled, the page stays where it is even though "End" is set as the next
            // page.
            if (WizardDialog.NextButton.Enabled)
            {
                WizardDialog.GoNext();
                // Clearing the history after the move means the page history no longer lists the
                // pages behind "End".
                WizardDialog.ClearPageHistory();
            }
        }

        protected override void OnDoBackgroundThreadTask(EventArgs e)
        {
            this.StartRegisterProcess();
        }

        protected void StartRegisterProcess()
        {
            // Only the key comes from the controller's data file. The other values come from root
            // property bag keys filled by earlier pages, such as EmailAddress, FirstName and
            // LastName.
            string key = RegisterUserWizardDialog.LicenseController.DataFile.LicenseKey;
            string emailaddress = RootDialog.PropertyBag.GetString("EmailAddress");
            string firstname = RootDialog.PropertyBag.GetString("FirstName");
            string lastname = RootDialog.PropertyBag.GetString("LastName");
            string middleinitial = RootDialog.PropertyBag.GetString("MiddleInitial");
            string address1 = RootDialog.PropertyBag.GetString("Address1");
            string address2 = RootDialog.PropertyBag.GetString("Address2");
            string city = RootDialog.PropertyBag.GetString("City");
            string state = RootDialog.PropertyBag.GetString("State");
            string zipcode = RootDialog.PropertyBag.GetString("ZipCode");
            string country = RootDialog.PropertyBag.GetString("Country");
            string company = RootDialog.PropertyBag.GetString("Company");
            string phone = RootDialog.PropertyBag.GetString("Phone");

            string ipaddress = NetworkHelpers.GetIPAddress();
            string computername = System.Environment.MachineName;
            string fingerprint = LicenseController.MachineFingerprint;
            string networkDomainName = NetworkHelpers.GetNetworkDomainName();
            string productcode = Branding.GetProductCodeForBrand(Branding.Name);
            int major = AppKit.Application.Shared.Version.Major;
            int minor = AppKit.Application.Shared.Version.Minor;

            try
            {
                // Reading Result blocks this background thread until the service call completes. A
                // failure in the call surfaces as an AggregateException, which the catch below
                // stores. The fifth argument is passed as an empty string.
                mRegistrationStatus = RegisterUserWizardDialog.LicenseController.ServiceClient.RegisterUser(key,
                    productcode,
                    major,
                    minor,
                    String.Empty,
                    firstname,
                    lastname,
                    middleinitial,
                    emailaddress,
                    address1,
                    address2,
                    city,
                    state,
                    zipcode,
                    country,
                    company,
                    phone).Result;
                
            }
            catch (Exception e)
            {
                // The exception is kept on ExecContext and mRegistrationStatus is not assigned
                // here, so CheckMessage takes its failure branch.
                this.ExecContext.LastException = e;
            }
        }
        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && ( components != null ))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.mProgress = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 12, 11 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 600, 58 );
            this.label1.TabIndex = 25;
            this.label1.Text = "Attempting to activate your product. Please wait while we contact Contoso Labs." +
                "";
            // 
            // mProgress
            // 
            this.mProgress.Location = new System.Drawing.Point( 12, 88 );
            this.mProgress.Name = "mProgress";
            this.mProgress.Size = new System.Drawing.Size( 236, 18 );
            this.mProgress.TabIndex = 26;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point( 12, 69 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 240, 13 );
            this.label2.TabIndex = 27;
            this.label2.Text = "Waiting for response from contoso.example...";
            // 
            // EnterLicenseRegisterDialogPage
            // 
            this.ClientSize = new System.Drawing.Size( 622, 245 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.mProgress );
            this.Controls.Add( this.label1 );
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size( 630, 279 );
            this.Name = "EnterLicenseRegisterDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
    }
}
