/*
 * First page of the registration wizard. It shows a read-only notice that an internet connection
 * is needed. Outside preview mode it clears the subheading and sets the wizard's next page to the
 * UserInfo key.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	public class RegisterUserStartDialogPage : TELTATRO.AppKit.Dialog
	{
        /// <summary>
        /// The cast throws InvalidCastException if this page is hosted in any other wizard type.
        /// </summary>
        public RegisterUserWizardDialog RegisterUserWizardDialog
        {
            get { return (RegisterUserWizardDialog)WizardDialog; }
        }

        private System.ComponentModel.IContainer components = null;
        private GroupBox mProcess;
        private RichTextBox richTextBox2;
        private TableLayoutPanel tableLayoutPanel1;

        public RegisterUserStartDialogPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the designer's texts with looked-up strings. The body text is set here and
        /// again in OnDialogInit under a different string id.
        /// </summary>
        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            mProcess.Text = S.Get(115, "Registration Process");
            this.Text = S.Get(15, "Start");
            richTextBox2.Text = S.Get(278, "You must have an active internet connection in order to register your product. On the following screen your user information will be taken then sent to the TorbeTra registration server.");
        }

        /// <summary>
        /// Preview mode changes no wizard state. Otherwise the next page is set each time this
        /// runs, so reaching this page again restores UserInfo as the next page.
        /// </summary>
        protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated (e);

			if (!PreviewMode)
			{
				WizardDialog.WizardSubheading = "";
				WizardDialog.SetNextPage("UserInfo");
				WizardDialog.MakeCancelButtonCancelButton();
			}
		}

        /// <summary>
        /// Only when not previewing; in preview mode the body keeps whatever InitLocalizedStrings
        /// set.
        /// </summary>
        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit (e);
            if (!PreviewMode)
            {
                richTextBox2.Text = S.Get(116,
                                             "You must have an active internet connection in order to register your product. On the following screen your user information will be taken then sent to the TorbeTra registration server.");
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// A group box holding the borderless read-only text, placed in a single-cell table that
		/// stretches with the page.
		/// </summary>
		private void InitializeComponent()
        {
            this.mProcess = new System.Windows.Forms.GroupBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.mProcess.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mProcess
            // 
            this.mProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mProcess.Controls.Add(this.richTextBox2);
            this.mProcess.Location = new System.Drawing.Point(3, 3);
            this.mProcess.Name = "mProcess";
            this.mProcess.Size = new System.Drawing.Size(579, 188);
            this.mProcess.TabIndex = 30;
            this.mProcess.TabStop = false;
            this.mProcess.Text = "Registration Process";
            // 
            // richTextBox2
            // 
            this.richTextBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox2.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.richTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox2.Location = new System.Drawing.Point(6, 28);
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.Size = new System.Drawing.Size(567, 154);
            this.richTextBox2.TabIndex = 28;
            this.richTextBox2.Text = "You must have an active internet connection in order to register your product. O" +
                "n the following screen your user information will be taken then sent to the Mad" +
                "Cap registration server.";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.mProcess, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(585, 194);
            this.tableLayoutPanel1.TabIndex = 31;
            // 
            // RegisterUserStartDialogPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(609, 218);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(625, 256);
            this.Name = "RegisterUserStartDialogPage";
            this.Text = "Start";
            this.mProcess.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            
        }
        #endregion
    }
}
