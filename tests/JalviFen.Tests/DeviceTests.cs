using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalviFen.Core.Modules;
using JalviFen.Enums;
using JalviFen.Modules;
using JalviFen.Phone;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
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
        [InlineData(Devices.Moon, "{ \"MotorEnabled\": true, \"Volume\": 7, \"Tone\": 3 }", "Volume 7 · Sound 3")]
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

    /// <summary>
    /// The app started in this test process on the phone stand-in's screen, with one Original nearby. It owns the
    /// process's singletons (Application, BluetoothModule, the radio and its devices, Preferences): no other test
    /// class may start the app or touch those in-process.
    /// </summary>
    public sealed class AppInProcess : IDisposable
    {
        public AppInProcess()
        {
            DataFolder = Directory.CreateTempSubdirectory("jalvifen-").FullName;
            var devices = Path.Combine(DataFolder, "devices.json");
            File.WriteAllText(devices, "[" + Devices.Original + "]");
            Screen.Start(DataFolder, devices);
            Screen.WaitFor("== StartScreen", TimeSpan.FromSeconds(30));
            LastDeviceAtStart = BluetoothModule.Instance.LastConnectedPrirozo;
        }

        public Screen Screen { get; } = new Screen();
        public string DataFolder { get; }

        /// <summary>What BluetoothModule's constructor left as the last device, nothing being saved yet.</summary>
        public CoupledPrirozo LastDeviceAtStart { get; }

        public void Dispose()
        {
            Screen.Stop();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// What no screen shows, through the app's own objects in this process (see AppInProcess); the pages nothing
    /// navigates to are in PageTests.cs.
    /// </summary>
    public partial class InProcessTests : IClassFixture<AppInProcess>
    {
        static readonly TimeSpan Deadline = TimeSpan.FromSeconds(30);
        static readonly Guid StatusCharacteristic = new Guid("80c37f00-cc16-11e4-8830-0800200c9a66");
        readonly AppInProcess app;

        public InProcessTests(AppInProcess app)
        {
            this.app = app;
        }

        [Fact]
        public void NothingSavedLeavesTheEmptyLastDeviceAndTheReviewPromptOn()
        {
            Assert.NotNull(app.LastDeviceAtStart);
            Assert.Equal(Guid.Empty, app.LastDeviceAtStart.Id);
            Assert.Equal(0UL, app.LastDeviceAtStart.Password);
            Assert.True(SettingsModule.PromptforAppReview);
        }

        [Fact]
        public async Task TheDeviceTakesOnlyThePasswordItAdvertised()
        {
            var module = BluetoothModule.Instance;
            var discovered = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            module.PrirozoDiscovered += (s, e) => discovered.TrySetResult(e.Device);
            module.PrirozoConnected += (s, e) => connected.TrySetResult(true);
            App.TryConnecting = true;
            await module.StartScanningAsync();
            var device = await discovered.Task.WaitAsync(Deadline);
            var password = BitConverter.ToUInt64(device.AdvertisementRecords.Single(r => r.Type == AdvertisementRecordType.ManufacturerSpecificData).Data, 3);

            Assert.True(await module.ConnectToDeviceAsync(device, password + 1));
            var refused = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var status = (await device.GetServicesAsync()).SelectMany(s => s.GetCharacteristicsAsync().Result).Single(c => c.Id == StatusCharacteristic);
            status.ValueUpdated += (s, e) => refused.TrySetResult((e.Characteristic.Value[10] & 1) == 0);
            Assert.True(await refused.Task.WaitAsync(Deadline));
            Assert.Equal(ConnectionState.Connecting, module.ConnectionState);
            Assert.False(connected.Task.IsCompleted);
            Assert.Empty(module.CoupledSnoozes);

            await module.DisconnectDevicesAsync();
            Assert.True(await module.ConnectToDeviceAsync(device, password));
            await connected.Task.WaitAsync(Deadline);
            Assert.True(module.StatusFrame.PasswordReceived);
            Assert.Equal(password, module.CoupledSnoozes.Single(s => s.Id == device.Id).Password);
            Assert.Equal(device.Id, module.LastConnectedPrirozo.Id);
            await module.DisconnectDevicesAsync();
        }
    }
}
