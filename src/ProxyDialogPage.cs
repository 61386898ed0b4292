/*
 * Collects a proxy server address, port and optional credentials on a wizard page, and lets the
 * wizard advance only after a test request through that proxy succeeds. The constructor stores the
 * target page and builds the controls, and InitLocalizedStrings then overwrites the designer's
 * default captions. Each activation points the wizard at NextPage unless in preview. OnUpdateUI
 * ties the credential fields to the authentication checkbox. OnValidateInput checks the fields in
 * order and then probes the network, cancelling at the first failure.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
    /// <summary>
    /// The proxy dialog page.
    /// </summary>
    public class ProxyDialogPage : Dialog
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox sync_ProxyPassword;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox sync_ProxyUsername;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox sync_ProxyPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox sync_ProxyAddress;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox sync_ProxyEnableAuthentication;
        private System.Windows.Forms.CheckBox sync_SaveCredentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyDialogPage" /> class.
        /// </summary>
        public ProxyDialogPage()
            : this("Register")
        {
        }

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            
            this.groupBox2.Text = S.Get(185, "Authentication(Optional)");
            this.sync_ProxyEnableAuthentication.Text = S.Get(186, "Enable Authentication");
            this.label3.Text = S.Get(179, "Password");
            this.label4.Text = S.Get(180, "Username");
            this.groupBox1.Text = S.Get(187, "Proxy server");
            this.label1.Text = S.Get(188, "Port");
            this.label5.Text = S.Get(189, "Address");
            this.sync_SaveCredentials.Text = S.Get(181, "Save Credentials");

            this.Text = S.Get(190, "Proxy");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyDialogPage" /> class.
        /// </summary>
        /// <param name="nextPage">The next page.</param>
        public ProxyDialogPage(string nextPage)
        {
            // Stored before the controls exist; OnDialogActivated hands it to the wizard on every
            // activation, so changing it later takes effect on the next activation.
            this.NextPage = nextPage;
      
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the next page.
        /// </summary>
        public string NextPage { get; set; }

        /// <summary>
        /// Called when [dialog activated].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            // In preview mode there is no wizard to configure, but focus still goes to the address
            // box.
            if (!this.PreviewMode)
            {
                this.WizardDialog.WizardSubheading = S.Get(191, "Enter the proxy server information");
                
                this.WizardDialog.SetNextPage(NextPage);
                this.WizardDialog.MakeCancelButtonCancelButton();
            }

            sync_ProxyAddress.Select();
        }

        /// <summary>
        /// Called when [update UI].
        /// </summary>
        /// <param name="c">The <see cref="System.Windows.Forms.Control"/> instance containing the event data.</param>
        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
            // All three credential controls follow the checkbox, so they are editable only while
            // authentication is enabled.
            this.sync_ProxyUsername.Enabled = this.sync_ProxyEnableAuthentication.Checked;
            this.sync_ProxyPassword.Enabled = this.sync_ProxyEnableAuthentication.Checked;
            this.sync_SaveCredentials.Enabled = this.sync_ProxyEnableAuthentication.Checked;

            // Clears a checked Save Credentials box once authentication is switched off, so a
            // disabled control is never left checked.
            if (!sync_ProxyEnableAuthentication.Checked && this.sync_SaveCredentials.Checked)
                this.sync_SaveCredentials.Checked = false; 
        }

        /// <summary>
        /// Called when [validate input].
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnValidateInput(CancelEventArgs e)
        {
            // Moving back skips every check and the network probe, so the user can leave the page
            // with incomplete input.
            if (this.WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }

            // The checks run address, port, then username and password, and the first one that
            // fails cancels and stops the rest.
            if (!this.ValidateNonEmpty(sync_ProxyAddress, S.Get(192, "Proxy Address")))
            {
                e.Cancel = true;
                return;
            }

            // Validate port
            if (!this.ValidateInteger(sync_ProxyPort, S.Get(193, "Proxy Port"), false))
            {
                e.Cancel = true;
                return;
            }

            // Username and password are required only when authentication is enabled; otherwise
            // their text is ignored here and in the probe.
            if (this.sync_ProxyEnableAuthentication.Checked)
            {
                if (!this.ValidateNonEmpty(sync_ProxyUsername, S.Get(183, "Proxy Username")))
                {
                    e.Cancel = true;
                    return;
                }

                if (!this.ValidateNonEmpty(sync_ProxyPassword, S.Get(184, "Proxy Password")))
                {
                    e.Cancel = true;
                    return;
                }
            }

            // ok, let's test something
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                try
                {
                    string server = sync_ProxyAddress.Text;
                    int port = 80;
                    // TryParse writes port whether or not it succeeds, so the initial 80 only
                    // survives if parsing succeeds with that value; text it cannot parse leaves 0.
                    int.TryParse(sync_ProxyPort.Text, out port);

                    System.Net.WebProxy proxy = new System.Net.WebProxy(server, port);
                    // Credentials are attached only with authentication enabled, matching the
                    // validation above.
                    if (sync_ProxyEnableAuthentication.Checked)
                        proxy.Credentials = new System.Net.NetworkCredential(sync_ProxyUsername.Text, sync_ProxyPassword.Text);

                    client.Proxy = proxy;

                    string url = @"http://www.vendor.example/index.asp";
                    // Opening the stream and disposing it at once is enough to prove the proxy
                    // forwards the request; the response body is never read.
                    client.OpenRead(new Uri(url)).Dispose();
                }
                catch (Exception)
                {
                    // Any failure, whether a bad address, refused credentials or no connection,
                    // ends up in this one message, with the program title filling {0}.
                    this.UA.Format(S.Get(162, "Failed to contact the activation service at vendor.example.\n\nYour firewall might be blocking {0} from accessing the Internet\nor you might not have an Internet connection."), GlobalVariables.ProgramTitle);
                    this.UA.ReportException();
                    // Cancelling keeps the wizard on this page so the user can correct the
                    // settings.
                    e.Cancel = true;
                    return;
                }
            }

            // Base validation runs only after every field check and the probe have succeeded.
            base.OnValidateInput(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.sync_ProxyEnableAuthentication = new System.Windows.Forms.CheckBox();
			this.sync_ProxyPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.sync_ProxyUsername = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.sync_ProxyPort = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.sync_ProxyAddress = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.sync_SaveCredentials = new System.Windows.Forms.CheckBox();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.sync_SaveCredentials);
			this.groupBox2.Controls.Add(this.sync_ProxyEnableAuthentication);
			this.groupBox2.Controls.Add(this.sync_ProxyPassword);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.sync_ProxyUsername);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Location = new System.Drawing.Point(21, 100);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(422, 145);
			this.groupBox2.TabIndex = 48;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Authentication(Optional)";
			// 
			// sync_ProxyEnableAuthentication
			// 
			this.sync_ProxyEnableAuthentication.AutoSize = true;
			this.sync_ProxyEnableAuthentication.Location = new System.Drawing.Point(9, 28);
			this.sync_ProxyEnableAuthentication.Name = "sync_ProxyEnableAuthentication";
			this.sync_ProxyEnableAuthentication.Size = new System.Drawing.Size(130, 17);
			this.sync_ProxyEnableAuthentication.TabIndex = 0;
			this.sync_ProxyEnableAuthentication.Text = "Enable Authentication";
			this.sync_ProxyEnableAuthentication.UseVisualStyleBackColor = true;
			// 
			// sync_ProxyPassword
			// 
			this.sync_ProxyPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.sync_ProxyPassword.Location = new System.Drawing.Point(117, 86);
			this.sync_ProxyPassword.Name = "sync_ProxyPassword";
			this.sync_ProxyPassword.PasswordChar = '*';
			this.sync_ProxyPassword.Size = new System.Drawing.Size(293, 20);
			this.sync_ProxyPassword.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(19, 89);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "Password";
			// 
			// sync_ProxyUsername
			// 
			this.sync_ProxyUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.sync_ProxyUsername.Location = new System.Drawing.Point(117, 60);
			this.sync_ProxyUsername.Name = "sync_ProxyUsername";
			this.sync_ProxyUsername.Size = new System.Drawing.Size(293, 20);
			this.sync_ProxyUsername.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(19, 63);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(55, 13);
			this.label4.TabIndex = 1;
			this.label4.Text = "Username";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.sync_ProxyPort);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.sync_ProxyAddress);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Location = new System.Drawing.Point(21, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(422, 82);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Proxy server";
			// 
			// sync_ProxyPort
			// 
			this.sync_ProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.sync_ProxyPort.Location = new System.Drawing.Point(117, 49);
			this.sync_ProxyPort.Name = "sync_ProxyPort";
			this.sync_ProxyPort.Size = new System.Drawing.Size(293, 20);
			this.sync_ProxyPort.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(19, 52);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(26, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Port";
			// 
			// sync_ProxyAddress
			// 
			this.sync_ProxyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.sync_ProxyAddress.Location = new System.Drawing.Point(117, 23);
			this.sync_ProxyAddress.Name = "sync_ProxyAddress";
			this.sync_ProxyAddress.Size = new System.Drawing.Size(293, 20);
			this.sync_ProxyAddress.TabIndex = 1;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(19, 26);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(45, 13);
			this.label5.TabIndex = 0;
			this.label5.Text = "Address";
			// 
			// sync_SaveCredentials
			// 
			this.sync_SaveCredentials.AutoSize = true;
			this.sync_SaveCredentials.Location = new System.Drawing.Point(22, 116);
			this.sync_SaveCredentials.Name = "sync_SaveCredentials";
			this.sync_SaveCredentials.Size = new System.Drawing.Size(106, 17);
			this.sync_SaveCredentials.TabIndex = 5;
			this.sync_SaveCredentials.Text = "Save Credentials";
			this.sync_SaveCredentials.UseVisualStyleBackColor = true;
			// 
			// ProxyDialogPage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(460, 257);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.MinimumSize = new System.Drawing.Size(476, 290);
			this.Name = "ProxyDialogPage";
			this.Text = "Proxy";
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
