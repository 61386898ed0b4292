/*
 * Runs product activation as a wizard page. When shown, it leaves no next page or finish action
 * set and records the program title under ProductKey. Starting the page's background thread
 * switches the progress bar to marquee and writes the UI languages into the accept bag. The thread
 * then sends the key, user details and machine identity from the root property bag to the
 * activation service and stores the reply in mActivationStatus. When the thread finishes,
 * CheckMessage reads that reply to report a failure, start a trial, or verify and save the
 * activation code before advancing to the End page.
 */
using System;
using System.Text;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.ActivationCommonKit;
using System.Net;

namespace TELTATRO.LicensingKit
{
    public partial class EnterLicenseRegisterDialogPage : Dialog
    {
        /// <summary>
        /// Accept property bag, taken when the background thread starts; only its UILanguages entry
        /// is written here.
        /// </summary>
        PropertyBag mBag;
        /// <summary>
        /// Reply from the activation service. It is reset to null before each call and stays null
        /// on any exception, which CheckMessage reports as a failed activation.
        /// </summary>
        AppActivation mActivationStatus;

        public EnterLicenseWizardDialog EnterLicenseWizardDialog
        {
            get { return (EnterLicenseWizardDialog)WizardDialog; }
        }

        public EnterLicenseRegisterDialogPage()
        {
            InitializeComponent();
            // Turns on the base dialog's background thread; its task and completion hooks are
            // overridden below.
            this.DelayVisibility = false;
            this.EnableBackgroundThread = true;
            this.EnableWhileBackgroundThreadRunningTimer = true;
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            label2.Text = S.Get(23, "Waiting for response from vendor.example...");
            this.Text = S.Get(15, "Start");
            label1.Text = S.Get(270 ,"Attempting to activate your product. Please wait while we contact TorbeTra Software.");
        }

        protected override void OnClosed(EventArgs e) { base.OnClosed(e); }
        protected override bool OnControlClicked (Control c){ return base.OnControlClicked(c); }
        protected override void OnDialogDeactivated (EventArgs e) { base.OnDialogDeactivated (e); }
        protected override void OnDialogActivated (EventArgs e)
        {
            base.OnDialogActivated (e);
            if (!this.PreviewMode)
                WizardDialog.WizardSubheading = S.Get(75,"Activating Product");

            // With neither a next page nor a finish action set, moving on is left to CheckMessage
            // once the reply is in.
            if (!this.PreviewMode)
            {
                // automatically go to next page after the activation is done
                WizardDialog.SetNextPage(null);
                WizardDialog.FinishAction = null;
            }

            // set current program title

            if (!this.PreviewMode)
            {
                RootDialog.PropertyBag["ProductKey"] = GlobalVariables.ProgramTitle;
            }
        }
        protected override void OnDialogInit(EventArgs e) { base.OnDialogInit (e); }
        protected override void OnDialogVisible (EventArgs e) { base.OnDialogVisible (e); }
        protected override void OnSelectedIndexChanged (Control c) { base.OnSelectedIndexChanged (c); }
        protected override void OnUpdateUI (Control c) { base.OnUpdateUI (c); }
        protected override void OnValidateInput (System.ComponentModel.CancelEventArgs e) { base.OnValidateInput (e); }

        protected override void OnStartBackgroundThread(EventArgs e)
        {
            // The marquee animates without a value while the request is pending; it is switched
            // back to Blocks when the thread finishes.
            mProgress.Style = ProgressBarStyle.Marquee;
            
            if (!this.PreviewMode)
            {
                mBag = RootDialog.AcceptPropertyBag;
                // The language list is stored as one string joined with ';'.
                mBag["UILanguages"] = StringManager.Languages.Save(";");
            }
            
            base.OnStartBackgroundThread(e);
        }

