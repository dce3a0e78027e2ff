using System.IO;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The start and the launch routes, on the phone stand-in.</summary>
    public class StartTests
    {
        /// <summary>Pairs the one device nearby from StartScreen and names it; ends on its MainScreen.</summary>
        internal static void Pair(PhoneRun phone, string name = "Bedroom")
        {
            phone.Tap("Get Started");
            phone.Type("entry:", name);
            phone.WaitFor("== MainScreen");
        }

        [Fact]
        public void StartsOnStartScreenThenOnConnectingOnceADeviceIsPaired()
        {
            using var phone = new PhoneRun(Devices.Pro);
            phone.WaitFor("== StartScreen");
            Pair(phone);

            File.WriteAllText(Path.Combine(phone.DataFolder, "devices.json"), "[]");
            phone.Restart();
            phone.WaitFor("== Connecting");
        }
    }
}
