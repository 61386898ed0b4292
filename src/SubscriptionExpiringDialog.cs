/*
 * Shows a license-expiry notice with Not Now and Buy Now buttons whose message, title and button
 * texts the caller can replace before showing it; afterwards BuyNowClicked tells which button
 * closed it.
 */
using System;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LicensingKit
{
	public partial class SubscriptionExpiringDialog : Dialog
	{
        #region Members
        public string Message { get; set; }
        public bool BuyNowClicked { get; set; }
        #endregion
        #region Constructor
        public SubscriptionExpiringDialog()
		{
			InitializeComponent();
		}
        #endregion
        #region Overrides
        /// <summary>
        /// Both buttons close with OK, since the designer gives Not Now that result, so
        /// BuyNowClicked is the only way to tell them apart.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (mBuyNow == c)
            {
                BuyNowClicked = true;
                CloseDialog(DialogResult.OK);
                return true;
            }

            return base.OnControlClicked(c);
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);

            // A null or empty Message falls back to the default expiry text from S.
            if (String.IsNullOrEmpty(Message))
            {
                mMessage.Text = S.Get(408, "Your license will expire in a few days. Please click Buy Now or contact Sales:\n+1-555-0100 Option 1\nsales@vendor.example");
            }
            else
            {
                mMessage.Text = Message;
            }
        }
        #endregion
        #region Methods
        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            Text = S.Get(134, "Subscription Expiring");
            mBuyNow.Text = S.Get(410, "Buy Now");
            mOk.Text = S.Get(409, "Not Now");
        }

        /// <summary>
        /// These setters overwrite texts that InitLocalizedStrings also sets, so they hold only if
        /// called after it.
        /// </summary>
        public void SetExpiredStrings(bool isSubscription)
        {
            if (isSubscription)
            {
                Text = S.Get(170, "Subscription Expired");
            }
            else
            {
                Text = S.Get(171, "Evaluation Expired");
            }
        }

        public void SetRenewStrings()
        {
            mBuyNow.Text = S.Get(405, "Renew");
        }

        public void SetBuyNowString()
        {
            mBuyNow.Text = S.Get(406, "Buy Now");
        }

        public void SetClosedString()
        {
            mOk.Text = S.Get(407, "Close");
        }
        #endregion
    }
}
