/*
 * Each test starts a PhoneRun from a comma-joined list of device texts and drives the app with
 * Tap, Hold and Type, and with Send of events such as near, away, sleep, resume and bluetooth. It
 * then checks the screen text that WaitFor returns, or preferences.json in DataFolder. Nearby
 * changes which devices are present only from the next Restart, so tests pair first and rewrite it
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>Pairing, reconnecting and managing devices, on the phone stand-in.</summary>
    public class ConnectionTests
    {
        /// <summary>The devices nearby from the next start on.</summary>
        internal static void Nearby(PhoneRun phone, params string[] devices)
        {
            // Each argument becomes one array element as given, so it must be a JSON text such as
            // a Devices value; with no arguments an empty array is written, which leaves no device
            // in range.
            File.WriteAllText(Path.Combine(phone.DataFolder, "devices.json"), "[" + string.Join(",", devices) + "]");
        }

        /// <summary>The last device goes out of range, the app sleeps and resumes: Connecting keeps looking.</summary>
        internal static void LoseDevice(PhoneRun phone)
        {
            // Both callers run with Devices.Original alone, so device 1 is the paired one; it
            // leaves before the sleep, so the resume starts with it out of range.
            phone.Send("away 1");
            phone.Send("sleep");
            phone.Send("resume");
            phone.WaitFor("== Connecting");
        }

        /// <summary>Waits until the screen that shows the text no longer shows the other.</summary>
        internal static string WaitWithout(PhoneRun phone, string shown, string gone)
        {
            // The deadline is tested only after WaitFor has returned a screen that still shows
            // gone, so WaitFor's time counts against it, but the deadline cannot cut short a
            // WaitFor in progress.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                var screen = phone.WaitFor(shown);
                if (!screen.Contains(gone))
                {
                    return screen;
                }
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"'{gone}' still shown:\n{screen}");
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Pairs Bedroom (the Original nearby), then, with only the Pro nearby, Kitchen from MyMachines; ends on
        /// Kitchen's MainScreen.
        /// </summary>
        static void PairTwo(PhoneRun phone)
        {
            StartTests.Pair(phone, "Bedroom");
            // With only the Pro in range after the Restart, Bedroom cannot be reached, and
            // Cancel_Button leads to MyMachines, as in MyMachinesConnectsToTheDeviceOnceSeen; Add
            // New then finds only the Pro, which is named Kitchen.
            Nearby(phone, Devices.Pro);
            phone.Restart();
            phone.Tap("Cancel_Button");
            phone.Tap("Add New");
            phone.Type("entry:", "Kitchen");
            phone.WaitFor("Kitchen · {f078}");
        }

        static void OpenList(PhoneRun phone)
        {
            // Leaves the list open, so the caller can tap or hold an entry such as Current.
            phone.Tap("{f078}");
            phone.Tap("Got it");
        }

        static void Delete(PhoneRun phone)
        {
            phone.Tap("Delete Device");
            // Waiting for the confirmation keeps the Delete tap off the screen that still shows
            // Delete Device.
            phone.WaitFor("Are you sure?");
            phone.Tap("Delete");
        }

        [Fact]
        public void PairsTheDeviceInPairingModeWhenItComesNearAfterAScanTimeout()
        {
            using var phone = new PhoneRun(Devices.OriginalNotPairing + "," + Devices.Pro);
            // Device 2 is held away, so the first scan ends without hearing it.
            phone.Send("away 2");
            phone.Tap("Get Started");
            phone.WaitFor("Searching for your device");
            // The first scan (10 s) ends unheard; the device comes near during the next one.
            Thread.Sleep(11000);
            phone.Send("near 2");
            // The empty name still pairs: the dashboard shows a name made of PRIROZO and digits,
            // and preferences.json must hold the first id below but not the second.
            phone.Type("entry:", "");

            Assert.Matches(@"PRIROZO \d+ · \{f078\}", phone.WaitFor("== MainScreen"));
            var kept = File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json"));
            Assert.Contains("4647dd20-0fe9-4824-a7b3-32e059127553", kept);
            Assert.DoesNotContain("8b408a58-bcdf-4c3d-bbd4-405cab45a3f4", kept);
        }

        [Fact]
        public void PairingPassesOverADeviceAdvertisingAnAllZeroKey()
        {
            using var phone = new PhoneRun(Devices.Original + "," + Devices.Pro);
            phone.WaitFor("Get Started");
            // The file for the second id is written while the app runs, and the Restart follows;
            // pairing must then keep the first id.
            File.WriteAllText(Path.Combine(phone.DataFolder, "devices", "8b408a58-bcdf-4c3d-bbd4-405cab45a3f4.json"), "{ \"Password\": 0, \"Firmware\": 3 }");
            phone.Restart();
            phone.Tap("Get Started");
            phone.Type("entry:", "");

            phone.WaitFor("== MainScreen");
            Assert.Contains("4647dd20-0fe9-4824-a7b3-32e059127553", File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json")));
        }

        [Fact]
        public void SearchingGoesBackToMyMachinesWhichAddsANewDevice()
        {
            using var phone = new PhoneRun(Devices.OriginalNotPairing);
            phone.Tap("Get Started");
            phone.WaitFor("Searching for your device");
            phone.Tap("Back");
            // Add New must start a new search, even from the screen that Back reaches when nothing
            // is paired.
            phone.Tap("Add New");
            phone.WaitFor("Searching for your device");
        }

        [Fact]
        public void ReconnectHelpRetriesOnceTheDeviceIsNear()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            LoseDevice(phone);
            phone.Tap("can't find");
            phone.Tap("For more help");
            phone.WaitFor("== HelpMenu");
            // Back is sent as an event and must return to CalibrationConnection; the device comes
            // near only afterwards, so the Retry tap is what connects.
            phone.Send("back");
            phone.WaitFor("== CalibrationConnection");
            phone.Send("near 1");
            phone.Tap("Retry");
            phone.WaitFor("Bedroom · {f078}");
        }

        [Fact]
        public void MyMachinesConnectsToTheDeviceOnceSeen()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            LoseDevice(phone);
            phone.Tap("Cancel_Button");
            Assert.Contains("(busy)", phone.WaitFor("== MyMachines"));
            // Bedroom is marked (busy) while it cannot be reached, and it is tapped only once that
            // mark has gone.
            phone.Send("near 1");
            WaitWithout(phone, "== MyMachines", "(busy)");
            phone.Tap("Bedroom");
            phone.WaitFor("Bedroom · {f078}");
        }

        [Fact]
        public void SwitchesToAnotherDeviceInRangeFromTheList()
        {
            using var phone = new PhoneRun(Devices.Original);
            PairTwo(phone);
            OpenList(phone);
            // Only the Pro is near after PairTwo, so Bedroom cannot connect, and Current, the
            // connected Kitchen, answers already connected.
            phone.Tap("Bedroom");
            phone.WaitFor("Unable to Connect");
            phone.Tap("Got it");
            phone.Tap("Current");
            phone.WaitFor("already connected");
            phone.Tap("Got it");

            // With both devices near, Bedroom is tapped once the reopened list no longer shows
            // (busy).
            Nearby(phone, Devices.Original, Devices.Pro);
            phone.Restart();
            phone.Tap("{f078}");
            WaitWithout(phone, "Bedroom", "(busy)");
            phone.Tap("Bedroom");
            phone.WaitFor("Bedroom · {f078}");
        }

        [Fact]
        public void RenamesOnTheDashboardAndOnMyMachinesAndKeepsTheName()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            OpenList(phone);
            phone.Hold("Current");
            phone.Tap("Rename Device");
            phone.Type("entry:", "Nursery");
            phone.Tap("Save");
            phone.WaitFor("Nursery · {f077}");

            // No device is in range, so the restart cannot connect, and the quoted name on screen
            // shows that the rename was kept; the second rename then goes through MyMachines.
            Nearby(phone);
            phone.Restart();
            phone.WaitFor("\"Nursery\"");
            phone.Tap("Cancel_Button");
            phone.Tap("{f142}");
            phone.Tap("Rename Device");
            phone.Type("entry:", "Den");
            phone.Tap("Save");
            phone.WaitFor("Den");
            phone.Restart();
            phone.WaitFor("\"Den\"");
        }

        [Fact]
        public void ForgettingTheConnectedOfTwoGoesToMyMachinesWhereTheAppThenStarts()
        {
            using var phone = new PhoneRun(Devices.Original);
            PairTwo(phone);
            OpenList(phone);
            phone.Hold("Current");
            Delete(phone);
            var machines = phone.WaitFor("== MyMachines");
            Assert.Contains("Bedroom", machines);
            Assert.DoesNotContain("Kitchen", machines);

            // Bedroom is out of range, so the app starts on MyMachines; once Bedroom is deleted
            // too, the next start goes to StartScreen.
            phone.Restart();
            phone.WaitFor("== MyMachines");
            phone.Tap("{f142}");
            Delete(phone);
            WaitWithout(phone, "Add New", "Bedroom");
            phone.Restart();
            phone.WaitFor("== StartScreen");
        }

        [Fact]
        public void ForgettingTheOnlyDeviceGoesToStartScreen()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            OpenList(phone);
            phone.Hold("Current");
            Delete(phone);
            // With no paired device left there is no MyMachines step, unlike the two-device case.
            phone.WaitFor("== StartScreen");
        }

        [Fact]
        public void ResumeGoesThroughTheLaunchRoutes()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            phone.Tap("Settings");
            phone.Tap("Help");
            phone.WaitFor("== HelpMenu");
            // The resume leaves HelpMenu and returns to the dashboard.
            phone.Send("sleep");
            phone.Send("resume");
            phone.WaitFor("Bedroom · {f078}");
        }

        [Fact]
        public void BluetoothOffShowsItsPopupWhichClosesWhenOnAfterAStartWithItOff()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            phone.Tap("Settings");
            phone.Tap("Help");
            phone.WaitFor("== HelpMenu");
            phone.Send("bluetooth off");
            phone.WaitFor("-- popup BTOffPopUp");
            phone.Send("sleep");
            phone.Send("resume");
            // Unlike a resume with Bluetooth on, this one keeps HelpMenu under the popup.
            Assert.Contains("== HelpMenu", phone.WaitFor("-- popup BTOffPopUp"));

            // Bluetooth stays off, so the Restart itself shows the popup; turning it on must close
            // the popup and reach the dashboard.
            phone.Restart();
            phone.WaitFor("-- popup BTOffPopUp");
            phone.Send("bluetooth on");
            WaitWithout(phone, "Bedroom · {f078}", "BTOffPopUp");

            // A resume with it off reconnects once it is on.
            phone.Send("bluetooth off");
            phone.Restart();
            phone.WaitFor("-- popup BTOffPopUp");
            phone.Send("sleep");
            phone.Send("resume");
            phone.WaitFor("-- popup BTOffPopUp");
            phone.Send("bluetooth on");
            WaitWithout(phone, "Bedroom · {f078}", "BTOffPopUp");
        }

        [Fact]
        public void RangeTestShowsOneToFourBarsBySignalStrength()
        {
            using var phone = new PhoneRun(string.Join(",", Devices.Original, Devices.Pro, Devices.Breez, Devices.Moon, Devices.ButtonFar));
            StartTests.Pair(phone);
            phone.Tap("Settings");
            phone.Tap("Help");
            phone.Tap("Advanced");
            phone.Tap("Start Range Test");
            var lines = phone.WaitFor("SnBtn").Split('\n');

            // A name's bars are the four lines right before the first line that holds the name,
            // and only lines that are exactly ▮ count. If the four lines above Breez are ▮, ▮, ▮
            // and another glyph, Breez has 3; a name not found gives FindIndex -1, so nothing is
            // taken and it has 0.
            int Bars(string name) => lines.Take(Array.FindIndex(lines, l => l.Contains(name))).TakeLast(4).Count(l => l == "▮");
            Assert.Equal(new[] { 4, 3, 2, 1 }, new[] { "Szpro", "Breez", "Snzmn", "SnBtn" }.Select(Bars));
        }
    }
}
