using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The devices' protocol as the program joins it, on the phone stand-in.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Each product's status frame, read through BluetoothModule when it pairs: MainScreen shows the state the
        /// device's own buttons left it in (kept state, in the product's own bytes of the frame).
        /// </summary>
        [Theory]
        [InlineData(Devices.Original, "{ \"MotorEnabled\": true, \"MotorSpeed\": 70 }", "] 7\n")]
        [InlineData(Devices.Pro, "{ \"MotorEnabled\": true, \"MotorSpeed\": 30 }", "] 3\n")]
        [InlineData(Devices.Button, "{ \"MotorEnabled\": true, \"MotorSpeed\": 6 }", "] 7\n")]
        [InlineData(Devices.Breez, "{ \"FanEnabled\": true, \"FanSpeed\": 30 }", "{f068}\n3\n")]
        [InlineData(Devices.Moon, "{ \"MotorEnabled\": true }", "] <Power>\n")]
        public void MainScreenShowsTheStateTheDeviceReports(string device, string state, string shown)
        {
            using var phone = new PhoneRun(device);
            phone.WaitFor("== StartScreen");
            var file = Directory.GetFiles(Path.Combine(phone.DataFolder, "devices")).Single();
            var kept = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            foreach (var field in JsonNode.Parse(state).AsObject())
            {
                kept[field.Key] = field.Value.DeepClone();
            }
            File.WriteAllText(file, kept.ToJsonString());
            phone.Restart();
            StartTests.Pair(phone);
            phone.WaitFor(shown);
        }

        /// <summary>
        /// A weekly timer set on the dashboard is written by WriteSchedule, kept by the device and, after a restart,
        /// read back by ScheduleRequest into TimersManager from the on frame and the off frame together.
        /// </summary>
        [Fact]
        public void AWeeklyTimerIsReadBackFromTheDeviceAfterARestart()
        {
            // V5: WriteSchedule's 17-byte frames, read back in the Pro layout (the plain layout: SchedulerTests).
            using var phone = new PhoneRun(Devices.OriginalV5);
            StartTests.Pair(phone);
            phone.Tap("· Scheduler");
            phone.Tap("<PlusWhite.png>");
            phone.Tap("Start");
            phone.Tap("Stop");
            phone.Type("time: \"10:00", "21:30");
            phone.Type("time: \"6:00", "07:15");
            phone.Send("tap M");
            phone.Send("tap F");
            phone.WaitFor("F (on)");
            // The sound turned on, as the device's status shows, comes after the schedule in the write queue.
            phone.Tap("· Volume");
            phone.Tap("<Slower.png>");
            phone.WaitFor("] 5\n");

            phone.Restart();
            phone.WaitFor("== MainScreen");
            phone.Tap("· Scheduler");
            var screen = phone.WaitFor("time: \"7:15");
            Assert.Contains("time: \"9:30", screen);
            Assert.Equal(new[] { "M", "F" }, Regex.Matches(screen, @"\] (\w) \(on\)").Select(m => m.Groups[1].Value));
        }
    }
}
