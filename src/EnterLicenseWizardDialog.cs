/*
 * Licensing wizard that builds the activation page set, seeds a property bag and records the
 * outcome in its flags. The constructor registers pages under the names the pages route by, and,
 * if a saved proxy file exists and enables a proxy, copies its settings into the bag, which is
 * also set as the accept bag. OnDialogInit loads a stored key from the license data file or,
 * failing that, the user registry, verifies it into LicenseOK and loads user details. Each
 * validated page is saved to the accept bag; once the controller reports activation, proxy values
 * go to the proxy file and the rest to the user registry. The accept button maps the finish action
 * onto InTrial, InFreeReview or LicenseOK.
 */
using TELTATRO.AppKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;


namespace TELTATRO.LicensingKit {
  public class EnterLicenseWizardDialog : WizardDialog {
    #region Ctors, dtors, and Initializers

    #region Instance Fields

    /// <summary>
    /// Not assigned within this class; OnDialogInit and the pages dereference it without a null
    /// check, so it has to be set before the wizard runs outside preview mode.
    /// </summary>
    protected LicenseController mLicenseController;
    /// <summary>
    /// True once a key has been verified or accepted; combined with mRegistrationOK false it makes
    /// cancelling ask for confirmation.
    /// </summary>
    protected bool mLicenseOK;
    /// <summary>
    /// Set true by the End page, which stops the cancel confirmation.
    /// </summary>
    protected bool mRegistrationOK;
    /// <summary>
    /// Set by the accept button for the "try" finish action and for a trial-extender key on
    /// "close-success".
    /// </summary>
    protected bool mInTrial;
    protected bool mInFreeReview;

    #endregion Instance Fields

    public LicenseController LicenseController
    {
      get { return mLicenseController; }
      set { mLicenseController = value; }
    }

    public bool InTrial
    {
      get { return mInTrial; }
      set { mInTrial = value; }
    }

    public bool LicenseOK
    {
      get { return mLicenseOK; }
      set { mLicenseOK = value; }
    }

    public bool RegistrationOK
    {
      get { return mRegistrationOK; }
      set { mRegistrationOK = value; }
    }

    public bool InFreeReview
    {
      get { return mInFreeReview; }
      set { mInFreeReview = value; }
    }

    public EnterLicenseWizardDialog()
    {
      ShowCheckBox.Visible = false;

      // The front page differs by brand, but both variants are registered as "FrontPage".
      if (Branding.Name == Brand.TordeNor)
      {
        AddPage(new EnterLicenseContributorFrontPageDialogPage(), "FrontPage");
      }
      else
      {
        AddPage(new EnterLicenseFrontPageDialogPage(), "FrontPage");
      }
      AddPage(new EnterLicenseStartDialogPage(), "Start");
      AddPage(new EnterLicenseSelectMethodDialogPage(), "SelectMethod");
      AddPage(new EnterLicenseActivationUserInfoDialogPage(), "UserInfo");

      // The proxy page is built with "Register", the same page SelectMethod routes to when no
      // proxy is used.
      AddPage(new ProxyDialogPage("Register"), "Proxy");
      AddPage(new EnterLicenseRegisterDialogPage(), "Register");
      AddPage(new EnterLicenseSkipDialogPage(), "Skip");
      AddPage(new EnterLicensePhoneDialogPage(), "Phone");
      AddPage(new EnterLicenseEndDialogPage(), "End");

      Url iconUrl = new Url("resources:Images/EnterLicenseWizardIcon.ico");
      WizardIcon = AppKit.ExternalImageManager.Shared.GetImage(iconUrl, false, false);

      WizardHeading = string.Format(S.Get(109, "Please activate your copy of {0}"), AppKit.Application.Shared.Title);
      WizardSubheading = "";
      FinishAction = null;

      Text = S.Get(110, "Activate Program");

      PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
      PropertyBag["ProductKey"] = GlobalVariables.ProgramTitle;

      // Default value "web" matches the Tag of the Internet radio button on the method page.
      PropertyBag["Method"] = "web";

      ProxyDataFile proxyDataFile = new ProxyDataFile();

      // Proxy fields are seeded only when the saved file exists and enables a proxy; the
      // credentials only when authentication is also on.
      if (proxyDataFile.SourceUrl.DoesFileExist())
      {
        if (proxyDataFile.UseProxyConnection)
        {
          PropertyBag["ProxyEnableAuthentication"] = proxyDataFile.EnableAuthentication;
          PropertyBag["ProxyAddress"] = proxyDataFile.Address;
          PropertyBag["ProxyPort"] = proxyDataFile.Port;

          if (proxyDataFile.EnableAuthentication)
          {
            PropertyBag["ProxyUsername"] = proxyDataFile.Username;
            PropertyBag["ProxyPassword"] = proxyDataFile.Password;
          }
        }
      }

      AcceptPropertyBag = PropertyBag;
    }
    #endregion

    #region Public methods
    #endregion

    protected override void OnAfterGoNext(EventArgs e)
    {

    }

    protected override void OnAfterGoBack(EventArgs e)
    {

    }

