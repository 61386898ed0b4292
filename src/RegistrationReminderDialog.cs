/*
 * Reminder dialog with three buttons. Register returns OK and is the accept button; Remind Me
 * Later returns Cancel and is the cancel button; Don't Ask Again also returns Cancel but first
 * sets DontRemind. A caller tells the last two apart by reading DontRemind. The message text comes
 * from Controller.RegisterBenefits when a controller is given.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;


namespace TELTATRO.LicensingKit
{
	public class RegistrationReminderDialog : TELTATRO.AppKit.Dialog
	{
        public LicenseController Controller { get; set; }
        /// <summary>
        /// Becomes true only when Don't Ask Again is clicked; nothing here resets it.
        /// </summary>
        public bool DontRemind { get; set; }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button mRegister;
        private Button mRemind;
        private Label mRegistrationText;
        private Button mDontRemind;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

        public RegistrationReminderDialog()
        {
            InitializeComponent();
        }

		public override void InitLocalizedStrings()
		{
            base.InitLocalizedStrings();
            mRegister.Text = S.Get(122, "Register");
            mRemind.Text = S.Get(123, "Remind Me Later");
            mDontRemind.Text = S.Get(124, "Don't Ask Again");
            this.Text = S.Get(125, "Registration Reminder");
		}

        private void DontAskAgain() 
        {
            DontRemind = true;
        }

        /// <summary>
        /// For the Don't Ask Again button it returns true without calling the base handler. Every
        /// other control goes to the base.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (c == mDontRemind)
            {
                DontAskAgain();
                return true;                
            }
            return base.OnControlClicked (c);
        }

        /// <summary>
        /// With a null Controller the label keeps its designer state, which sets no text.
        /// </summary>
        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit (e);

            if (Controller != null) 
            {
                mRegistrationText.Text = Controller.RegisterBenefits;
            }
        }
	
		protected override void OnAcceptInput(EventArgs e)
		{
			base.OnAcceptInput (e);
		}
		#region Windows Form Designer generated code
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

		/// <summary>
		/// The message label sits above a one-row, three-column button bar whose middle column
		/// stretches. The dialog grows and shrinks with its content.
		/// </summary>
		private void InitializeComponent()
        {
            this.mRegister = new System.Windows.Forms.Button();
            this.mRemind = new System.Windows.Forms.Button();
            this.mRegistrationText = new System.Windows.Forms.Label();
            this.mDontRemind = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mRegister
            // 
            this.mRegister.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mRegister.AutoSize = true;
            this.mRegister.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mRegister.Location = new System.Drawing.Point(3, 3);
            this.mRegister.Name = "mRegister";
            this.mRegister.Size = new System.Drawing.Size(136, 28);
            this.mRegister.TabIndex = 1;
            this.mRegister.Text = "Register";
            this.mRegister.UseVisualStyleBackColor = true;
            // 
            // mRemind
            // 
            this.mRemind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mRemind.AutoSize = true;
            this.mRemind.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mRemind.Location = new System.Drawing.Point(145, 3);
            this.mRemind.Name = "mRemind";
            this.mRemind.Size = new System.Drawing.Size(136, 28);
            this.mRemind.TabIndex = 2;
            this.mRemind.Text = "Remind Me Later";
            this.mRemind.UseVisualStyleBackColor = true;
            // 
            // mRegistrationText
            // 
            this.mRegistrationText.AutoSize = true;
            this.mRegistrationText.Dock = System.Windows.Forms.DockStyle.Left;
            this.mRegistrationText.Location = new System.Drawing.Point(3, 3);
            this.mRegistrationText.Name = "mRegistrationText";
            this.mRegistrationText.Size = new System.Drawing.Size(300, 80);
            this.mRegistrationText.TabIndex = 0;
            // 
            // mDontRemind
            // 
            this.mDontRemind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mDontRemind.AutoSize = true;
            this.mDontRemind.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mDontRemind.Location = new System.Drawing.Point(287, 3);
            this.mDontRemind.Name = "mDontRemind";
            this.mDontRemind.Size = new System.Drawing.Size(136, 28);
            this.mDontRemind.TabIndex = 3;
            this.mDontRemind.Text = "Don\'t Ask Again";
            this.mDontRemind.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.mRegister, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.mDontRemind, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.mRemind, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 116);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(426, 34);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.mRegistrationText, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(438, 150);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // RegistrationReminderDialog
            // 
            this.AcceptButton = this.mRegister;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.mRemind;
            this.ClientSize = new System.Drawing.Size(456, 174);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "RegistrationReminderDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Registration Reminder";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
