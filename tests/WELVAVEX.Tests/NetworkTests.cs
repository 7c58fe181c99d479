/*
 * Tests the app's device sharing over the network: an announcement over UDP, a TCP client relayed
 * to the device, and opening an announced device through the app's own network classes. AppFixture
 * runs the app in the test process on a simulated device of type 3. xUnit creates it once for the
 * class, so every test starts from the state the previous one left behind. The fixture's helpers
 * therefore connect only when needed, and they wait for sharing to end and the device to come back
 * before a test finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Android.Widget;
using WELVAVEX.AndroidHost;
using WELVAVEX.Api;
using WELVAVEX.Api.Communication;
using WELVAVEX.Device;
using WELVAVEX.Multimeter;
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>The app in this process, under the host example's classes, with a simulated device of type 3.</summary>
    public sealed class AppFixture
    {
        public AppFixture()
        {
            // TextWriter.Null discards the host's printed text; these tests read the app's views
            // directly.
            Host = new Host(new SimulatedDevice(3), HostProcess.NewDataFolder(), TextWriter.Null);
            Host.Start();
            Host.Execute("touch");
        }

        public Host Host { get; private set; }
        public Main Main { get { return (Main)Host.Activity; } }

        /// <summary>Runs the UI thread until the condition holds, for five seconds at most.</summary>
        public bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Host.Run(20) is what advances the app between checks. The condition is tested once
            // more at the end, so one that becomes true right at the deadline still passes.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Host.Run(20);
            return condition();
        }

        public void Connect()
        {
            // The command is sent only when the device is disconnected, so tests sharing the
            // fixture can all call Connect.
            if (!Main.Device.IsConnected)
                Host.Execute("row 0 0");
            Assert.True(Until(() => Main.Device.IsConnected && Main.Device.IsRunning));
        }

        /// <summary>The sharing panel names the client once one is connected.</summary>
        public void AssertTheClientIsShown()
        {
            // The text must match exactly; clients in these tests always connect from the loopback
            // address.
            Assert.True(Until(() => Main.FindViewById<TextView>(Resource.Id.ServeringTextView).Text == "Shared with 127.0.0.1"));
        }

        /// <summary>Sharing on, with the measurement's switches locked while it lasts.</summary>
        public void Share()
        {
            // The property is set on the UI thread; the device reports sharing only later, hence
            // the wait.
            Main.RunOnUiThread(() => Main.Sharing = true);
            Assert.True(Until(() => Main.Device.Sharing));
            AssertSwitches(false);
        }

        void AssertSwitches(bool enabled)
        {
            Assert.Equal(enabled, Main.FindViewById(Resource.Id.enableVoltageMeasurement).Enabled);
            Assert.Equal(enabled, Main.FindViewById(Resource.Id.switchMeasurement).Enabled);
        }

        /// <summary>When the client has left, sharing ends with a message and the device is connected again.</summary>
        public void AssertSharingEndsAndTheDeviceComesBack()
        {
            Assert.True(Until(() => !Main.Device.Sharing && Main.Device.IsConnected && Main.Device.IsRunning));
            Assert.Contains(Android.App.Instrumentation.ShownDialogs, d => d.Message == "The network connection was closed.");
            AssertSwitches(true);
            // Repeats the constructor's command, so the next test finds the fixture as it was
            // after start-up.
            Host.Execute("touch");
        }
    }

    [Collection("host")]
    public class NetworkTests : IClassFixture<AppFixture>
    {
        readonly AppFixture app;

        public NetworkTests(AppFixture app) { this.app = app; }

        static UdpClient Listen()
        {
            var udp = new UdpClient();
            // The reuse option is set before Bind, which it must precede, so the test can bind the
            // port the app uses for sharing.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, 9001));
            // A missing announcement makes Receive throw after three seconds instead of blocking
            // the test.
            udp.Client.ReceiveTimeout = 3000;
            return udp;
        }

        /// <summary>A client asks the relayed device (type 3) for its type.</summary>
        static void AssertTheDeviceAnswersItsType(TcpClient client)
        {
            System.Net.Sockets.NetworkStream stream = client.GetStream();
            stream.Write(new byte[] { 0x1B, 0xFF, 0x01 }, 0, 3);
            var answer = new byte[3];
            stream.ReadTimeout = 3000;
            // Read may return fewer bytes than asked, so it loops until all three have arrived.
            // The read timeout turns a silent device into an IOException.
            for (int n = 0; n < 3;)
                n += stream.Read(answer, n, 3 - n);
            Assert.Equal(new byte[] { 0x01, 0x03, 0x01 }, answer);
        }

        [Fact]
        public void SharingAnnouncesTheDeviceAndRelaysAClient()
        {
            app.Connect();
            // The listener is bound before sharing starts, so the first announcement is not
            // missed.
            using (UdpClient announcements = Listen())
            {
                app.Share();
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The announcement names the device type 3 and then 1, which the discovery pattern
                // reads as the hardware version in the test below.
                Assert.Equal("CASSY=3,1", Encoding.UTF8.GetString(announcements.Receive(ref from)));
                Assert.StartsWith("Waiting for a client: 1", app.Main.FindViewById<TextView>(Resource.Id.ServeringTextView).Text);
            }
            using (var client = new TcpClient("127.0.0.1", 9001))
            {
                AssertTheDeviceAnswersItsType(client);
                app.AssertTheClientIsShown();
            }
            // Closing the client above is what ends sharing here.
            app.AssertSharingEndsAndTheDeviceComesBack();
        }

        [Fact]
        public void ASharedStreamRelaysTheNextClientWhenOneHasLeft()
        {
            // Uses its own stream and simulated device, not the fixture's, so the app's state is
            // untouched.
            var io = new NetworkStreamIO { Stream = new DeviceLink(new SimulatedDevice(3)) };
            io.Sharing = true;
            try
            {
                // The second client is only answered if the stream accepts a new client after the
                // first has closed.
                for (int i = 0; i < 2; i++)
                    using (var client = new TcpClient("127.0.0.1", 9001))
                        AssertTheDeviceAnswersItsType(client);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails, since other
                // tests bind it too.
                io.Close();
            }
        }

        [Fact]
        public void OnlyWifiCountsAsWifi()
        {
            // The flag is static and shared by every test in the process, so it is restored in
            // finally.
            Android.Net.ConnectivityManager.WifiConnected = false;
            try
            {
                Assert.False(NetworkIO.IsWifiAvaible(app.Main)); // mobile data
            }
            finally
            {
                Android.Net.ConnectivityManager.WifiConnected = true;
            }
            Assert.True(NetworkIO.IsWifiAvaible(app.Main));
        }

        [Fact]
        public void AnAnnouncedSharedDeviceOpensAndMeasuresOverTheNetwork()
        {
            app.Connect();
            // 3.2 V on input A is the value the network read below must return.
            app.Host.Device.Voltage[0] = new Signal(3.2);
            string packet;
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            using (UdpClient announcements = Listen())
            {
                app.Share();
                packet = Encoding.UTF8.GetString(announcements.Receive(ref from));
            }
            // The sender here is this machine, which discovery skips, so the packet it receives is
            // parsed here the way discovery parses it.
            CASSYDiscover discover = NetworkIO.GetInstance.discover;
            // The private pattern is read by reflection, so the packet is parsed exactly as
            // discovery parses it.
            Match m = ((Regex)typeof(CASSYDiscover).GetField("packetPattern", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(discover)).Match(packet);
            Assert.Equal("3", m.Groups["CASSYType"].Value);
            Assert.Equal("1", m.Groups["HardwareVersion"].Value);
            string name = CASSYDiscover.EstimateCASSYName((CASSYTypes)int.Parse(m.Groups["CASSYType"].Value));
            // The node's address and "address:port" come from the packet's sender.
            var node = new DeviceNode(NodeType.CASSY, Connection.Lan, from.Address.ToString(), name, from.Address + ":" + from.Port);

            node.Stream = NetworkIO.GetInstance.OpenDevice(node);
            // The first answers may take longer than a request waits, so it asks again until the
            // device has answered its type.
            CASSY cassy = null;
            // Up to five tries. The loop stops as soon as the type reads as Sensor2, the type the
            // device of type 3 is expected to report.
            for (int i = 0; i < 5 && (cassy == null || cassy.CASSYType != CASSYTypes.Sensor2); i++)
                cassy = Bench.Identify(node);
            Assert.Equal(CASSYTypes.Sensor2, cassy.CASSYType);
            // Compared to two decimal places.
            Assert.Equal(3.2, cassy.GetInput(0, CASSYRanges.U10V), 2);
            app.AssertTheClientIsShown();
            // Closing the device disconnects the app's client, which ends sharing.
            NetworkIO.GetInstance.CloseDevice(node);

            app.AssertSharingEndsAndTheDeviceComesBack();
        }
    }
}
