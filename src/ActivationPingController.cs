/*
 * Runs a low-priority background thread that repeatedly pings the activation service for one
 * licensed session and raises SessionTimedOut once consecutive failures span the configured
 * timeout. Callers construct the controller, call Start, then call Shutdown or Dispose, which stop
 * the thread through a shared flag, a wake-up event, Abort and Join. Start also subscribes to
 * network availability changes, and each change restarts the ping thread with a cleared failure
 * count.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using System.Threading;
using TELTATRO.ActivationCommonKit;

namespace TELTATRO.LicensingKit
{
	/// <summary>
	/// Pings Activation Codee.
	/// </summary>
	public class ActivationPingController : Controller, IDisposable
	{
		#region Property

		public bool HasNetwork
		{ get { return GlobalVariables.OperatingSystem.HasWorkingNetworkInterface(); } }

		public int SessionID
		{ get { return mSessionID; } }

		public ActivationClient ServiceClient
		{ get { return mServiceClient; } }

		#endregion

		#region Class Member

		bool mContinuePing;
		int mPingRate;
		int mTimeout;
		/// <summary>
		/// Consecutive failures only; a successful ping resets it to zero.
		/// </summary>
		int mFailedPingCount;

		int mAppMajorVersion;

		int mAppMinorVersion;

		int mSessionID;
		string mLicenseKey;
		string mProductCode;

		System.Windows.Forms.Control mRefWindow;

		ActivationClient mServiceClient;

		Thread mPingThread;
		AutoResetEvent mThreadReset;

		public event EventHandler SessionTimedOut;
		#endregion
		
		#region Constructors

		public ActivationPingController(int pingRate, int timeout, string licenseKey, int majorVersion, int minorVersion, int sessionID)
		{
			// No URL or proxy is passed on to ActivationClient here.
			Initialize(pingRate, timeout, licenseKey, majorVersion, minorVersion, sessionID, null);
		}

		public ActivationPingController(int pingRate, int timeout, string licenseKey, int majorVersion, int minorVersion, int sessionID, string clientUrl)
		{
			Initialize(pingRate, timeout, licenseKey, majorVersion, minorVersion, sessionID, clientUrl);
		}

		public ActivationPingController(int pingRate, int timeout, string licenseKey, int majorVersion, int minorVersion, int sessionID, string clientUrl, string productCode, WebProxy proxy)
		{
			Initialize(pingRate, timeout, licenseKey, majorVersion, minorVersion, sessionID, clientUrl, proxy);
			// Set after Initialize; when left null, PingServer falls back to the brand's product
			// code.
			mProductCode = productCode;
		}



		#endregion

		#region Startup

		private void Initialize(int pingRate, int timeout, string licenseKey, int majorVersion, int minorVersion, int sessionID, string clientUrl, WebProxy proxy = null)
		{
			mPingRate = pingRate;
			mTimeout = timeout;
			mLicenseKey = licenseKey;
			mAppMajorVersion = majorVersion;
			mAppMinorVersion = minorVersion;
			mSessionID = sessionID;
			mThreadReset = new AutoResetEvent(false);
			mServiceClient = new ActivationClient(clientUrl, proxy);
		}

		public void Start(System.Windows.Forms.Control refWindow)
		{
			NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
			mRefWindow = refWindow;
			StartPing();
		}

		private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			StartPing();
		}


		private void ResetValues()
		{
			mFailedPingCount = 0;
			mContinuePing = true;
		}

		private void StartPing()
		{
			// Without a network or client no thread starts; a later network availability change
			// calls this again.
			if (!HasNetwork || mServiceClient == null)
				return;

			try
			{
				// The old thread is stopped before ResetValues so two loops never share the flag
				// and failure counter.
				if (mPingThread != null) StopPingThread();
				ResetValues();
				mPingThread = new Thread(PingServer);
				mPingThread.Priority = ThreadPriority.Lowest;
				mPingThread.IsBackground = true;
				mPingThread.Start();
			}
			catch (Exception ex)
			{
				ExecContext.LogException("Failed to start the ping thread {0}", ex.Message);
			}
		}

		#endregion

		#region Methods to contact the server

		private void PingServer()
		{
			bool pingResult = false;
			int pingRate = mPingRate;
			string productCode = mProductCode ?? Branding.GetProductCodeForBrand(Branding.Name);
			string machineFingerprint = LicenseController.MachineFingerprint;
			// mTimeout is taken as minutes, while pingRate is used as milliseconds below.
			TimeSpan timeout = new TimeSpan(0, mTimeout, 0);

			mFailedPingCount = 0;
			while (mContinuePing)
			{
				try
				{
					if (GlobalVariables.OperatingSystem.IsConnectedToInternet())
						pingResult = mServiceClient.SessionPing(mLicenseKey, productCode, mAppMajorVersion, mAppMinorVersion, machineFingerprint, mSessionID).Result;
					else
						pingResult = false;
				}
				catch (ThreadAbortException)
				{
					// Thrown by the Abort in StopPingThread; it ends the loop.
					break;
				}
				catch (Exception)
				{
					pingResult = false;
				}

				if (!pingResult)
				{
					mFailedPingCount++;
					// Fires after failures times pingRate reaches the timeout, e.g. pingRate 60000
					// and timeout 5 give 5 failures (300000 ms = 5 min); with no subscriber the
					// loop keeps pinging.
					if (new TimeSpan(0, 0, 0, 0, pingRate * mFailedPingCount) >= timeout && SessionTimedOut != null)
					{
						SessionTimedOut.DynamicInvoke(this, new EventArgs());
						return;
					}
				}
				else
				{
					mFailedPingCount = 0;
				}

				// Waits pingRate milliseconds, but StopPingThread's Set wakes it early so the
				// cleared flag is seen at once.
				mThreadReset.WaitOne(pingRate);
			}
		}

		#endregion

		#region Shutdown methods

		public void Shutdown()
		{
			try
			{
				StopPingThread();
			}
			finally
			{
				// Runs even if stopping throws, so the session id is always marked -1.
				mSessionID = -1;
			}
		}

		/// <summary>
		/// Every exception is swallowed, so a thread that was never started is ignored.
		/// </summary>
		private void StopPingThread()
		{
			try
			{
				mContinuePing = false;
				mThreadReset.Set();
				mPingThread.Abort();
				mPingThread.Join();
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region IDisposable Members

		~ActivationPingController()
		{
			Dispose(false);
		}


		protected void Dispose(bool disposing)
		{
			// The finalizer passes false, so cleanup happens only through Dispose().
			if (mIsDisposed || !disposing)
				return;

			// A new delegate instance still unsubscribes, since delegates compare by target and
			// method.
			NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

			if (mPingThread != null)
			{
				// Shutdown runs only if a ping thread was ever created.
				Shutdown();
				mPingThread = null;
			}

			if (mThreadReset != null)
			{
				mThreadReset.Close();
				mThreadReset = null;
			}

			if (mServiceClient != null)
			{
				mServiceClient.Dispose();
				mServiceClient = null;
			}

			mIsDisposed = true;
		}

		private bool mIsDisposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
