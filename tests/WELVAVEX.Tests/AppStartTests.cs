/*
 * Starts fresh app hosts and checks the first screen, whether the first-start overlay comes back,
 * and the about dialog. HostCollection defines the "host" collection without parallel runs, which
 * AppJobTests joins as well.
 */
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>Tests of the app and of port 9001; they run one after another.</summary>
    [CollectionDefinition("host", DisableParallelization = true)]
    public class HostCollection { }

    [Collection("host")]
    public class AppStartTests
    {
        /// <summary>
        /// Before any connect, the menu already lists the type 3 device in range under Bluetooth,
        /// the input reads "No sensor box" and the button shows play, meaning no measurement is
        /// running.
        /// </summary>
        [Fact]
        public void TheAppStartsWithItsMenuListingTheDeviceInRange()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                string screen = host.Screen();
                Assert.Contains("group 0: Bluetooth (expanded)", screen);
                Assert.Contains("row 0 0: CASSY 3", screen);
                Assert.Contains("group 1: USB", screen);
                Assert.Contains("group 2: Network", screen);
                Assert.Contains("TextView #input \"No sensor box\"", screen);
                Assert.Contains("View #button_playPause background=button_play", screen);
            }
        }

        /// <summary>
        /// All three hosts share one data folder: dismissing the overlay with a touch alone lets it
        /// return on the next start, while checking checkDontShowHint before the touch keeps it
        /// away from the third start on.
        /// </summary>
        [Fact]
        public void TheFirstStartOverlayStaysAwayOnceItWasToldSo()
        {
            string data = HostProcess.NewDataFolder();
            using (var host = new HostProcess(3, data))
            {
                Assert.Contains("dialog: ExplanationOverlay", host.Screen());
                Assert.DoesNotContain("dialog:", host.Screen("touch"));
            }
            using (var host = new HostProcess(3, data))
            {
                Assert.Contains("dialog: ExplanationOverlay", host.Screen());
                host.Run("switch checkDontShowHint on", "touch");
            }
            using (var host = new HostProcess(3, data))
                Assert.DoesNotContain("dialog: ExplanationOverlay", host.Screen());
        }

        /// <summary>
        /// The help button leaves the app: Run returns the host output containing a VIEW intent for
        /// an https address, and okBtn closes the dialog.
        /// </summary>
        [Fact]
        public void TheAboutDialogOpensClosesAndHandsOnTheHelpAddress()
        {
            using (var host = new HostProcess(3, HostProcess.NewDataFolder()))
            {
                host.Run("touch");
                Assert.Contains("dialog: AboutDialog", host.Screen("tap about"));
                Assert.Contains("start activity: android.intent.action.VIEW https://", host.Run("tap helpBtn"));
                Assert.DoesNotContain("dialog:", host.Screen("tap okBtn"));
            }
        }
    }
}
