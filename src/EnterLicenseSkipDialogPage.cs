using System;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// The wizard's "Skip" page. It is registered by name and nothing navigates to it; it offers
	/// no next page, so the wizard can only finish or go back from it.
	/// </summary>
	public class EnterLicenseSkipDialogPage : Dialog
	{
		public EnterLicenseSkipDialogPage()
		{
			this.ClientSize = new System.Drawing.Size(468, 172);
			this.MinimizeBox = false;
			this.Name = "EnterLicenseSkipDialogPage";
			this.Text = "Start";
		}

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if (!PreviewMode)
				WizardDialog.SetNextPage(null);
		}
	}
}