        /// <summary>
        /// Runs after the background task has finished. The bar is reset to Blocks with zero
        /// progress before the reply is interpreted.
        /// </summary>
        protected override void OnBackgroundThreadFinished(EventArgs e)
        {
            mProgress.Style = ProgressBarStyle.Blocks;
            SetProgress(0, 0);
            CheckMessage();
        }

        protected void CheckMessage()
        {
           
            // A null reply means StartRegisterProcess caught an exception, so the error message
            // quotes ExecContext.LastException.
            if ( mActivationStatus == null )
            {
                UA.Format (S.Get(103 ,"Failed to activate product.\n\nProblem could be network related, please try again later.\n\nInternal error messsage: {0}") , ExecContext.LastException.Message );
                UA.ReportException();
                return;
            }

            // Any status other than Ok or EvaluationApproved is a rejection. The license is marked
            // not OK and the controller reports it. The dialog then closes with Abort, except for
            // TrialAlreadyStarted, where the wizard stays open.
            if ( mActivationStatus.Status != ActivationStatusCode.Ok && mActivationStatus.Status != ActivationStatusCode.EvaluationApproved )
            {
                EnterLicenseWizardDialog.LicenseOK = false;
                EnterLicenseWizardDialog.LicenseController.ReportActivationError(mActivationStatus , UA);
              
                if (mActivationStatus.Status != ActivationStatusCode.TrialAlreadyStarted)
                    CloseDialog(DialogResult.Abort);
               
            }
            else
            {
                // we have an approved trial
                if ( mActivationStatus.Status == ActivationStatusCode.EvaluationApproved )
                {
                    // An approved trial resets the trial values, marks the wizard as licensed and
                    // in trial, and clears the page history before routing to End.
                    EnterLicenseWizardDialog.LicenseController.ResetTrialKeyValues (null);
                    EnterLicenseWizardDialog.LicenseOK = true;
                    EnterLicenseWizardDialog.InTrial = true;

                    WizardDialog.ClearPageHistory();
                    WizardDialog.SetNextPage("End");
                    // Advances only when the Next button is enabled; otherwise End is only set as
                    // the next page.
                    if (WizardDialog.NextButton.Enabled )
                    WizardDialog.GoNext();
                }
                else
                {
                    /* varify this activation code belongs */
                    String licenseKey = RootDialog.PropertyBag.GetString("LicenseKey");
                    String email = RootDialog.PropertyBag.GetString("EmailAddress");
                    String model = TELTATRO.CoreKit.Branding.GetProductCodeForBrand ( TELTATRO.CoreKit.Branding.Name );
                    
                    String activationCode = mActivationStatus.ActivationCode;

                    // An Ok reply is accepted only if the returned code verifies against the
                    // license key, machine fingerprint, email, brand product code and major/minor
                    // version read here.
                    bool result = EnterLicenseWizardDialog.LicenseController.VerifyActivationCode(
                                    activationCode,
                                    licenseKey,
                                    LicenseController.MachineFingerprint,
                                    email, model, 
                                    TELTATRO.AppKit.Application.Shared.Version.Major , 
                                    TELTATRO.AppKit.Application.Shared.Version.Minor
                                    );

                    if (result == false)
                    {
                        UA.Format(S.Get(166 ,"Received activation code from vendor.example but the code is not correct.\n\nPlease contact TorbeTra Software for further assistance.")); 
                        UA.ReportException();
                    }
                    else
                    {
                        // On success the code is saved to the license data file.
                        // Subscription-warning days and evaluation checks are copied only when the
                        // reply carries them, so absent values leave the stored ones as they were.
                        EnterLicenseWizardDialog.LicenseController.DataFile.ActivationCodeXml = mActivationStatus.ActivationCode;

                        if ( mActivationStatus.WarnSubscriptionDaysLeft.HasValue) 
                            EnterLicenseWizardDialog.LicenseController.DataFile.WarnSubscriptionDaysLeft = mActivationStatus.WarnSubscriptionDaysLeft;

                        if ( mActivationStatus.EvaluationOnlineActivationChecks.HasValue)
                        {
                            EnterLicenseWizardDialog.LicenseController.DataFile.EvaluationOnlineActivationChecks = mActivationStatus.EvaluationOnlineActivationChecks;
                            // The evaluation activation count starts at 1, which counts this
                            // activation.
                            EnterLicenseWizardDialog.LicenseController.DataFile.EvaluationOnlineActivationCount = 1; // assume they are doing one
                        }

                        EnterLicenseWizardDialog.LicenseController.DataFile.ActivationDate = DateTime.Now;

                        // all is well with the key we are done
                        WizardDialog.SetNextPage("End");
                        if (WizardDialog.NextButton.Enabled )
                            WizardDialog.GoNext();
                    }
                }

            }
        }