    public override void OnValidatePageInput(Dialog sender, System.ComponentModel.CancelEventArgs e)
    {
      // Base validation runs first; if it or the page set Cancel, nothing is saved.
      base.OnValidatePageInput(sender, e);

      if (e.Cancel)
      {
        return;
      }

      sender.SaveToPropertyBag(AcceptPropertyBag);

      // Settings are persisted only once the controller reports activation; before that, pages
      // only add values to the bag.
      if (LicenseController.IsActivated)
      {
        // Save all of the settings for next time.
        LicenseController.DataFile.SetFromPropertyBag(AcceptPropertyBag);

        // Maps property-bag names to the controller's registry value names for the key, email and
        // name entries.
        Dictionary<string, string> pairs = new Dictionary<string, string>();
        pairs["LicenseKey"] = LicenseController.LicenseKeyName;
        pairs["EmailAddress"] = LicenseController.RegistryEmailAddress;
        pairs["FirstName"] = LicenseController.RegistryFirstName;
        pairs["LastName"] = LicenseController.RegistryLastName;

        ProxyDataFile proxyDataFile = new ProxyDataFile();
        proxyDataFile.SetFromPropertyBag(AcceptPropertyBag);

        // The proxy file is written only when the values taken from the bag changed it.
        if (proxyDataFile.IsDirty)
        {
          proxyDataFile.Save();
        }

        // remove the proxy settings from the property bag so that they don't get added to the user registry.

        AcceptPropertyBag.TryRemove(new PropertyPath("UseProxyConnection"));
        AcceptPropertyBag.TryRemove(new PropertyPath("ProxyAddress"));
        AcceptPropertyBag.TryRemove(new PropertyPath("ProxyPort"));
        AcceptPropertyBag.TryRemove(new PropertyPath("ProxyEnableAuthentication"));
        AcceptPropertyBag.TryRemove(new PropertyPath("ProxyUsername"));
        AcceptPropertyBag.TryRemove(new PropertyPath("ProxyPassword"));
        AcceptPropertyBag.TryRemove(new PropertyPath("SaveCredentials"));

        // Receives the bag after the proxy entries were stripped above, together with the name
        // mapping.
        LicenseController.UserLicenseRegistry.Set(AcceptPropertyBag, pairs);
      }
    }

    protected override void OnAcceptInput(EventArgs e)
    {
      base.OnAcceptInput(e);
    }

    protected override bool OnControlClicked(Control c)
    {
      if (c == AcceptButton)
      {
        // Example: after the End page sets "close-success", a trial-extender key in the bag sets
        // InTrial, any other key sets LicenseOK, and the dialog closes with OK.
        if (FinishAction == "try")
        {
          mInTrial = true;
          CloseDialog(DialogResult.OK);
        }
        else if (FinishAction == "freereview")
        {
          mInFreeReview = true;
          CloseDialog(DialogResult.OK);
        }
        else if (FinishAction == "close-success")
        {
          string key = this.RootDialog.PropertyBag.GetString("LicenseKey");

          if (this.LicenseController.IsTrialExtender(key))
          {
            mInTrial = true;
          }
          else
          {
            mLicenseOK = true;
          }
          CloseDialog(DialogResult.OK);
        }
        else
        {
          // With any other finish action, including none, the license is marked OK without
          // closing, and the steps below show the End page.
          mLicenseOK = true;
        }

        // History and next page are cleared before selecting "End", so it has neither a Back nor a
        // Next target.
        ClearPageHistory();
        SetNextPage(null);
        FinishAction = null;

        SelectPage("End");
        OnUpdateUI(null);
        return true;
      }

      return base.OnControlClicked(c);
    }

    protected override void OnDialogInit(EventArgs e)
    {
      base.OnDialogInit(e);

      Text = string.Format(S.Get(111, "Activate {0}"), GlobalVariables.ProgramTitle);


      if (!PreviewMode)
      {
        // The data file's key takes precedence; the registry entry named by LicenseKeyName is
        // consulted only when the file holds none. If both are null or empty, LicenseOK keeps its
        // value and no key is put in the bag.
        string key = LicenseController.DataFile.LicenseKey;

        if (string.IsNullOrEmpty(key))
        {
          key = LicenseController.UserLicenseRegistry.GetString(LicenseController.LicenseKeyName, string.Empty);

          if (!string.IsNullOrEmpty(key))
          {
            mLicenseOK = LicenseController.VerifyUserKey(key);
            PropertyBag["LicenseKey"] = key;
          }
        }
        else
        {
          mLicenseOK = LicenseController.VerifyUserKey(key);

          // With a file key, the file's other settings are copied into the bag as well.
          this.LicenseController.DataFile.CopyToPropertyBag(PropertyBag);
        }

        // User details always come from the registry, and an entry that is absent becomes an empty
        // string.
        PropertyBag["EmailAddress"] = LicenseController.UserLicenseRegistry.GetString(LicenseController.RegistryEmailAddress, string.Empty);
        PropertyBag["FirstName"] = LicenseController.UserLicenseRegistry.GetString(LicenseController.RegistryFirstName, string.Empty);
        PropertyBag["LastName"] = LicenseController.UserLicenseRegistry.GetString(LicenseController.RegistryLastName, string.Empty);
      }
    }

    protected override void OnDialogVisible(EventArgs e)
    {
      base.OnDialogVisible(e);
    }

    protected override void OnUpdateUI(Control c) {
      base.OnUpdateUI(c);
    }

    protected override void OnCancelDialog(CancelEventArgs e)
    {
      // Confirmation is asked only when a key was accepted but registration is not finished; a No
      // answer sets Cancel and skips the base handling.
      if ( !mRegistrationOK && mLicenseOK )
      {
        StringBuilder message = new StringBuilder();

        message.AppendLine(S.Get(112, "Are you sure you want to cancel the product activation?"));
        UA.Message = message.ToString();

        if ( !UA.ConfirmYesNo() )
        {
          e.Cancel = true;
          return;
        }
      }

      base.OnCancelDialog(e);
    }

    #region Internal methods

    #endregion Internal methods
  }
}
