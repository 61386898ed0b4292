using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TELTATRO.LicensingKit.Tests
{
	/// <summary>
	/// A sniffer pointed at 127.0.0.1 sends its announcement to its own port only, so two sniffers
	/// on one machine never reach each other. Its announcement comes back from 127.0.0.1, which
	/// Dns.GetHostEntry(Dns.GetHostName()) doesn't list here (it gives the machine's network
	/// address), so the sniffer takes itself for another program's user and, answering itself with
	/// the same key, for a user of the key. Other users are other loopback addresses answering.
	/// </summary>
	public class NetworkSnifferTests
	{
		const string Key = "STpTyG-JMuHbE-L31IeL-2HPcHy-GcFRl1-SPnXNY-vMIHa/-2o76um-fXfKm/-r5kJP1-VrT+1F-Jokfyf";

		[Fact]
		public void TwoSniffersOnLoopbackEachHearOnlyThemselvesAndCountThemselvesAsAUserOfTheKey()
		{
			int[] counts = new int[8];
			Host.OnUiThread(() =>
			{
				using (Form owner = new Form())
				{
					NetworkSniffer first = Sniffer(FreePort());
					NetworkSniffer second = Sniffer(FreePort());
					first.CurrentUserCountChanged += (s, e) => Interlocked.Increment(ref counts[0]);
					first.CurrentTorbeTraUserCountChanged += (s, e) => Interlocked.Increment(ref counts[1]);
					second.CurrentUserCountChanged += (s, e) => Interlocked.Increment(ref counts[2]);
					second.CurrentTorbeTraUserCountChanged += (s, e) => Interlocked.Increment(ref counts[3]);
					try
					{
						first.Start(owner);
						second.Start(owner);
						Pump(() => counts[0] + counts[1] + counts[2] + counts[3] >= 4, 5000);
						Pump(() => false, 500);
						counts[4] = first.CurrentUserCount;
						counts[5] = first.CurrentTorbeTraUserCount;
						counts[6] = second.CurrentUserCount;
						counts[7] = second.CurrentTorbeTraUserCount;
					}
					finally
					{
						first.Shutdown();
						second.Shutdown();
					}
				}
			});
			Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 1 }, counts);
		}

		[Fact]
		public void AnswersFromOtherAddressesCountAsUsersOfTheKeyOnlyWhenTheyCarryTheSameKey()
		{
			int[] counts = new int[2];
			Host.OnUiThread(() =>
			{
				using (Form owner = new Form())
				{
					int port = FreePort();
					NetworkSniffer sniffer = Sniffer(port);
					try
					{
						sniffer.Start(owner);
						Pump(() => sniffer.CurrentUserCount == 1, 5000);
						Answer("127.0.0.2", port, "madcapsnifferreplay:another key");
						Answer("127.0.0.3", port, "madcapsnifferreplay:" + Key);
						Pump(() => sniffer.CurrentUserCount == 2 && sniffer.CurrentTorbeTraUserCount == 2, 5000);
						Pump(() => false, 300);
						counts[0] = sniffer.CurrentUserCount;
						counts[1] = sniffer.CurrentTorbeTraUserCount;
					}
					finally
					{
						sniffer.Shutdown();
					}
				}
			});
			Assert.Equal(new[] { 2, 2 }, counts);
		}

		/// <summary>Another machine's sniffer answering, from another loopback address.</summary>
		static void Answer(string from, int port, string text)
		{
			using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
			{
				byte[] message = Encoding.Unicode.GetBytes(text);
				peer.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, port));
			}
		}

		static NetworkSniffer Sniffer(int port)
		{
			return new NetworkSniffer { BroadcastAddress = "127.0.0.1", ListenPort = port, UserKey = Key };
		}

		static int FreePort()
		{
			using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
		}

		/// <summary>Runs the UI thread's messages until the condition holds or the time is up.</summary>
		static void Pump(Func<bool> done, int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}
	}
}
