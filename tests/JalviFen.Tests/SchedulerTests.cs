/*
 * These tests drive the Scheduler and Settings pages on a PhoneRun with one paired device. Each
 * test then waits until the device's stored JSON state reflects what was entered, and reopens the
 * app to check that the screen reads the values back. Timer and fade data are stored as base64
 * byte arrays, which Bytes decodes so the tests can check single bytes. Screen elements are
 * numbered "[n]", and After finds the number of an element under a heading so that "tap n" and
 * "type n" commands can target it. Every wait polls until it matches or until a 30-second deadline
 * fails the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The sleep timer, the stop time, the weekly timers, the Pro schedules and the fade, on the phone stand-in.</summary>
    public class SchedulerTests
    {
        /// <summary>
        /// The device string becomes the only device nearby. StartTests.Pair pairs it before the
        /// Scheduler tab is opened, and the caller disposes the returned phone.
        /// </summary>
        static PhoneRun Open(string device)
        {
            var phone = new PhoneRun(device);
            StartTests.Pair(phone);
            phone.Tap("· Scheduler");
            return phone;
        }

        /// <summary>
        /// Restarting means the screen is built again from what the device reports, not from
        /// anything the app still holds in memory.
        /// </summary>
        static void Reopen(PhoneRun phone)
        {
            phone.Restart();
            phone.WaitFor("== MainScreen");
            phone.Tap("· Scheduler");
        }

        /// <summary>The number of the first element showing the text after the anchor's line, once the screen shows one.</summary>
        static int After(PhoneRun phone, string anchor, string text)
        {
            phone.WaitFor(anchor);
            // The regex finds the anchor, then lazily skips whole lines up to the first "[n] text"
            // after it. Lines above the anchor are never matched. For example, in "Timer 1\n[12]
            // Start" the result is 12.
            return int.Parse(Shows(phone, Regex.Escape(anchor) + @"(?:.*\n)*?\[(\d+)\] " + Regex.Escape(text)).Groups[1].Value);
        }

        /// <summary>Waits until the device's kept state passes the check (what the app wrote has reached the device).</summary>
        internal static void DeviceKeeps(PhoneRun phone, Func<JsonNode, bool> check)
        {
            // The device keeps its state in the single file inside the phone's devices folder.
            var file = Path.Combine(phone.DataFolder, "devices");
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    // A read can happen while the file is being rewritten. An IOException or
                    // JsonException then counts as not kept yet, and the loop retries after 100
                    // ms.
                    if (check(JsonNode.Parse(File.ReadAllText(Directory.GetFiles(file).Single()))))
                    {
                        return;
                    }
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                }
                Assert.True(DateTime.UtcNow < deadline, "The device did not keep what the app wrote.");
            }
        }

        /// <summary>Opens a new Pro schedule on the days given, its start and stop times set.</summary>
        static void NewProSchedule(PhoneRun phone, params string[] days)
        {
            phone.Tap("· Schedule");
            foreach (var day in days)
            {
                // The "\n" after a day letter makes the match whole-line, so "S" or "T" cannot
                // match a longer label.
                phone.Send("tap " + After(phone, "Save", day + "\n"));
            }
            phone.Send("tap " + After(phone, "Start", "Set time"));
            phone.Send("tap " + After(phone, "Stop", "Set time"));
        }

        /// <summary>Waits until the days shown on are these, in screen order.</summary>
        static void DaysOn(PhoneRun phone, params string[] days)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // The matched letters come from every "(on)" day on the screen, in order, across all
            // timers. That is why the same letter can appear more than once, as in "T", "M".
            while (!Regex.Matches(phone.Screen, @"\] (\w) \(on\)").Select(m => m.Groups[1].Value).SequenceEqual(days))
            {
                Assert.True(DateTime.UtcNow < deadline, "Days on not shown:\n" + phone.Screen);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the last screen matches the pattern.</summary>
        static Match Shows(PhoneRun phone, string pattern)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            Match match;
            while (!(match = Regex.Match(phone.Screen, pattern)).Success)
            {
                Assert.True(DateTime.UtcNow < deadline, $"'{pattern}' not shown:\n" + phone.Screen);
                Thread.Sleep(50);
            }
            return match;
        }

        /// <summary>
        /// A JSON string node holding base64 is decoded into the raw bytes the device stores.
        /// </summary>
        static byte[] Bytes(JsonNode node) => Convert.FromBase64String((string)node);

        static void Wheels(PhoneRun phone, string hours, string minutes)
        {
            // The element after the hours wheel is taken to be the minutes wheel. Each wait makes
            // sure the value has been applied before the next command.
            phone.Type("wheel:", hours);
            phone.WaitFor($"wheel: {hours}\n");
            phone.Send($"type {phone.Number($"wheel: {hours}") + 1} {minutes}");
            phone.WaitFor($"wheel: {minutes}\n");
        }

        [Fact]
        public void SleepTimerCountdownComesFromTheDeviceAndIsCancelled()
        {
            using var phone = Open(Devices.Breez);
            // 1 h 30 min is 5400 seconds, which does not fit in one byte (255). That is why
            // reading it back after the restart exercises the longer count.
            Wheels(phone, "1", "30");
            phone.Tap("Start");
            phone.WaitFor("1 hr 30 mins");
            // A TimerEnd value means the device has a running sleep timer. Cancelling it must make
            // TimerEnd null again.
            DeviceKeeps(phone, kept => kept["TimerEnd"] != null);

            // A new arrival shows what the device counts (more than one byte of seconds).
            Reopen(phone);
            phone.WaitFor("1 hr 30 mins");
            phone.Tap("Cancel");
            phone.WaitFor("wheel:");
            DeviceKeeps(phone, kept => kept["TimerEnd"] == null);
        }

        [Fact]
        public void SleepTimerCountdownEndsWhenTheDeviceTimerRunsOut()
        {
            using var phone = Open(Devices.Pro);
            Wheels(phone, "0", "1");
            phone.Tap("Start");
            phone.WaitFor("Cancel");
            // A one-minute timer ends on the device, and the page must go back to its wheels by
            // itself. The longer limit gives the countdown time to run out.
            phone.WaitFor("wheel:", 100);
        }

        [Fact]
        public void DailyStopTimeIsWrittenAndReadBack()
        {
            using var phone = Open(Devices.OriginalV1);
            phone.Type("time:", "23:15");
            phone.Tap("switch: off");
            phone.WaitFor("switch: on");
            // Switching the stop time on must store both the hour and the minute, and also start a
            // TimerEnd.
            DeviceKeeps(phone, kept => (int)kept["TimerHour"] == 23 && (int)kept["TimerMinute"] == 15 && kept["TimerEnd"] != null);

            Reopen(phone);
            // The 24-hour 23:15 typed here reads back as 11:15 PM. \W+ accepts whatever non-word
            // separator comes before PM.
            Shows(phone, @"time: ""11:15\W+PM""\nStop Time\n\[\d+\] switch: on");
        }

        [Fact]
        public void WeeklyTimersAddUpToSevenEnableDeleteAndReadBack()
        {
            using var phone = Open(Devices.Button);
            // The eighth tap checks the limit: the screen must still end at Timer 7.
            for (int i = 1; i <= 8; i++)
            {
                phone.Tap("] Timer");
                phone.WaitFor($"Timer {Math.Min(i, 7)}\n");
            }
            Assert.DoesNotContain("Timer 8", phone.Screen);

            phone.Send("tap " + After(phone, "Timer 1", "Start"));
            phone.Send("tap " + After(phone, "Timer 1", "Stop"));
            // The typed times replace the defaults of 10:00 and 6:00. On reopening they read back
            // as 9:30 and 7:15 in 12-hour form.
            phone.Send($"type {After(phone, "Timer 1", "time: \"10:00")} 21:30");
            phone.Send($"type {After(phone, "Timer 1", "time: \"6:00")} 07:15");
            phone.Send("tap " + After(phone, "Timer 1", "M"));
            // In byte 1 of a timer record, bit 1 (0b10) marks Monday.
            DeviceKeeps(phone, kept => Bytes(kept["OffTimers"][0])[1] == 0b10);
            // The first day of a timer with a time enables it; the switch turns it off and on again.
            phone.Send("tap " + After(phone, "Timer 1", "switch: on"));
            DeviceKeeps(phone, kept => Bytes(kept["OffTimers"][0])[1] == 0);
            phone.Send("tap " + After(phone, "Timer 1", "switch: off"));
            DeviceKeeps(phone, kept => Bytes(kept["OffTimers"][0])[1] == 0b10);
            // Deleting Timer 2 renumbers the rest, so seven timers become six.
            phone.Send("tap " + After(phone, "Timer 2", "X"));
            phone.WaitFor("Timer 6\n");
            Assert.DoesNotContain("Timer 7", phone.Screen);

            Reopen(phone);
            var screen = phone.WaitFor("time: \"7:15");
            Assert.Contains("time: \"9:30", screen);
            DaysOn(phone, "M");
            // Only Timer 1, which has times and a day, is read back. The empty timers are not
            // recreated.
            Assert.DoesNotContain("Timer 2", screen);
            phone.Send("tap " + After(phone, "Timer 1", "X"));
            // Deleting the last timer must clear the day bits in both the on and the off records.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[1] == 0 && Bytes(kept["OffTimers"][0])[1] == 0);
        }

        [Fact]
        public void AnEnabledWeekDayBelongsToOneEnabledTimer()
        {
            using var phone = Open(Devices.Original);
            phone.Tap("] Timer");
            phone.Tap("] Timer");
            phone.Send("tap " + After(phone, "Timer 1", "Start"));
            phone.Send("tap " + After(phone, "Timer 1", "M"));
            phone.Send("tap " + After(phone, "Timer 1", "T"));
            phone.Send("tap " + After(phone, "Timer 2", "Start"));
            phone.Send($"type {After(phone, "Timer 2", "time: \"10:00")} 20:00");
            // Monday taken by the second timer (enabled by its first day) leaves the first.
            phone.Send("tap " + After(phone, "Timer 2", "M"));
            // Monday now belongs only to Timer 2, and Timer 1 keeps Tuesday.
            DaysOn(phone, "T", "M");

            // A disabled timer keeps its day; enabling it again takes the day back.
            phone.Send("tap " + After(phone, "Timer 2", "switch: on"));
            phone.Send("tap " + After(phone, "Timer 1", "M"));
            DaysOn(phone, "M", "T", "M");
            phone.Send("tap " + After(phone, "Timer 2", "switch: off"));
            DaysOn(phone, "T", "M");
            // Bytes 4 and 5 of the first on record hold the start as minutes: 1440 + 20 × 60 =
            // 2640, which is Timer 2's 20:00 now that it owns Monday again.
            DeviceKeeps(phone, kept => BitConverter.ToUInt16(Bytes(kept["OnTimers"][0]), 4) == 1440 + 20 * 60);
        }

        [Fact]
        public void ProScheduleIsAddedEditedSwitchedAndDeletedAndReadBack()
        {
            using var phone = Open(Devices.Pro);
            // The schedule is created with Monday and Wednesday selected and both times set.
            NewProSchedule(phone, "M", "W");
            phone.Send($"type {After(phone, "Start", "time:")} 22:30");
            phone.Send($"type {After(phone, "Stop", "time:")} 07:00");
            phone.Send("tap " + After(phone, "Sound", "switch: off"));
            phone.Send("tap " + After(phone, "Sound", "{f067}"));
            phone.WaitFor("\n6\n");
            phone.Tap("Save");
            // "S x2" stands for the two S days, neither of them on. A stop earlier than the start
            // is shown with "(Next Day)".
            phone.WaitFor("Schedule 1 · M (on) · T · W (on) · T · F · S x2 · 10:30 PM - 7:00 AM (Next Day)");
            phone.Send("tap " + After(phone, "Schedule 1", "switch: on"));
            // Switching the schedule off clears its day bits but keeps its start: 22:30 is 1350
            // minutes, and 1440 + 1350 = 2790.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[1] == 0 && BitConverter.ToUInt16(Bytes(kept["OnTimers"][0]), 4) == 1440 + 1350);

            Reopen(phone);
            phone.WaitFor("Schedule 1 · M (on) · T · W (on) · T · F · S x2 · 10:30 PM - 7:00 AM (Next Day)");
            phone.Send("tap " + After(phone, "Schedule 1", "switch: off"));
            phone.Tap("Schedule 1 ·");
            phone.Send("tap " + After(phone, "Save", "W (on)"));
            phone.Send("tap " + After(phone, "Save", "F\n"));
            phone.Send("tap " + After(phone, "Sound", "{f068}"));
            phone.WaitFor("\n5\n");
            phone.Tap("Save");
            phone.WaitFor("Schedule 1 · M (on) · T · W · T · F (on) · S x2 · 10:30 PM - 7:00 AM (Next Day)");
            // 0b100010 sets bit 1 (Monday) and bit 5 (Friday). Byte 16 holds the Sound level of 5
            // as 50.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[1] == 0b100010 && Bytes(kept["OnTimers"][0])[16] == 50);

            Reopen(phone);
            phone.Tap("Schedule 1 ·");
            phone.WaitFor("\n5\n");
            phone.Tap("Delete Schedule");
            phone.WaitFor("Delete Timer?");
            // Cancel in the "Delete Timer?" dialog must leave the schedule in place. Only the
            // later "] Delete" removes it.
            phone.Tap("Cancel");
            phone.Tap("Delete Schedule");
            phone.Tap("] Delete");
            phone.WaitFor("Fade In/Out");
            Assert.DoesNotContain("Schedule 1", phone.Screen);
            // After the delete, every byte past the first one must be zero.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0]).Skip(1).All(b => b == 0));
        }

        [Fact]
        public void AProScheduleCardsSwipeItemDeletesIt()
        {
            using var phone = Open(Devices.Pro);
            NewProSchedule(phone, "M");
            phone.Tap("Save");
            phone.WaitFor("Schedule 1 · M (on)");
            // The save must reach the device before the swipe item's X deletes the schedule, so
            // that the deletion is the change being checked.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[1] == 0b10);
            phone.Tap("] X");
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0]).Skip(1).All(b => b == 0));
            ConnectionTests.WaitWithout(phone, "Fade In/Out", "Schedule 1");
        }

        [Fact]
        public void BreezScheduleTurnsOnWithFanOrTemperatureReadBack()
        {
            using var phone = Open(Devices.Breez);
            phone.Tap("· Schedule");
            phone.Send("tap " + After(phone, "Save", "S\n"));
            phone.Send("tap " + After(phone, "Start", "Set time"));
            phone.Send("tap " + After(phone, "Airflow", "switch: off"));
            phone.Send("tap " + After(phone, "Airflow", "{f067}"));
            phone.WaitFor("\n6\n");
            phone.Tap("Save");
            // Airflow level 6 is stored as 60 in byte 18, and byte 17 stays 0 while Auto
            // Temperature is off.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[18] == 60 && Bytes(kept["OnTimers"][0])[17] == 0);

            Reopen(phone);
            phone.Tap("Schedule 1 ·");
            Shows(phone, @"Airflow\n\[\d+\] switch: on\n.*\n6\n");
            phone.Send("tap " + After(phone, "Auto Temperature", "switch: off"));
            phone.Send("tap " + After(phone, "Auto Temperature", "{f067}"));
            phone.WaitFor("76°");
            phone.Tap("Save");
            // With Auto Temperature on at 76°, byte 17 holds 76 and byte 18 reads 50.
            DeviceKeeps(phone, kept => Bytes(kept["OnTimers"][0])[17] == 76 && Bytes(kept["OnTimers"][0])[18] == 50);

            Reopen(phone);
            phone.Tap("Schedule 1 ·");
            Shows(phone, @"Auto Temperature\n\[\d+\] switch: on\n.*\n76°");
        }

        [Fact]
        public void FadeSwitchAndFadeTimeOldFirmwareAreReadBack()
        {
            using var phone = Open(Devices.Original);
            phone.Send("tap " + After(phone, "Fade In/Out", "switch: off"));
            phone.Tap("Got it");
            phone.Tap("· Settings");
            phone.Tap("Fade Time");
            phone.WaitFor("Off\n");
            // In this test "<Minus> x2" steps the fade time up, from Off to 30 sec and then to 1
            // min.
            phone.Tap("<Minus> x2");
            phone.WaitFor("30 sec");
            phone.Tap("<Minus> x2");
            phone.WaitFor("1 min");
            // The stored value has two five-byte halves. Each half holds 1 followed by 60, the
            // one-minute fade time.
            DeviceKeeps(phone, kept => Bytes(kept["Fade"]).SequenceEqual(new byte[] { 1, 60, 0, 0, 0, 1, 60, 0, 0, 0 }));

            Reopen(phone);
            Shows(phone, @"Fade In/Out\n\[\d+\] switch: on");
            phone.Tap("· Settings");
            phone.Tap("Fade Time");
            phone.WaitFor("1 min");
        }

        [Fact]
        public void FadeOutAloneOnTheDeviceShowsTheFadeOn()
        {
            // The device file is edited before pairing, and the restart makes the app read the
            // edited state.
            using var phone = new PhoneRun(Devices.Original);
            phone.WaitFor("== StartScreen");
            var file = Directory.GetFiles(Path.Combine(phone.DataFolder, "devices")).Single();
            var kept = JsonNode.Parse(File.ReadAllText(file));
            // Only the second five-byte half is set. The switch must still show on.
            kept["Fade"] = Convert.ToBase64String(new byte[] { 0, 0, 0, 0, 0, 1, 60, 0, 0, 0 });
            File.WriteAllText(file, kept.ToJsonString());
            phone.Restart();
            StartTests.Pair(phone);
            phone.Tap("· Scheduler");
            Shows(phone, @"Fade In/Out\n\[\d+\] switch: on");
        }

        [Fact]
        public void FadeTimeStepsFromOffToTenMinutesAndBack()
        {
            using var phone = Open(Devices.Pro);
            phone.Tap("Fade In/Out · switch: off");
            phone.Tap("Got it");
            phone.Tap("· Settings");
            phone.Tap("Fade Time");
            // "10 min" appears twice, so the last up-step checks that the value stays at 10 min.
            // Reversing the list and skipping two entries gives the down-steps, from 5 min back to
            // Off.
            var steps = new[] { "Off", "30 sec", "1 min", "2 min", "3 min", "5 min", "10 min", "10 min" };
            foreach (var step in steps.Skip(1))
            {
                phone.Tap("<Minus> x2");
                phone.WaitFor($"\n{step}\n");
            }
            // At the top step, bytes 4 to 7 hold 600, which is ten minutes in seconds.
            DeviceKeeps(phone, kept => BitConverter.ToUInt32(Bytes(kept["ProFade"]), 4) == 600);
            foreach (var step in steps.Reverse().Skip(2))
            {
                // "] <Minus>" steps the value down, one entry per tap.
                phone.Tap("] <Minus>");
                phone.WaitFor($"\n{step}\n");
            }
            // Off: the default slopes and constants, read back as no override.
            DeviceKeeps(phone, kept => Bytes(kept["ProFade"]).SequenceEqual(new byte[] { 6, 0, 0, 0, 4, 0, 0, 0, 6, 0, 0, 0, 4, 0, 0, 0 }));

            Reopen(phone);
            phone.WaitFor("Fade In/Out · switch: on");
            phone.Tap("· Settings");
            phone.Tap("Fade Time");
            phone.WaitFor("Off\n");
        }
    }
}
