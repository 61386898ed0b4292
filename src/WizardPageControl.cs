/*
 * Base class for the licensing wizard's pages. It carries the owning LicenseWizard and a page
 * name, and supplies virtual defaults that derived pages override for navigation buttons, input
 * checks, and bag loading and saving.
 */
using System.Windows.Controls;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	public class WizardPageControl: UserControl
	{
		#region Properties
		public LicenseWizard WizardDialog
		{
			get { return mWizardDialog; }
			set { mWizardDialog = value; }
		}

		public PropertyBag PropertyBag
		{
			get { return null; }
		}

		public virtual bool CanFinish
		{
			get { return false; }
		}

		public virtual string NextPage
		{
			get { return null; }
		}

		public string PageName
		{
			get { return mPageName; }
			set { mPageName = value; }
		}
		#endregion

		#region Construction and Destruction
		public WizardPageControl()
		{
		}
		#endregion

		#region Virtual Members
		public virtual bool IsBackEnabled()
		{
			return true;
		}

		public virtual bool IsNextEnabled()
		{
			return false;
		}

		public virtual bool IsFinishEnabled()
		{
			return false;
		}

		public virtual bool ValidateInput()
		{
			// ValidateInput defaults to false, so a page that does not override it reports its
			// input as invalid.
			return false;
		}

		public virtual void LoadContentBag()
		{
		}

		public virtual void SaveContentBag()
		{
		}
		#endregion

		#region Private Variables
		private string			mPageName;
		private LicenseWizard	mWizardDialog;
		#endregion
	}
}
