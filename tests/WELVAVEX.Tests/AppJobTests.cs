/*
 * Drives the app through HostProcess with typed commands such as "touch", "row 0 0", "input A U
 * 3.2", "swipe down" and "wait 1000", and checks the text of the screen dump each command sequence
 * returns. Connected gives a host already joined to the first device row, and Meter and Value cut
 * the meter line and its reading out of a dump. Every test opens its own data folder unless it
 * checks what survives a restart, and the "host" collection makes these tests run one at a time
 * alongside AppStartTests.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>The app's jobs, typed into the host example as a user would.</summary>
    [Collection("host")]
    public class AppJobTests
    {
        /// <summary>
        /// The pattern has no Singleline option, so ".*" stops at the end of the line and the match
        /// is the meter line alone, from "meter: " onward, which lets tests compare whole meter
        /// states.
        /// </summary>
        static string Meter(string screen)
        {
            return Regex.Match(screen, "meter: .*").Value;
        }

        static double Value(string screen)
        {
            // \S+ takes everything after "value=" up to the next space, and the invariant culture
            // parses "3.2" with a dot on any machine locale.
            return double.Parse(Regex.Match(screen, "value=(\\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "touch" clears the first-start overlay, "row 0 0" picks the first device in the
        /// Bluetooth group and the wait gives the connection time to finish; the caller disposes
        /// the host.
        /// </summary>
        static HostProcess Connected(int type)
        {
            var host = new HostProcess(type, HostProcess.NewDataFolder());
            host.Run("touch", "row 0 0", "wait 1000");
            return host;
        }

        /// <summary>
        /// Before connecting, the meter shows its default 10 V scale; after connecting, the input
        /// label and the widest range follow the device type, for example type 3 gives "No sensor
        /// box" with 250 V and type 17 gives "XYL box" with 3 A, and button_pause shows the
        /// measurement is running.
        /// </summary>
        [Theory]
        [InlineData(3, "No sensor box", "max=250 V")]
        [InlineData(17, "XYL box", "max=3 A")]
        public void ConnectIdentifiesTheDeviceAndGivesTheMeterItsRanges(int type, string input, string range)
        {
            using (var host = new HostProcess(type, HostProcess.NewDataFolder()))
            {
                Assert.Contains("max=10 V", host.Screen("touch"));
                string screen = host.Screen("row 0 0", "wait 1000");
                Assert.Contains("#input \"" + input + "\"", screen);
                Assert.Contains(range, Meter(screen));
                Assert.Contains("background=button_pause", screen);
                Assert.DoesNotContain("dialog:", screen);
            }
        }

        /// <summary>
        /// Three swipes down narrow the voltage scale from 250 V through 100 V to 10 V, so 12 V is
        /// over the range and the reading stops at about 10.2; 5 V then fits again and clears the
        /// flag.
        /// </summary>
        [Fact]
        public void MeasureFollowsTheInputAndShowsOverRange()
        {
            using (var host = Connected(3))
            {
                Assert.Equal(3.2, Value(host.Screen("input A U 3.2", "wait 500")), 1);
                string screen = host.Screen("input A U 12", "swipe down", "swipe down", "swipe down", "wait 500");
                Assert.Contains("max=10 V", screen);
                Assert.Contains("overrange=True", screen);
                Assert.Equal(10.2, Value(screen), 1);
                Assert.Contains("overrange=False", host.Screen("input A U 5", "wait 500"));
            }
        }

        /// <summary>
        /// The swipe first moves the voltage scale to range 1; switching voltage off shows the
        /// current mode at its own range 0, and switching back brings range 1 again, so the swipe
        /// was not lost.
        /// </summary>
        [Fact]
        public void VoltageOffMeasuresTheCurrent()
        {
            using (var host = Connected(3))
            {
                string screen = host.Screen("swipe down", "input A I 0.25", "switch enableVoltageMeasurement off", "wait 500");
                Assert.Contains("mode=1 range=0", screen); // each mode keeps its own range
                Assert.Contains("A measurement", screen);
                Assert.Equal(0.25, Value(screen), 2);
                Assert.Contains("mode=0 range=1", host.Screen("switch enableVoltageMeasurement on", "wait 300"));
            }
        }

        /// <summary>
        /// With no offset and an amplitude of 2, DC reads the mean of 0 and AC reads the RMS, 2 /
        /// √2 ≈ 1.414.
        /// </summary>
        [Fact]
        public void DcReadsTheMeanAndAcTheRms()
        {
            using (var host = Connected(3))
            {
                string screen = host.Screen("input A U 0 2", "swipe down", "swipe down", "swipe down", "wait 500");
                Assert.Equal(0, Value(screen), 1);
                screen = host.Screen("switch switchMeasurement off", "wait 500");
                Assert.Contains("measurement=AC", screen);
                Assert.Equal(1.414, Value(screen), 2);
            }
        }

        /// <summary>
        /// One swipe down goes from range 0 (250 V) to range 1 (100 V) and also changes the range
        /// code the device reports; one swipe up returns to 250 V. From Left it takes the two
        /// flings right shown to reach origin=Right.
        /// </summary>
        [Fact]
        public void SwipesTurnTheRangeAndFlingsMoveTheZero()
        {
            using (var host = Connected(3))
            {
                string screen = host.Screen("swipe down", "wait 300");
                Assert.Contains("range=1 max=100 V", screen);
                Assert.Contains("range=0x88", screen);
                Assert.Contains("range=0 max=250 V", host.Screen("swipe up", "wait 300"));
                Assert.Contains("origin=Left", host.Screen("fling left"));
                Assert.Contains("origin=Right", host.Screen("fling right", "fling right"));
            }
        }

        /// <summary>
        /// The first tap, with nothing connected, only gives the message; after connecting at 2 V,
        /// a tap pauses, so the reading stays at 2 while the input goes to 4, and a second tap
        /// resumes and reads 4.
        /// </summary>
        [Fact]
        public void PauseFreezesTheReadingAndNeedsADevice()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                Assert.Contains("No device is connected.", host.Screen("touch", "tap button_playPause"));
                host.Run("touch", "row 0 0", "input A U 2", "wait 1000");
                string screen = host.Screen("tap button_playPause", "input A U 4", "wait 500");
                Assert.Contains("background=button_play", screen);
                Assert.Equal(2, Value(screen), 1);
                Assert.Equal(4, Value(host.Screen("tap button_playPause", "wait 500")), 1);
            }
        }

        /// <summary>
        /// Type 16 offers a tare view: turning resetOffset on zeroes the 1.5 V reading, and the
        /// switch is found off again afterwards. Type 3 shows no tare view at all.
        /// </summary>
        [Fact]
        public void TareZeroesTheReadingWhereTheQuantityCan()
        {
            using (var host = Connected(16))
            {
                string screen = host.Screen("input A U 1.5", "wait 500");
                Assert.Contains("View #tare", screen);
                Assert.Equal(1.5, Value(screen), 1);
                screen = host.Screen("switch resetOffset on", "wait 800");
                Assert.Equal(0, Value(screen), 1);
                Assert.Contains("Switch #resetOffset off", screen);
            }
            using (var host = Connected(3))
                Assert.DoesNotContain("View #tare", host.Screen());
        }

        /// <summary>
        /// Three hosts share one data folder: the meter line of type 3 survives a stop and restart
        /// and a fresh process, while a type 16 host on the same folder starts at mode=0 range=0,
        /// so the settings are kept per device type.
        /// </summary>
        [Fact]
        public void SettingsComeBackPerDeviceType()
        {
            string data = HostProcess.NewDataFolder();
            string meter;
            using (var host = new HostProcess(3, data))
            {
                host.Run("touch", "row 0 0", "wait 1000", "switch enableVoltageMeasurement off", "swipe down", "fling left", "switch switchMeasurement off");
                meter = Meter(host.Screen());
                Assert.Contains("mode=1 range=1", meter);
                Assert.Contains("measurement=AC origin=Left", meter);
                Assert.Equal(meter, Meter(host.Screen("stop", "restart", "wait 1500")));
            }
            using (var host = new HostProcess(3, data))
                Assert.Equal(meter, Meter(host.Screen("touch", "row 0 0", "wait 1500")));
            using (var host = new HostProcess(16, data))
                Assert.Contains("mode=0 range=0", Meter(host.Screen("touch", "row 0 0", "wait 1500")));
        }

        /// <summary>
        /// A Display-type device gives no answer, so after the long wait the connect ends with a
        /// message and the menu still lists the row. With the device unreachable the connect fails
        /// at once, and the same row connects once it is reachable again.
        /// </summary>
        [Fact]
        public void ErrorsEndTheConnectAndTheAppGoesOn()
        {
            using (var host = new HostProcess((int)WELVAVEX.Api.CASSYTypes.Display, HostProcess.NewDataFolder()))
            {
                string screen = host.Screen("touch", "row 0 0", "wait 7000");
                Assert.Contains("message=\"No data received from the device.\"", screen);
                Assert.Contains("row 0 0: CASSY 11", host.Screen("touch"));
            }
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                Assert.Contains("message=\"The device could not be connected.\"", host.Screen("touch", "reachable off", "row 0 0", "wait 500"));
                Assert.Contains("background=button_pause", host.Screen("touch", "reachable on", "row 0 0", "wait 1000"));
            }
        }

        /// <summary>
        /// Connecting hides the sidebar; tapping sideContainer brings it back, and picking the
        /// connected row again disconnects, returning the meter to its default 10 V scale and the
        /// play button, while a third pick connects once more.
        /// </summary>
        [Fact]
        public void PickingTheOpenDeviceAgainDisconnectsIt()
        {
            using (var host = Connected(3))
            {
                Assert.DoesNotContain("SwipeContainer #sidebar", host.Screen());
                string screen = host.Screen("tap sideContainer", "row 0 0", "wait 1000");
                Assert.Contains("max=10 V", screen);
                Assert.Contains("background=button_play", screen);
                Assert.Contains("row 0 0: CASSY 3", screen);
                Assert.Contains("max=250 V", host.Screen("row 0 0", "wait 1000"));
            }
        }

        /// <summary>
        /// The "\n" makes the first check fail if "(expanded)" follows the group name, so it proves
        /// the group is collapsed.
        /// </summary>
        [Fact]
        public void BluetoothOffCollapsesItsGroup()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                Assert.Contains("group 0: Bluetooth\n", host.Screen("touch", "bluetooth off"));
                Assert.Contains("group 0: Bluetooth (expanded)", host.Screen("bluetooth on"));
            }
        }

        /// <summary>
        /// Pause and resume only stop and restart the measurement; rotate shows the sidebar again
        /// while the connection, the 250 V range and the running state are kept. Pause followed by
        /// stop disconnects (back to 10 V), and restart reconnects.
        /// </summary>
        [Fact]
        public void TheLifecycleSuspendsAndClosesTheDevice()
        {
            using (var host = Connected(3))
            {
                Assert.Contains("background=button_play", host.Screen("pause"));
                string screen = host.Screen("resume");
                Assert.Contains("background=button_pause", screen);
                Assert.DoesNotContain("SwipeContainer #sidebar", screen);
                screen = host.Screen("rotate");
                Assert.Contains("SwipeContainer #sidebar", screen);
                Assert.Contains("background=button_pause", screen);
                Assert.Contains("max=250 V", screen);
                Assert.Contains("row 0 0: CASSY 3", screen);
                Assert.Contains("max=10 V", host.Screen("pause", "stop"));
                screen = host.Screen("restart", "wait 1500");
                Assert.Contains("max=250 V", screen);
                Assert.Contains("background=button_pause", screen);
            }
        }
    
        /// <summary>
        /// The Network group shows while either wifi or the hotspot is on: wifi off removes it,
        /// hotspot on restores it with wifi still off, hotspot off removes it again and wifi on
        /// restores it.
        /// </summary>
        [Fact]
        public void WifiOrHotspotOffRemovesTheNetworkGroupAndOnBringsItBack()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                Assert.Contains("group 2: Network", host.Screen("touch"));
                Assert.DoesNotContain("Network", host.Screen("wifi off"));
                Assert.Contains("group 2: Network", host.Screen("hotspot on"));
                Assert.DoesNotContain("Network", host.Screen("hotspot off"));
                Assert.Contains("group 2: Network", host.Screen("wifi on"));
            }
        }

        /// <summary>
        /// Row 0 0 is in the Bluetooth group, so once it is connected sharing is still refused, now
        /// with the USB message, and no ServeringTab is shown.
        /// </summary>
        [Fact]
        public void SharingIsRefusedWithoutADeviceAndForABluetoothDevice()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                Assert.Contains("message=\"No device is connected.\"", host.Screen("touch", "tap button_share"));
                string screen = host.Screen("touch", "row 0 0", "wait 1000", "tap button_share");
                Assert.Contains("message=\"Only a device connected over USB can be shared.\"", screen);
                Assert.DoesNotContain("ServeringTab", screen);
            }
        }
    }
}
