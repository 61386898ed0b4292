/*
 * Final page of the registration wizard, showing a congratulation message that includes the
 * program title. Outside preview mode, activation sets the heading "Registration complete" and
 * clears the subheading. It also leaves no next page, disables Back and turns the cancel button
 * into a close button, so the user can only close the wizard. The message text is set on every
 * activation, including in preview mode.
 */
using System;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
    public class RegisterUserEndDialogPage : Dialog
    {
        private System.ComponentModel.IContainer components;
        private Label mLabel;

        /// <summary>
        /// Casts WizardDialog and throws InvalidCastException if the page is hosted by another
        /// wizard type.
        /// </summary>
        protected RegisterUserWizardDialog RegisterUserWizardDialog
        {
            get
            {
                return (RegisterUserWizardDialog)WizardDialog;
            }
        }
        public RegisterUserEndDialogPage()
        {
            InitializeComponent();
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            this.Text = S.Get(15, "Start");

        }

        protected override bool OnControlClicked(Control c)
        {

            return base.OnControlClicked(c);
        }

        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            if (!PreviewMode)
            {
                WizardDialog.WizardHeading = S.Get(65,
                    "Registration complete");
                WizardDialog.WizardSubheading = "";
                WizardDialog.SetNextPage(null);
                // With Back disabled, the user cannot return to the registration step after it
                // succeeds.
                WizardDialog.BackButton.Enabled = false;

                WizardDialog.MakeCancelButtonCloseButton();
            }

            // GlobalVariables.ProgramTitle fills the {0} slot of the localized template.
            mLabel.Text = string.Format(S.Get(86, "Congratulations! You have successfully registered {0}"), GlobalVariables.ProgramTitle);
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
            this.mLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mLabel
            // 
            this.mLabel.AutoSize = true;
            this.mLabel.Location = new System.Drawing.Point( 24, 25 );
            this.mLabel.Name = "mLabel";
            this.mLabel.Size = new System.Drawing.Size( 28, 13 );
            this.mLabel.TabIndex = 24;
            this.mLabel.Text = "";
            // 
            // EnterLicenseEndDialogPage
            // 
            this.ClientSize = new System.Drawing.Size( 485, 172 );
            this.Controls.Add( this.mLabel );
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size( 434, 176 );
            this.Name = "EnterLicenseEndDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Start";
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

    }
}
