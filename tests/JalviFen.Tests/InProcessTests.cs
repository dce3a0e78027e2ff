using System;
using System.IO;
using JalviFen.Phone;
using Xunit;

namespace JalviFen.Tests
{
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
        }

        public Screen Screen { get; } = new Screen();
        public string DataFolder { get; }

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
    /// The pages nothing navigates to, opened in this process (see AppInProcess): PageTests.cs, and the two that
    /// reach the servers in ServerTests.cs.
    /// </summary>
    public partial class InProcessTests : IClassFixture<AppInProcess>
    {
        static readonly TimeSpan Deadline = TimeSpan.FromSeconds(30);
        readonly AppInProcess app;

        public InProcessTests(AppInProcess app)
        {
            this.app = app;
        }
    }
}
