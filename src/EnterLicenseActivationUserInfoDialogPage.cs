/*
 * Collects the email address, first name and last name needed for product activation on one wizard
 * page. On each activation it calls LoadFromPropertyBag with the root dialog's AcceptPropertyBag.
 * Outside preview mode it then picks the next page from the root property bag's UseProxyConnection
 * flag. When the wizard moves forward, OnValidateInput checks the three fields in a fixed order
 * and cancels the step at the first failure.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
    public class EnterLicenseActivationUserInfoDialogPage : Dialog
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox sync_FirstName;
        private Label label7;
        private TextBox sync_EmailAddress;
        private Label label10;
        private TextBox sync_LastName;
        private Label label2;

        public EnterLicenseActivationUserInfoDialogPage()
        {
            InitializeComponent();
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            label1.Text = S.Get(42, "First Name:");
            label7.Text = S.Get(32, "Email:");
            label10.Text = S.Get(51, "Last Name:");
            this.Text = S.Get(15, "Start");
            label2.Text = S.Get(265, "The following information is required in order to complete your product activation. ");
        }

        protected override bool OnControlClicked(Control c)
        {
            return base.OnControlClicked(c);
        }

        protected override void OnDialogActivated(EventArgs e)
        {
            // Runs on every activation, in preview mode too, and before the base activation
            // handler.
            LoadFromPropertyBag(RootDialog.AcceptPropertyBag);
            base.OnDialogActivated(e);

            if (!PreviewMode)
            {
                WizardDialog.WizardSubheading = S.Get(37,
                "Enter your information. (Items in bold are required)");

                // A missing key reads as false, so the wizard routes to "Register" unless
                // UseProxyConnection is set true.
                bool useProxy = RootDialog.PropertyBag.GetBoolean("UseProxyConnection", false);
                string nextAction = null;
                if (useProxy)
                {
                    nextAction = "Proxy";
                }
                else
                {
                    nextAction = "Register";
                }

                // Clearing FinishAction leaves the next-page route as the only way forward from
                // this page.
                WizardDialog.FinishAction = null;
                WizardDialog.SetNextPage(nextAction);
                WizardDialog.MakeCancelButtonCancelButton();
            }

            // Focus goes to the first name box even in preview mode.
            sync_FirstName.Select();
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }

        protected override void OnTextEditingEnded(Control c)
        {
            base.OnTextEditingEnded(c);
        }

        protected override void OnSelectedIndexChanged(Control c)
        {
            // A selection change gets the same handling as a finished text edit before the base
            // handler sees it.
            this.OnTextEditingEnded(c);
            base.OnSelectedIndexChanged(c);
        }

        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Going back skips every check, so the user can leave with empty or malformed fields.
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }

            // Each failing check sets e.Cancel and returns, so later checks are skipped and the
            // wizard stays on this page.
            if (!this.ValidateNonEmpty( this.sync_EmailAddress, S.Get(38, "Email Address") ))
            {
                e.Cancel = true;
                return;
            }

            if (!this.ValidateNonEmpty( this.sync_FirstName, S.Get(39, "First Name") ))
            {
                e.Cancel = true;
                return;
            }

            if (!this.ValidateNonEmpty( this.sync_LastName, S.Get(40, "Last Name") ))
            {
                e.Cancel = true;
                return;
            }

            // The format check runs last, after the address is known to be non-empty.
            if (!this.ValidateEmailAddress( this.sync_EmailAddress, false, S.Get(38, "Email Address"), false ))
            {
                e.Cancel = true;
                return;
            }

            base.OnValidateInput(e);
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
            this.sync_FirstName = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.sync_EmailAddress = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.sync_LastName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label1.Location = new System.Drawing.Point( 21, 70 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 71, 13 );
            this.label1.TabIndex = 1;
            this.label1.Text = "First Name:";
            // 
            // sync_FirstName
            // 
            this.sync_FirstName.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.sync_FirstName.Location = new System.Drawing.Point( 117, 67 );
            this.sync_FirstName.Name = "sync_FirstName";
            this.sync_FirstName.Size = new System.Drawing.Size( 329, 20 );
            this.sync_FirstName.TabIndex = 0;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label7.Location = new System.Drawing.Point( 21, 122 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 41, 13 );
            this.label7.TabIndex = 36;
            this.label7.Text = "Email:";
            // 
            // sync_EmailAddress
            // 
            this.sync_EmailAddress.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.sync_EmailAddress.Location = new System.Drawing.Point( 117, 119 );
            this.sync_EmailAddress.Name = "sync_EmailAddress";
            this.sync_EmailAddress.Size = new System.Drawing.Size( 329, 20 );
            this.sync_EmailAddress.TabIndex = 3;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label10.Location = new System.Drawing.Point( 21, 96 );
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size( 71, 13 );
            this.label10.TabIndex = 44;
            this.label10.Text = "Last Name:";
            // 
            // sync_LastName
            // 
            this.sync_LastName.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.sync_LastName.Location = new System.Drawing.Point( 117, 93 );
            this.sync_LastName.Name = "sync_LastName";
            this.sync_LastName.Size = new System.Drawing.Size( 329, 20 );
            this.sync_LastName.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 21, 9 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 425, 40 );
            this.label2.TabIndex = 45;
            this.label2.Text = "The following information is required in order to complete your product activatio" +
                "n. ";
            // 
            // EnterLicenseActivationUserInfoDialogPage
            // 
            this.ClientSize = new System.Drawing.Size( 468, 216 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.sync_LastName );
            this.Controls.Add( this.label10 );
            this.Controls.Add( this.sync_EmailAddress );
            this.Controls.Add( this.label7 );
            this.Controls.Add( this.sync_FirstName );
            this.Controls.Add( this.label1 );
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size( 476, 254 );
            this.Name = "EnterLicenseActivationUserInfoDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion

    }
}
