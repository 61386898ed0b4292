/*
 * Final page of the activation wizard, shown once activation has succeeded. Outside preview mode
 * it sets the heading, clears the next page and page history, marks both LicenseOK and
 * RegistrationOK on the owning wizard, sets the finish action to "close-success" and disables
 * Cancel. It then reads the entered key from the root property bag and picks one of two
 * congratulation texts, depending on whether the license controller reports the key as a trial
 * extender. The other overrides only forward to the base dialog.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.LicensingKit {
  public partial class EnterLicenseEndDialogPage : Dialog {
    #region Ctors, dtors, and Initializers

    public EnterLicenseEndDialogPage()
    {
      InitializeComponent();
    }

    public override void InitLocalizedStrings()
    {
      base.InitLocalizedStrings();

      Text							= S.Get(15, "Start");
    }
    #endregion

    #region Public methods
    #endregion

    #region Internal methods
    #endregion


    #region helper methods

    /// <summary>
    /// Casts the generic wizard owner to the licensing wizard; the cast throws if this page is
    /// hosted by any other wizard type.
    /// </summary>
    protected EnterLicenseWizardDialog EnterLicenseWizardDialog
    {
      get { return (EnterLicenseWizardDialog) WizardDialog; }
    }

    #endregion



    protected override bool OnControlClicked(Control c)
    {
      return base.OnControlClicked(c);
    }

    #region DialogActivated

    protected override void OnDialogActivated(EventArgs e)
    {
      base.OnDialogActivated(e);

      if ( !PreviewMode )
      {
        WizardDialog.WizardHeading		= S.Get(59, "Activation complete");
        WizardDialog.WizardSubheading	= "";
        WizardDialog.SetNextPage(null);
				
        // Setting RegistrationOK as well keeps the wizard's cancel handler from asking for
        // confirmation, since it only asks when the license is OK but registration is not.
        EnterLicenseWizardDialog.LicenseOK			= true;
        EnterLicenseWizardDialog.RegistrationOK		= true;
        WizardDialog.ClearPageHistory();
        // The wizard's accept-button handler matches "close-success" and closes with OK, choosing
        // between InTrial and LicenseOK by the same trial-extender check used below.
        WizardDialog.FinishAction				= "close-success";
        WizardDialog.EnableCancelButton(false);
      }

      // Read in preview mode too; the key stored under "LicenseKey" decides which message is
      // shown.
      string key = this.RootDialog.PropertyBag.GetString("LicenseKey");

      if ( this.EnterLicenseWizardDialog.LicenseController.IsTrialExtender(key) )
      {
        mLabel.Text = string.Format(S.Get(60, "Congratulations! You have successfully extended your trial for {0}"), GlobalVariables.ProgramTitle);
      }
      else
      {
        mLabel.Text = string.Format(S.Get(64, "Congratulations! You have successfully activated {0}"), GlobalVariables.ProgramTitle);
      }
    }
    #endregion

    protected override void OnDialogInit(EventArgs e)
    {
      base.OnDialogInit (e);
    }

    protected override void OnDialogVisible(EventArgs e)
    {
      base.OnDialogVisible(e);
    }

    #region SelectedIndexChanged
    protected override void OnSelectedIndexChanged(Control c)
    {
      base.OnSelectedIndexChanged(c);
    }
    #endregion

    #region UpdateUI
    protected override void OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
    }
    #endregion

    protected override void OnValidateInput(CancelEventArgs e)
    {
      base.OnValidateInput(e);
    }
  }
}