        protected override void OnDoBackgroundThreadTask(EventArgs e)
        {
            StartRegisterProcess();
        }

        /// <summary>
        /// Runs on the background thread. Inputs come from the root property bag, plus the local IP
        /// address, machine name, fingerprint and network domain.
        /// </summary>
        protected void StartRegisterProcess()
        {
            String licenseKey = RootDialog.PropertyBag.GetString("LicenseKey");
            String email = RootDialog.PropertyBag.GetString("EmailAddress");
            String firstname = RootDialog.PropertyBag.GetString("FirstName");
            String lastname = RootDialog.PropertyBag.GetString("LastName");
            String ipaddress = NetworkHelpers.GetIPAddress();
            String computername = Environment.MachineName;
            String fingerprint = LicenseController.MachineFingerprint;
            String networkDomain = NetworkHelpers.GetNetworkDomainName();

           String model = Branding.GetProductCodeForBrand(Branding.Name);
           UpdateVersion version = new UpdateVersion(TELTATRO.AppKit.Application.Shared.Version);
           mActivationStatus = null;

            try
            {
                bool useProxy = RootDialog.PropertyBag.GetBoolean("UseProxyConnection", false);
                WebProxy proxy = null;
                if (useProxy)
                {
                    String proxyAddress = RootDialog.PropertyBag.GetString("ProxyAddress");
                    String proxyPortText = RootDialog.PropertyBag.GetString("ProxyPort");
                    bool proxyAuthentication = RootDialog.PropertyBag.GetBoolean("ProxyEnableAuthentication", false);
                    int proxyPort;
                    // Port text that does not parse, such as empty or "abc", falls back to 80;
                    // "8080" gives port 8080.
                    if (!int.TryParse(proxyPortText, out proxyPort))
                        proxyPort = 80;
                    proxy = new WebProxy(proxyAddress, proxyPort);
                    // Credentials are attached only when proxy authentication is enabled in the
                    // bag.
                    if (proxyAuthentication)
                    {
                        String proxyUsername = RootDialog.PropertyBag.GetString("ProxyUsername");
                        String proxyPassword = RootDialog.PropertyBag.GetString("ProxyPassword");
                        proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    }
                }

                // A null proxy means none is passed to the client. Result blocks this thread until
                // the service replies.
                using (ActivationClient client = new ActivationClient(EnterLicenseWizardDialog.LicenseController.ServiceClient.Path, proxy))
                {
                    mActivationStatus = client.ActivateProduct(licenseKey, model, version, fingerprint, computername, networkDomain, email, firstname, lastname, ipaddress, ActivationCode.CurrentActivationRequestVersion).Result;
                }

                // After a call through a proxy returns without an exception, the controller's own
                // service client is reinitialized with the same proxy.
                if (proxy != null)
                    EnterLicenseWizardDialog.LicenseController.ServiceClient.ReinitializeClient(proxy);
            }
            catch (Exception e)
            {
                // Any failure, including a bad proxy address, leaves mActivationStatus null and
                // records the exception.
                ExecContext.LastException = e;
            }
        }
    }
}
