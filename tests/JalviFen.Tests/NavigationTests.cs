using Xunit;

namespace JalviFen.Tests
{
    /// <summary>Pushing and going back, with the view models' callbacks, on the phone stand-in.</summary>
    public class NavigationTests
    {
        [Fact]
        public void BackRevealsThePageBelowWhichTakesUpItsWorkAgain()
        {
            using var phone = new PhoneRun(Devices.Original);
            StartTests.Pair(phone);
            ConnectionTests.LoseDevice(phone);
            phone.Tap("Cancel_Button");
            phone.WaitFor("== MyMachines");
            phone.Send("near 1");
            phone.Send("back");
            phone.WaitFor("Bedroom · {f078}");
            phone.Send("back");
            phone.WaitFor("home screen");
        }
    }
}
