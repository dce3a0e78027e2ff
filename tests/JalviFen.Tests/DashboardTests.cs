using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The device-control jobs on MainScreen, against each product's simulated device.</summary>
    public class DashboardTests
    {
        /// <summary>Pairs the one device nearby and opens the tab. A field given is what the device's own buttons would have set.</summary>
        static PhoneRun Open(string device, string tab = null, string field = null, int value = 0)
        {
            var phone = new PhoneRun(device);
            if (field != null)
            {
                phone.WaitFor("== StartScreen");
                var kept = JsonNode.Parse(File.ReadAllText(KeptFile(phone)));
                kept[field] = value;
                File.WriteAllText(KeptFile(phone), kept.ToJsonString());
                phone.Restart();
            }
            StartTests.Pair(phone);
            if (tab != null)
            {
                phone.Tap("· " + tab);
            }
            return phone;
        }

        static string KeptFile(PhoneRun phone) => Directory.GetFiles(Path.Combine(phone.DataFolder, "devices")).Single();

        /// <summary>Waits until the last screen shows, first after the anchor, the pattern's group 1 as expected (null: any); returns the match.</summary>
        static Match Shown(PhoneRun phone, string anchor, string pattern, string expected)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            Match match = Match.Empty;
            while (DateTime.UtcNow < deadline)
            {
                var screen = phone.Screen;
                var at = screen.IndexOf(anchor, StringComparison.Ordinal);
                match = at < 0 ? Match.Empty : new Regex(pattern, RegexOptions.Multiline).Match(screen, at);
                if (match.Success && (expected == null || match.Groups[1].Value == expected))
                {
                    return match;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException($"'{expected}' not shown after '{anchor}' (saw '{match.Groups[1].Value}'). Screen:\n{phone.Screen}");
        }

        /// <summary>The Volume tab's level: the number on the power button, or off.</summary>
        static void Level(PhoneRun phone, string level) => Shown(phone, "dBButton", @"^\[\d+\] (\d+|<Power\.png>)$", level ?? "<Power.png>");

        /// <summary>Waits for the switch after the label to show on or off.</summary>
        static void Switch(PhoneRun phone, string label, string state) => Shown(phone, label, @"^\[\d+\] switch: (\w+)$", state);

        /// <summary>Taps the n-th tappable element after the label.</summary>
        static void TapAfter(PhoneRun phone, string label, int n = 1)
        {
            var match = Shown(phone, label, $@"(?:^\[(\d+)\].*\n(?:.*\n)*?){{{n}}}", null);
            phone.Send("tap " + match.Groups[1].Value);
        }

        [Fact]
        public void MainScreenOpensForEachProductWithThatProductsTabs()
        {
            var products = new[]
            {
                (Devices.Original, "Volume Light Scheduler Settings", "dBButton"),
                (Devices.Pro, "Volume Light Scheduler Settings", "dBButton"),
                (Devices.Breez, "Home Light Scheduler Settings", "Auto Temperature"),
                (Devices.Button, "Volume Tone Scheduler Settings", "dBButton"),
                (Devices.Moon, "Home Scheduler Timer Settings", "Volume Up"),
            };
            foreach (var (device, tabs, shown) in products)
            {
                using var phone = Open(device);
                var screen = phone.WaitFor(shown);
                Assert.Equal(tabs, string.Join(" ", Regex.Matches(screen, @"^\[\d+\] <\w+\.png> · (\w+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)));
                if (device == Devices.Breez)
                {
                    // The other settings the Breez was asked for: its auto-temperature threshold.
                    Shown(phone, "Auto Temperature", @"^(\d+)°$", "75");
                }

                // The clock the device was given: seconds since Sunday, local time.
                var kept = JsonNode.Parse(File.ReadAllText(KeptFile(phone)));
                var setAt = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(kept["ClockSetAt"].ToString()).ToUniversalTime(), TimeZoneInfo.FindSystemTimeZoneById("America/New_York"));
                var expected = (setAt - setAt.Date.AddDays(-(int)setAt.DayOfWeek)).TotalSeconds;
                Assert.InRange((double)kept["Clock"], expected - 5, expected + 1);
            }
        }

        [Fact]
        public void SoundTurnsOnFromEitherVolumeKeyAndStepsALevel()
        {
            using var phone = Open(Devices.Original);
            Level(phone, null);
            phone.Tap("<Slower.png>");
            Level(phone, "5");
            phone.Tap("<Faster.png>");
            Level(phone, "6");
            phone.Tap("<Slower.png>");
            Level(phone, "5");
            TapAfter(phone, "dBButton");
            Level(phone, null);
        }

        [Fact]
        public void VolumeStaysBetweenLevelsOneAndTen()
        {
            // A Button at its top speed (9, level 10), off; its keys step one speed a level.
            using var phone = Open(Devices.Button, field: "MotorSpeed", value: 9);
            phone.Tap("<Faster.png>");
            Level(phone, "10");
            phone.Tap("<Faster.png>");
            // Off and on again: the device's answers come in order, so a level sent above 10 would show now.
            TapAfter(phone, "dBButton");
            Level(phone, null);
            phone.Tap("<Faster.png>");
            Level(phone, "10");
            for (var level = 9; level >= 1; level--)
            {
                phone.Tap("<Slower.png>");
                Level(phone, level.ToString());
            }
            phone.Tap("<Slower.png>");
            TapAfter(phone, "dBButton");
            Level(phone, null);
            phone.Tap("<Slower.png>");
            Level(phone, "1");
        }

        [Fact]
        public void ButtonNextSoundCyclesSixSoundsAndStreamingModeHidesTheMenu()
        {
            using (var phone = Open(Devices.Button, "Tone"))
            {
                // With the sound off, next sound turns it on.
                phone.Tap("<NextSound>");
                phone.Tap("· Volume");
                Level(phone, "5");
                phone.Tap("· Tone");
                foreach (var sound in new[] { 2, 3, 4, 5, 6, 1 })
                {
                    phone.Tap("<NextSound>");
                    Shown(phone, "<NextSound>", @"^(Sound \d)$", $"Sound {sound}");
                }
            }
            using (var phone = Open(Devices.Button, field: "Tone", value: (int)JalviFen.Enums.ButtonTones.Bluetooth))
            {
                var screen = phone.WaitFor("Streaming Mode");
                Assert.DoesNotContain("· Volume", screen);
                Assert.DoesNotContain("· Tone", screen);
            }
        }

        [Fact]
        public void NightLightLevelsAndNightModeWithItsTipShownOnce()
        {
            using var phone = Open(Devices.Pro, "Light");
            foreach (var (zone, image) in new[] { ("High", "Nightlight3"), ("Medium", "Nightlight2"), ("Low", "Nightlight1"), ("Off", "NightlightOff") })
            {
                phone.Tap($"(tap: {zone})");
                Shown(phone, "Nightlight Brightness", @"^<(\w+)\.png>$", image);
            }
            phone.Tap("(tap: NightMode)");
            phone.WaitFor("Night Mode ensures the lights remain off");
            phone.Send("tap 1");
            Shown(phone, "Nightlight Brightness", @"^<(\w+)\.png>$", "Nightmode");
            Switch(phone, "Nightlight Brightness", "on");
            // Night mode again turns the light off; once more turns night mode on without the tip.
            phone.Tap("(tap: NightMode)");
            Shown(phone, "Nightlight Brightness", @"^<(\w+)\.png>$", "NightlightOff");
            phone.Tap("(tap: NightMode)");
            Shown(phone, "Nightlight Brightness", @"^<(\w+)\.png>$", "Nightmode");
            Assert.DoesNotContain("-- dialog --", phone.Screen);
        }

        [Fact]
        public void LightTabOfADeviceWithoutNightLightAlerts()
        {
            using var phone = Open(Devices.OriginalV2, "Light");
            phone.WaitFor("The nightlight feature is not supported for this device.");
        }

        [Fact]
        public void BreezPowerAirflowWhiteNoiseAutoTemperatureAndTheUnitKept()
        {
            using var phone = Open(Devices.Breez);
            Shown(phone, "Room Temperature", @"^Room Temperature\n(\d+)°$", null);
            TapAfter(phone, "Airflow");
            Switch(phone, "Airflow", "on");
            TapAfter(phone, "Airflow", 3);
            Shown(phone, "Airflow", @"^(\d+)$", "6");
            TapAfter(phone, "Airflow", 2);
            Shown(phone, "Airflow", @"^(\d+)$", "5");
            TapAfter(phone, "White Noise");
            Switch(phone, "White Noise", "on");
            TapAfter(phone, "White Noise", 3);
            Shown(phone, "White Noise", @"^(\d+)$", "6");
            TapAfter(phone, "White Noise", 2);
            Shown(phone, "White Noise", @"^(\d+)$", "5");

            // Auto temperature takes the fan over from the airflow switch.
            TapAfter(phone, "Auto Temperature", 2);
            Switch(phone, "Auto Temperature", "on");
            TapAfter(phone, "Auto Temperature", 4);
            Shown(phone, "Auto Temperature", @"^(\d+)°$", "76");
            TapAfter(phone, "Auto Temperature", 3);
            Shown(phone, "Auto Temperature", @"^(\d+)°$", "75");

            // Power off keeps what ran (auto temperature is turned off first) and brings it back.
            phone.Tap("<Power>");
            Shown(phone, "Auto Temperature", @"^\[\d+\] <Power>( \(on\))?$", "");
            Switch(phone, "White Noise", "off");
            Switch(phone, "Auto Temperature", "off");
            phone.Tap("<Power>");
            Shown(phone, "Auto Temperature", @"^\[\d+\] <Power>( \(on\))?$", " (on)");
            Switch(phone, "White Noise", "on");

            phone.Tap("· Settings");
            TapAfter(phone, "Temperature Unit");
            Switch(phone, "Temperature Unit", "on");
            phone.Restart();
            phone.Tap("· Home");
            Shown(phone, "Auto Temperature", @"^([\d.]+)°$", "24");
        }

        [Fact]
        public void AutoTemperatureThresholdStaysBetween60And100()
        {
            foreach (var (bound, key) in new[] { (100, 4), (60, 3) })
            {
                using var phone = Open(Devices.Breez, field: "AutoTempThreshold", value: bound);
                Shown(phone, "Auto Temperature", @"^(\d+)°$", bound.ToString());
                TapAfter(phone, "Auto Temperature", key);
                // The device answers in order: once the white noise shows on, a threshold sent past the bound would show.
                TapAfter(phone, "White Noise");
                Switch(phone, "White Noise", "on");
                Shown(phone, "Auto Temperature", @"^(\d+)°$", bound.ToString());
            }
        }

        [Fact]
        public void MoonSoundOnOffVolumeUpToThirtyAndSoundChoice()
        {
            const string power = @"^\[\d+\] <Power>( \(on\))?$";
            using var phone = Open(Devices.Moon, field: "Volume", value: 29);
            // The power button shows the on colour (no highlight) once the device's status says so.
            phone.Tap("<Power>");
            Shown(phone, "Sound 10", power, "");
            phone.Tap("<Power>");
            Shown(phone, "Sound 10", power, " (on)");
            // Volume up plays the sound, a step up from the volume the status gave.
            phone.Tap("Volume Up");
            Shown(phone, "Sound 10", power, "");
            SchedulerTests.DeviceKeeps(phone, kept => (int)kept["Volume"] == 30);
            phone.Tap("Volume Up");
            // The device answers in order: once the sound shows off, a volume sent past 30 would be kept.
            phone.Tap("<Power>");
            Shown(phone, "Sound 10", power, " (on)");
            SchedulerTests.DeviceKeeps(phone, kept => (int)kept["Volume"] == 30 && !(bool)kept["MotorEnabled"]);
            phone.Tap("Sound 3");
            Shown(phone, "Sound 10", power, "");
            phone.Tap("Volume Down");
            SchedulerTests.DeviceKeeps(phone, kept => (int)kept["Volume"] == 29 && (int)kept["Tone"] == 3);
        }

        [Fact]
        public void AutoTimeAndSmartPlugAreReadBackFromTheDevice()
        {
            using var phone = Open(Devices.Pro, "Settings");
            TapAfter(phone, "Auto Time Mode");
            Switch(phone, "Auto Time Mode", "on");
            TapAfter(phone, "Smart Plug Mode");
            Switch(phone, "Smart Plug Mode", "on");
            phone.Restart();
            phone.Tap("· Settings");
            Switch(phone, "Auto Time Mode", "on");
            Switch(phone, "Smart Plug Mode", "on");
            // The time zone went in two parts.
            Assert.Equal("EST5EDT,M3.2.0,M11.1.0", JsonNode.Parse(File.ReadAllText(KeptFile(phone)))["TimeZone"].ToString());
        }

        [Fact]
        public void LosingTheDeviceOnMainScreenGoesToConnecting()
        {
            using var phone = Open(Devices.Pro);
            phone.Send("away 1");
            phone.WaitFor("== Connecting");
        }
    }
}
