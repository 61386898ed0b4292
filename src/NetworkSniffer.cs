/*
 * Counts other running copies on the local network over UDP: each copy broadcasts its user key,
 * listens on a port, and answers announcements that carry the same key. Start hooks the
 * network-change events and calls BeginSniffing, which binds the receiving socket, arms the
 * receive loop (BeginListen, ReceiveCallback, BeginListen again), starts the timers and sends a
 * first broadcast. Replies and announcements are timestamped per sender address in two
 * dictionaries. CheckConcurrentUsers and CheckTorbeTraUsers turn those timestamps into counts and
 * raise the change events. Hearing its own broadcast sets mSocketsOK; until then the 60-second
 * timer shows a dialog that lets the user retry or quit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using System.Text;

namespace TELTATRO.LicensingKit
{
	public class NetworkSniffer : Controller
	{
        /// <summary>
        /// Owner of the warning dialog. Start sets it, and RunBlockWarning reads IsDisposed on it,
        /// so Start must run before any broadcast can fail.
        /// </summary>
        Control mOwner = null;
        int mMaxUserCount = 0;
        /// <summary>
        /// Sent in every announcement and reply. An incoming message with the same key gets a reply
        /// or counts as a concurrent user.
        /// </summary>
        string mUserKey = ""; 
        /// <summary>
        /// Bound by BeginSniffing. ReceiveCallback and the listen thread stop handling data once
        /// Shutdown sets it to null.
        /// </summary>
        UdpClient mReceiver;
        UdpClient mSender;
        IAsyncResult mReceiveAsync; 
        System.Windows.Forms.Timer mBlockingTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();
        bool mDebug = false;
        Thread mListenThread = null;
        /// <summary>
        /// Set true when this copy receives its own broadcast, or after the warning dialog closes.
        /// mBlockingTimer_Tick shows the warning while it is false.
        /// </summary>
        bool mSocketsOK = false;

        /// <summary>
        /// Starting port. BeginSniffing moves it past ports that can't be bound, and Broadcast and
        /// SendReply both send to the resulting value.
        /// </summary>
        int mListenPort = 7001;

        /// <summary>
        /// The address that the sniffer's announcement is sent to: the limited broadcast by
        /// default, or a single address such as 127.0.0.1.
        /// </summary>
        public string BroadcastAddress { get; set; } = "255.255.255.255";

        public int ListenPort 
        {
            get 
            {
                return mListenPort;
            }
            set 
            {
                mListenPort = value;
            }
        }

        public int MaxUserCount 
        {
            get 
            {
                return mMaxUserCount;
            }
            set 
            {
                mMaxUserCount = value;
            }
        }

        /// <summary>
        /// Refreshed from HasNetwork by BeginSniffing, the address-change handler and both Forms
        /// timer ticks. BeginListen does nothing while it is false.
        /// </summary>
        bool mHasNetwork = false;
        int mCurrentUserCount = 0;
        int mCurrentTorbeTraUserCount = 0;
        /// <summary>
        /// Counts open warning dialogs. While it is above zero, timer ticks do nothing and same-key
        /// replies don't trigger a recount.
        /// </summary>
        int mInDialog = 0;

        /// <summary>
        /// Time of the last same-key reply from each address. Entries are overwritten and never
        /// removed, so only the age test in CheckConcurrentUsers decides whether an address counts.
        /// </summary>
        Dictionary<IPAddress, DateTime> mConcurrentUsers = new Dictionary<IPAddress, DateTime>();
        /// <summary>
        /// Time of the last different-key reply, or the last announcement from another machine with
        /// any key, per address.
        /// </summary>
        Dictionary<IPAddress, DateTime> mTorbeTraUsers = new Dictionary<IPAddress,DateTime>();

        /// <summary>
        /// Passed as the async state so ReceiveCallback can recover the socket and endpoint that
        /// BeginReceive was given.
        /// </summary>
        struct UdpState
        {
            public IPEndPoint mEndPoint;
            public UdpClient mUdpClient;
        };

        /// <summary>
        /// One-shot delay (AutoReset false) between a network availability change and restarting
        /// BeginSniffing.
        /// </summary>
        System.Timers.Timer mNetworkChangedTimer = new System.Timers.Timer();

        public event EventHandler CurrentUserCountChanged;
        public event EventHandler CurrentTorbeTraUserCountChanged;

        public int CurrentUserCount 
        {
            get 
            {
                return mCurrentUserCount;
            }
        }

        public int CurrentTorbeTraUserCount 
        {
            get 
            {
                return mCurrentTorbeTraUserCount;
            }
        }

        public string UserKey 
        {
            get 
            {
                return mUserKey;
            }
            set 
            {
                mUserKey = value;
            }
        }

		/// <summary>
		/// Intervals are in milliseconds: 60 s for the socket check, 300 s between broadcasts, and
		/// a 10 s delay after an availability change. None of the timers start here: BeginSniffing
		/// starts the two Forms timers, and the availability handler starts the third.
		/// </summary>
		public NetworkSniffer()
		{
            mTimer.Tick += new EventHandler(mTimer_Tick);
            mBlockingTimer.Tick += new EventHandler(mBlockingTimer_Tick);
            mBlockingTimer.Interval = 60 * 1000;
            mTimer.Interval = 300 * 1000;
            mNetworkChangedTimer.Interval = 10 * 1000;
            mNetworkChangedTimer.Elapsed += new System.Timers.ElapsedEventHandler(mNetworkChangedTimer_Elapsed);
            mNetworkChangedTimer.AutoReset = false;
        }

        /// <summary>
        /// Stops the timers, aborts the listen thread if one was started, and drops both socket
        /// references. Any datagram that completes afterwards is ignored by the null check in
        /// ReceiveCallback.
        /// </summary>
        public void Shutdown() 
        {
            mTimer.Stop();
            mBlockingTimer.Stop();
            if (mListenThread!=null) 
                mListenThread.Abort();
            if (mReceiver!=null)
                mReceiver = null;
            if (mSender!=null)
                mSender = null;
            mTimer.Dispose();
            mBlockingTimer.Dispose();
            mNetworkChangedTimer.Dispose();
        }

        /// <summary>
        /// The event handlers are added again on every call, so calling Start twice makes each
        /// network change handled twice.
        /// </summary>
        public void Start(Control refw)
        {
            mOwner = refw;

            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            BeginSniffing();
        }

        /// <summary>
        /// Returns without binding when no working interface exists. Otherwise it tries at most 9
        /// ports in turn. For example, if 7001 and 7002 are taken, the socket binds 7003 and
        /// mListenPort stays 7003 for later sends. Runs again 10 s after each availability change.
        /// </summary>
        protected void BeginSniffing() 
        {
            mHasNetwork = HasNetwork();

            if (!mHasNetwork)
                return;

            for (int i = 0; i < 9; ++i) 
            {
                try 
                {
                    mReceiver = new UdpClient(mListenPort);
                } catch (System.Exception) 
                {
                    mListenPort++;
                    continue; // try next port;
                }
                break;
            }

            BeginListen();
            mTimer.Start();
            mBlockingTimer.Start();
            Broadcast();
        }

        /// <summary>
        /// EndReceive overwrites the endpoint with the sender's address. Its initial Any:0 value
        /// filters nothing.
        /// </summary>
        protected void BeginListen() 
        {
            if (!mHasNetwork) 
                return;
            try 
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                UdpState state = new UdpState();
                state.mEndPoint = ep;
                state.mUdpClient = mReceiver;
                mReceiveAsync = mReceiver.BeginReceive(new AsyncCallback(ReceiveCallback), state);
            } catch (Exception ex) 
            {
                if (mDebug) 
                    ExecContext.LogException(S.Get(90, "Failed to start network sniffer: {0}"), ex.Message);
            }
        }

        /// <summary>
        /// The message is the prefix plus mUserKey, encoded as UTF-16 little-endian. It is sent to
        /// BroadcastAddress on mListenPort from a new socket each time. Any exception, including a
        /// BroadcastAddress that won't parse, goes to RunBlockWarning with its message.
        /// </summary>
        protected void Broadcast() 
        {
            try 
            {
                string msg = String.Format("madcapsniffer:{0}", mUserKey);
                Byte[] sendMsg = Encoding.Unicode.GetBytes(msg);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(BroadcastAddress), mListenPort);
                mSender = new UdpClient();
                mSender.EnableBroadcast = true;
                mSender.Send(sendMsg, sendMsg.Length, ep );
                mSender.Close();
            } catch (Exception e) 
            {
                RunBlockWarning(e.Message);
            }
        }

        /// <summary>
        /// Replies to the sender's address but on this copy's mListenPort, not the packet's source
        /// port, so the peer hears it only if it listens on the same port. Exceptions are not
        /// caught here.
        /// </summary>
        protected void SendReply(IPEndPoint ep) 
        {
            string msg = String.Format("madcapsnifferreplay:{0}", mUserKey);
            Byte[] sendMsg = Encoding.Unicode.GetBytes(msg);

            IPEndPoint sep = new IPEndPoint(ep.Address, mListenPort);
            UdpClient sender = new UdpClient();
            sender.Send(sendMsg, sendMsg.Length, sep );            
            sender.Close();
        }

        /// <summary>
        /// Handles exactly one datagram per call. It decodes the text, sorts it by prefix, records
        /// the sender, and then re-arms the receive.
        /// </summary>
        public void ReceiveCallback(IAsyncResult ar)
        {
            UdpState state = (UdpState)ar.AsyncState;
            UdpClient u = ((UdpState)(ar.AsyncState)).mUdpClient;
            IPEndPoint e = ((UdpState)(ar.AsyncState)).mEndPoint;

            Byte[] message = u.EndReceive(ar, ref e);

            string str = Encoding.Unicode.GetString(message);

            // Checked after EndReceive, so a datagram that completes after Shutdown is dropped.
            if (mReceiver == null)
                return;

            // Prefix lengths used to cut the key off the message: the announcement prefix followed
            // by abc yields abc.
            int len1 = "madcapsnifferreplay:".Length;
            int len2 = "madcapsniffer:".Length;

            if (str.StartsWith("madcapsnifferreplay:")) 
            {
                if (mDebug)
                    ExecContext.LogStandard(S.Get(93, "Received Replay from: {0}"), e.Address.ToString());

                int index = len1;
                string userKey = str.Substring(index);

                // A reply with this copy's key counts toward concurrent users. Any other key goes
                // to the mTorbeTraUsers count.
                if (mUserKey == userKey)
                {
                    mConcurrentUsers[e.Address] = DateTime.Now;
                    if (mInDialog == 0) CheckConcurrentUsers();
                }
                else
                {
                    mTorbeTraUsers[e.Address] = DateTime.Now;
                    CheckTorbeTraUsers();
                }
            } else if (str.StartsWith("madcapsniffer:")) 
            {
                int index = len2;
                string userKey = str.Substring(index);
                bool send = mUserKey == userKey;

                // A broadcast counts as its own when the sender matches any address the local host
                // name resolves to. This proves the socket can both send and receive.
                IPHostEntry h = Dns.GetHostEntry(Dns.GetHostName());

                bool found = false;
                foreach (IPAddress address in h.AddressList)
                {
                    if (address.Equals(e.Address))
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    if (mDebug)
                        ExecContext.LogStandard("Received broadcast from self: mSocketsOK!");

                    mSocketsOK = true;

                    // Replies to itself only in debug mode, so normally it never records itself as
                    // a concurrent user.
                    if (send && mDebug)
                        SendReply(e);
                }
                else
                {
                    if (mDebug)
                        ExecContext.LogStandard(S.Get(95, "Received User Key {0} from {1}"), userKey, e.Address.ToString());

                    if (send)
                    {
                        SendReply(e);
                    }

                    // Another machine's announcement is recorded whatever its key; only a matching
                    // key gets a reply.
                    mTorbeTraUsers[e.Address] = DateTime.Now;
                    CheckTorbeTraUsers();
                }
            }

            // Without this call no further datagrams would be received.
            BeginListen();
        }

        /// <summary>
        /// Alternative listener: a lowest-priority background thread that blocks on Receive and
        /// only logs the keys it gets.
        /// </summary>
        protected void StartListen() 
        {
            if (!HasNetwork())
                return;

            try 
            {
                ThreadStart ts = new ThreadStart(mListenThread_StartListen);
                mListenThread = new Thread(ts);
                mListenThread.Priority = ThreadPriority.Lowest;
                mListenThread.IsBackground = true;
                mListenThread.Start();
            } catch (Exception ex) 
            {
                if (mDebug)
                    ExecContext.LogException(S.Get(91, "Failed to start network sniffer thread: {0}"), ex.Message);
            }
        }

        /// <summary>
        /// Returns without a dialog while a command is running or the owner is disposed. mSocketsOK
        /// becomes true after either answer, so the blocking timer won't raise the dialog again by
        /// itself. OK broadcasts again, and another failure shows the dialog again. Cancel closes
        /// the primary editor, or exits the application if there is none.
        /// </summary>
        public void RunBlockWarning(string msg) 
        {
            if (CommandRouter.CurrentCommand != null)
                return;

            if (mOwner.IsDisposed) 
                return;

            UserAssistent ua = new UserAssistent();
            ua.Owner = mOwner;
            ua.Format(S.Get(81, 
                "{0} has trouble accessing the network [{1}] - this access is needed when checking for license key usage.\n\n" +
                "Perhaps your firewall is blocking it from using the network.\n\n" +
                "If so, please enable the network and click OK.\n\n" +
                "Click Cancel to exit the application."), 
                GlobalVariables.ProgramTitle, msg);

            mInDialog ++;
            bool keepTrying = ua.ConfirmOKCancel();
            
            mInDialog --;
            mSocketsOK = true;

            if (keepTrying) 
            {
                Broadcast();
            } else 
            {
                if (TELTATRO.AppKit.Application.Shared.PrimaryEditor != null)
                    ((Form)TELTATRO.AppKit.Application.Shared.PrimaryEditor).Close();
                else 
                    System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Counts addresses whose last reply is under 10 seconds old. With a reply stamped
        /// 12:00:00, a check at 12:00:07 counts it and one at 12:00:12 does not. The event fires
        /// only when the count differs from the previous one.
        /// </summary>
        protected void CheckConcurrentUsers() 
        {
            DateTime now = DateTime.Now;
            int oldUserCount = mCurrentUserCount;
            mCurrentUserCount = 0;
            foreach (IPAddress ip in mConcurrentUsers.Keys) 
            {
                DateTime recieved = mConcurrentUsers[ip];
                TimeSpan duration = now - recieved;
                if (duration.TotalSeconds < 10) 
                {
                    mCurrentUserCount ++;
                }
            }

            if ((oldUserCount != mCurrentUserCount) && CurrentUserCountChanged != null) 
            {
                CurrentUserCountChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Same as CheckConcurrentUsers but with a 10-minute window: an entry 7 minutes old counts,
        /// one 11 minutes old does not.
        /// </summary>
        protected void CheckTorbeTraUsers() 
        {
            DateTime now = DateTime.Now;
            int oldUserCount = mCurrentTorbeTraUserCount;
            mCurrentTorbeTraUserCount = 0;
            foreach (IPAddress ip in mTorbeTraUsers.Keys) 
            {
                DateTime recieved = mTorbeTraUsers[ip];
                TimeSpan duration = now - recieved;
                if (duration.TotalMinutes < 10) 
                {
                    mCurrentTorbeTraUserCount ++;
                }
            }

            if ((oldUserCount != mCurrentTorbeTraUserCount) && CurrentTorbeTraUserCountChanged != null) 
            {
                CurrentTorbeTraUserCountChanged(this, new EventArgs());
            }
        }

        public static bool HasNetwork() 
        {
            return NetworkHelpers.HasWorkingNetworkInterface();
        }

        /// <summary>
        /// Only refreshes the flag; the socket is not rebound here.
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            mHasNetwork = HasNetwork();
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            mNetworkChangedTimer.Start();
        }

        /// <summary>
        /// Raised by a System.Timers timer, so it runs off the UI thread. It binds a new receiving
        /// socket on the current mListenPort.
        /// </summary>
        void mNetworkChangedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BeginSniffing();
        }

        /// <summary>
        /// Blocks until a datagram arrives. It exits only when mReceiver is null after a receive.
        /// 14 is the length of the announcement prefix, the same as len2.
        /// </summary>
        void mListenThread_StartListen()
        {
            while (true)
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                byte[] bytesReceived = mReceiver.Receive(ref ep);


                string str = Encoding.Unicode.GetString(bytesReceived);

				if (mReceiver == null)
					return;

                if (str.StartsWith("madcapsniffer:"))
                {
                    string key = str.Substring(14);

                    ExecContext.LogStandard(S.Get(92, "Received User Key: {0}"), key);
                }
            }
        }

        /// <summary>
        /// Every 5 minutes: skips while a dialog is open or no network exists, otherwise
        /// rebroadcasts.
        /// </summary>
        void mTimer_Tick(object sender, EventArgs e)
        {
            if (mInDialog > 0)
                return;

            mHasNetwork = HasNetwork();
            if (!mHasNetwork) 
                return;

            Broadcast();
        }

        /// <summary>
        /// Every 60 seconds: shows the warning if no broadcast has been heard back yet.
        /// </summary>
        void mBlockingTimer_Tick(object sender, EventArgs e)
        {
            if (mInDialog > 0)
                return;

            mHasNetwork = HasNetwork();
            if (!mHasNetwork)
                return;

            if (!mSocketsOK)
            {
                RunBlockWarning("");
            }
        }
	}

}
