/*
 * These tests run the app's network jobs against StandIns servers started in a temporary folder.
 * The servers record mails, firmware reports, subscriptions and table rows so the tests can assert
 * on them. To make a service unreachable, a test starts servers, keeps their address and disposes
 * them before the phone runs. The "network on" and "network off" commands switch the phone's
 * connection between attempts. InProcessTests opens EmailSignupPage and WarrantyPage by name and
 * submits an address to servers that keep their state under the app's data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using JalviFen.Servers;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>
    /// The jobs that reach the network, against the stand-in servers started here. Nothing in the app opens
    /// EmailSignupPage or WarrantyPage: those two jobs are in InProcessTests, which shares this collection since
    /// the servers started in this process set its JALVIFEN_SERVERS.
    /// </summary>
    [Collection("Servers")]
    public sealed class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it with all its contents.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("jalvifen-servers-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        static void FillContactForm(PhoneRun phone)
        {
            phone.Tap("Get Started");
            phone.Tap("What if I can't find my device?");
            phone.Tap("Contact Support");
            phone.WaitFor("== Contact");
            // The form's fields are reached by fixed element numbers on the Contact page: 3 for
            // name, 4 for email and 6 for message.
            phone.Send("tap 3");
            phone.Type("entry: (Enter Name)", "Ann Lee");
            phone.Send("tap 4");
            phone.Type("entry: (Enter Email)", "ann@example.org");
            phone.Send("tap 6");
            phone.Type("editor: (Enter Message)", "It hums.");
        }

        [Fact]
        public void TheContactFormIsMailedToSupportOnceTheNetworkIsOn()
        {
            using var servers = StandIns.Start(folder);
            // No device is needed, so the device list is empty.
            using var phone = new PhoneRun("", servers.Address);
            FillContactForm(phone);
            phone.Send("network off");
            phone.Tap("Submit");
            phone.WaitFor("Please connect to the internet");
            phone.Send("network on");
            phone.Tap("Submit");
            phone.WaitFor("Done");
            var mail = servers.Mails.Single();
            // Single() fails if the first Submit, made while the network was off, also sent a
            // mail.
            Assert.Equal(("app@mailer.example", "support@helpdesk.example", "JalviFen Support"), (mail.From, mail.To.Single(), mail.Subject));
            Assert.StartsWith("Name: Ann Lee\nEmail: ann@example.org\nOS Platform: Android\nMessage: It hums.\n", mail.Body);
        }

        [Fact]
        public void TheContactFormGoesToTheMailAppWhenTheRelayCannotBeReached()
        {
            string address;
            // The servers are disposed at once, so their address no longer answers when the phone
            // uses it.
            using (var servers = StandIns.Start(folder))
            {
                address = servers.Address;
            }
            using var phone = new PhoneRun("", address);
            FillContactForm(phone);
            phone.Tap("Submit");
            // With no relay, the app falls back to composing a mail. The phone prints that mail,
            // and the test polls its output for up to 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => phone.Output.Contains("Would write an email to support@helpdesk.example, subject \"JalviFen Support\":\nName: Ann Lee"), 30000), phone.Output);
        }

        [Fact]
        public void AFirmwareUpdateNeedsTheNetworkThenSendsTheImageAndIsReportedOnce()
        {
            using var servers = StandIns.Start(folder);
            using var phone = new PhoneRun(Devices.Pro, servers.Address);
            StartTests.Pair(phone);
            phone.Tap("· Settings");
            phone.Tap("Software Update");
            phone.WaitFor("Pro.V6");
            // A visit left without updating reports nothing when the link drops later (the device's restart).
            phone.Send("back");
            phone.Tap("Software Update");
            phone.WaitFor("Pro.V6");
            // An Update tried with the network off must stop at the alert before any image is
            // sent.
            phone.Send("network off");
            phone.Tap("] Update");
            phone.WaitFor("Check Internet Connection");
            phone.Tap("Got it");
            phone.Send("network on");
            phone.Tap("] Update");
            // The progress percentage may take up to 60 to appear, and the return to MainScreen
            // after the device restarts up to 120.
            phone.WaitFor(" %", 60);
            phone.WaitFor("== MainScreen", 120);
            // A single report of product Pro shows that the update was reported once. The earlier
            // visit, left without updating, reported nothing.
            Assert.Equal("Pro", servers.FirmwareReports.Single().Product);
        }

        [Fact]
        public void AFirmwareUpdateStopsAtItsAlertWhenTheServiceCannotBeReached()
        {
            string address;
            // The address of servers that have already stopped makes both the update check and the
            // download fail.
            using (var servers = StandIns.Start(folder))
            {
                address = servers.Address;
            }
            using var phone = new PhoneRun(Devices.Pro, address);
            StartTests.Pair(phone);
            phone.Tap("· Settings");
            phone.Tap("Software Update");
            phone.Tap("] Update");
            phone.WaitFor("Check Internet Connection");
            phone.Tap("Got it");
            // Once the alert is dismissed, the page must still show Pro.V6 and lead back to
            // MainScreen without a crash.
            phone.Send("wait Pro.V6");
            phone.Send("tap {f053}");
            phone.WaitFor("== MainScreen");
            Assert.DoesNotContain("[crash]", phone.Output);
        }
    }

    [Collection("Servers")]
    public partial class InProcessTests
    {
        /// <summary>
        /// The page opened by name shows Submit disabled until an address is typed, then submits it to the servers
        /// started (their state kept in the app's data folder, a folder a page).
        /// </summary>
        StandIns Submit(string page)
        {
            // Each page's servers keep their state in a folder named after the page, under the
            // app's data folder. The caller disposes the servers it gets back.
            var servers = StandIns.Start(Path.Combine(app.DataFolder, page));
            var screen = Open(page);
            Assert.Contains("Submit (disabled)", screen);
            // The entry's element number is read from the screen the page first showed, then used
            // to type the address.
            app.Screen.Type(PhoneRun.Number(screen, "entry:"), "ann@example.org");
            app.Screen.Tap("Submit");
            app.Screen.WaitFor("Success", Deadline);
            return servers;
        }

        [Fact]
        public void EmailSignUpSubscribesTheAddressToTheList()
        {
            using (var servers = Submit("EmailSignupPage"))
            {
                // The record must match the list, the address and the source exactly, and it must
                // be the only subscription.
                Assert.Equal(new Subscription("YOUR_LIST_ID", "ann@example.org", "jalvifen"), servers.Subscriptions.Single());
            }
            app.Screen.Back();
        }

        [Fact]
        public void WarrantyRegistrationStoresTheEmailAndDate()
        {
            using (var servers = Submit("WarrantyPage"))
            {
                var fields = servers.Table("Signup").Single().Fields;
                // The date is compared as today's date in the current culture's short format.
                Assert.Equal(("ann@example.org", DateTime.Now.ToShortDateString()), (fields["Email"], fields["Date"]));
            }
            // Back is outside the using, so the servers are already disposed when the page is
            // closed.
            app.Screen.Back();
        }
    }
}
