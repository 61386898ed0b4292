/*
 * Shows a countdown dialog that requests an activation session when a one-second timer runs out or
 * when the user presses Request. OnDialogInit starts the timer, and SendSessionRequest stops it,
 * switches to the progress panel and runs the request on a background worker inside a progress
 * dialog. The caller sets ServiceClient and the license and product fields first, and reads
 * SessionRequestResponse after the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
	public partial class SessionRequestDialog : Dialog
	{
        #region Members
        public string LicenseKey { get; set; }
        public string ProductCode { get; set; }
        public int ProductMajorVersion { get; set; }
        public int ProductMinorVersion { get; set; }
        public string MachineID { get; set; }
        public string MachineDomain { get; set; }

        public SessionResponse SessionRequestResponse { get { return mSessionRequestResponse; }}
        public ActivationClient ServiceClient { get { return mServiceClient; } set { mServiceClient = value; } }

        /// <summary>
        /// Countdown starts at 5: ticks show 5, 4, 3, 2, 1, 0, and the sixth tick drops the counter
        /// to -1 and sends the request, about six seconds after start.
        /// </summary>
        private const int REMAINING_TIME = 5;
        private int mRemainingTime = REMAINING_TIME;
        private Timer mTimer;

        private ActivationClient mServiceClient;
        private SessionResponse mSessionRequestResponse;
        #endregion
        #region Constructor
        public SessionRequestDialog() 
		{
			InitializeComponent();

            this.DelayVisibility = false;

            // A Windows Forms timer raises Tick on the UI thread, so the countdown can touch
            // controls directly.
            mTimer = new System.Windows.Forms.Timer();
            mTimer.Interval = 1000;
            mTimer.Tick += new EventHandler(mTimer_Tick);
		}
        #endregion
        #region Methods
        private delegate void SetString(string text);

        /// <summary>
        /// Called from another thread, it re-runs itself on the control's thread through Invoke,
        /// because control text may only be set there.
        /// </summary>
        private void SetStatusString(string text)
        {
            if (mStatus.InvokeRequired == true)
            {
                SetString del = new SetString(SetStatusString);
                Invoke(del, new object[] { text });
                return;
            }

            mStatus.Text = text;
        }


        private void mTimer_Tick(object sender, EventArgs e)
        {
            SetStatusString(String.Format(S.Get(131, "Requesting Session in {0} seconds"), mRemainingTime));

            mRemainingTime--;

            if (mRemainingTime < 0)
            {
                SendSessionRequest();
            }
        }

        /// <summary>
        /// Refreshes the panels only when the timer was running, so calling it again changes
        /// nothing.
        /// </summary>
        private void StopTimer()
        {
            if (mTimer.Enabled == true)
            {
                mTimer.Enabled = false;
                mTimer.Stop();

                OnUpdateUI(this);
            }
        }

        private void SendSessionRequest()
        {
            //Go to the status / progress screen
            StopTimer();

            // Marquee style animates without a percentage, since the request reports no progress.
            mProgress.Style = ProgressBarStyle.Marquee;
            CustomBackgroundWorker bw = new CustomBackgroundWorker(ExecContext);

            bw.DoWork += new DoWorkEventHandler((c, e) =>
            {
                try
                {
                    // Result blocks the worker thread until the call completes; ServiceClient must
                    // be set beforehand, and the field written here is read through
                    // SessionRequestResponse after close.
                    mSessionRequestResponse = mServiceClient.RequestSession(this.LicenseKey, this.ProductCode, ProductMajorVersion, ProductMinorVersion, this.MachineID).Result;
                }
                catch (Exception)
                {
                    // On any failure the response field stays null, yet the dialog still ends with
                    // OK, so callers check SessionRequestResponse rather than DialogResult alone.
                    UA.Format(S.Get(129, "Unable to connect to the activation server."));
                    UA.ReportException();
                }
            });

            using (ThreadProgressDialog progressWithBackground = new ThreadProgressDialog())
            {
                progressWithBackground.BackgroundWorker = bw;
                progressWithBackground.InitLocalizedStrings();
                progressWithBackground.Text = S.Get(130, "Requesting Session...");
                // Cancelling the progress dialog cancels this one too.
                if (progressWithBackground.Run(this) == DialogResult.Cancel)
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                    return;
                }

                DialogResult = DialogResult.OK;
            }

            Close();            
        }

        #endregion
        #region overrides
        /// <summary>
        /// The Request button skips the rest of the countdown.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (c == mRequest)
            {
                SendSessionRequest();
                return true;
            }

            return base.OnControlClicked(c);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The countdown ends with the dialog, so a cancelled dialog requests no session later.
            mTimer.Stop();
            base.OnFormClosed(e);
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);

            SetStatusString(S.Get(132, "Requesting Session shortly"));
            mTimer.Start();
        }

        /// <summary>
        /// Both panels share one position, so exactly one shows: the countdown status with the
        /// Request button while the timer runs, the progress view after.
        /// </summary>
        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);

            mStatusPanel.Visible = mTimer.Enabled;
            mRequest.Visible = mTimer.Enabled;

            mRequestPanel.Visible = !mTimer.Enabled;
        }
        #endregion

        #region Strings

        /// <summary>
        /// Replaces designer texts with lookups from S by string id.
        /// </summary>
        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();

            mCancel.Text = SharedStrings.DialogCancel;
            mRequest.Text = S.Get(126, "Request");
            label1.Text = S.Get(176, "In a few moments your product will attempt to create a session on the server. You may cancel this action which will cause your product to close.");
            label2.Text = S.Get(23, "Waiting for response from vendor.example...");
            label3.Text = S.Get(194, "You may request a session immediately by pressing the 'Request' button.");
            Text = S.Get(128, "Requesting Session");
        }

        #endregion
    }
}
