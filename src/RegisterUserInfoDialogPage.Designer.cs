using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LicensingKit
{
	partial class RegisterUserInfoDialogPage
	{
		#region Windows Forms Designer generated code

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.mFirstNameLabel = NewLabel("mFirstNameLabel", 12, true);
			this.sync_FirstName = NewTextBox("sync_FirstName", 12, 0);
			this.mMiddleInitialLabel = NewLabel("mMiddleInitialLabel", 38, false);
			this.sync_MiddleInitial = NewTextBox("sync_MiddleInitial", 38, 1);
			this.mLastNameLabel = NewLabel("mLastNameLabel", 64, true);
			this.sync_LastName = NewTextBox("sync_LastName", 64, 2);
			this.mEmailAddressLabel = NewLabel("mEmailAddressLabel", 90, true);
			this.sync_EmailAddress = NewTextBox("sync_EmailAddress", 90, 3);
			this.mAddress1Label = NewLabel("mAddress1Label", 116, false);
			this.sync_Address1 = NewTextBox("sync_Address1", 116, 4);
			this.sync_Address2 = NewTextBox("sync_Address2", 142, 5);
			this.mCityLabel = NewLabel("mCityLabel", 168, false);
			this.sync_City = NewTextBox("sync_City", 168, 6);
			this.mStateLabel = NewLabel("mStateLabel", 194, false);
			this.sync_State = NewTextBox("sync_State", 194, 7);
			this.mZipCodeLabel = NewLabel("mZipCodeLabel", 220, false);
			this.sync_ZipCode = NewTextBox("sync_ZipCode", 220, 8);
			this.mCountryLabel = NewLabel("mCountryLabel", 246, false);
			this.sync_Country = NewTextBox("sync_Country", 246, 9);
			this.mCompanyLabel = NewLabel("mCompanyLabel", 272, false);
			this.sync_Company = NewTextBox("sync_Company", 272, 10);
			this.mPhoneLabel = NewLabel("mPhoneLabel", 298, false);
			this.sync_Phone = NewTextBox("sync_Phone", 298, 11);
			// 
			// RegisterUserInfoDialogPage
			// 
			this.ClientSize = new System.Drawing.Size(468, 330);
			this.MinimizeBox = false;
			this.Name = "RegisterUserInfoDialogPage";
			this.Text = "Start";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Label NewLabel(string name, int top, bool required)
		{
			Label label = new Label();
			label.AutoSize = true;
			if (required)
				label.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			label.Location = new Point(21, top + 3);
			label.Name = name;
			this.Controls.Add(label);
			return label;
		}

		private TextBox NewTextBox(string name, int top, int tabIndex)
		{
			TextBox textBox = new TextBox();
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBox.Location = new Point(117, top);
			textBox.Name = name;
			textBox.Size = new Size(329, 20);
			textBox.TabIndex = tabIndex;
			this.Controls.Add(textBox);
			return textBox;
		}

		#endregion

		private Label mFirstNameLabel;
		private TextBox sync_FirstName;
		private Label mMiddleInitialLabel;
		private TextBox sync_MiddleInitial;
		private Label mLastNameLabel;
		private TextBox sync_LastName;
		private Label mEmailAddressLabel;
		private TextBox sync_EmailAddress;
		private Label mAddress1Label;
		private TextBox sync_Address1;
		private TextBox sync_Address2;
		private Label mCityLabel;
		private TextBox sync_City;
		private Label mStateLabel;
		private TextBox sync_State;
		private Label mZipCodeLabel;
		private TextBox sync_ZipCode;
		private Label mCountryLabel;
		private TextBox sync_Country;
		private Label mCompanyLabel;
		private TextBox sync_Company;
		private Label mPhoneLabel;
		private TextBox sync_Phone;
	}
}
