/*
 * Runs the license-entry wizard over an optional parent window, copies its trial and free-review
 * flags to the shared controller and reduces the outcome to one bool; errors go to a message
 * helper picked from the caller's object.
 */
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
    public class LicenseUIController : ILicenseUIController
    {
        public ILicenseController Controller { get; set; }
        public IUrl WizardIcon { get; set; }
        public IUrl WizardThemePath { get; set; }
        public string WizardColorTheme { get; set; }
        public bool RunDialog(object refw)
        {
            using (EnterLicenseWizardDialog dialog = new EnterLicenseWizardDialog())
            {
                dialog.LicenseController = Controller as LicenseController;
                if (WizardIcon != null)
                {
                    dialog.WizardIcon = TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(WizardIcon, false);
                }

                System.Windows.Forms.Control refControl = refw as System.Windows.Forms.Control;
                // Only a hidden, non-null parent centers the dialog on screen; a null refw keeps
                // the dialog's own start position.
                if (refControl != null && ! refControl.Visible)
                {
                    dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                }

                dialog.Run(refControl);

                // Written back before returning so later checks on Controller see the trial or
                // free-review choice.
                Controller.InTrial       = dialog.InTrial;
                Controller.InFreeReview  = dialog.InFreeReview;

                // && binds first: LicenseOK with IsActivated false and no trial gives false, while
                // InTrial alone gives true.
                return dialog.LicenseOK && Controller.IsActivated || dialog.InTrial || dialog.InFreeReview;
            }
        }

        public void ShowErrorDialog(string errorMessage, object refw, object activationError)
        {
            TELTATRO.AppKit.UserAssistent userMessage = null;
            // A control becomes the owner, an existing UserAssistent is reused, and anything else,
            // including null, gets a default one.
            System.Windows.Forms.Control refControl = refw as System.Windows.Forms.Control;
            if (refControl != null)
            {
                userMessage = new TELTATRO.AppKit.UserAssistent(refControl);
            }
            else
            {
                userMessage = refw as TELTATRO.AppKit.UserAssistent;
                if (userMessage == null)
                {
                    userMessage = new TELTATRO.AppKit.UserAssistent();
                }
            }
            userMessage.Format(errorMessage);
            userMessage.ReportException();
        }
    }
}
