/*
 * These tests open the app's pages and check that each one loads with its styles, images and
 * strings. A page counts as open only when the screen header reads "== Page ==" for that page.
 * PageTests drives a PhoneRun from the first screen through every place the app navigates, using
 * the device commands "away", "near", "bluetooth off" and "back". InProcessTests opens, by name,
 * the pages that no navigation reaches, and checks controls and preferences directly on the
 * in-process app. Each check fails on the first wait that times out or on the first wrong header.
 */
using System.Collections.Generic;
using System.IO;
using JalviFen.Controls;
using JalviFen.Core.Controls.V3;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The pages, with their styles, images and strings, on the phone stand-in.</summary>
    public class PageTests
    {
        /// <summary>Waits for the text; it must be on the page named (a missing resource stops a page from opening).</summary>
        internal static void Opens(PhoneRun phone, string page, string text)
        {
            // WaitFor returns the whole screen that holds the text. Checking its first line proves
            // that the text sits on the expected page and not on a popup or on the page left
            // behind.
            Assert.StartsWith($"== {page} ==", phone.WaitFor(text));
        }

        [Fact]
        public void EveryPageTheAppNavigatesToOpensWithItsResources()
        {
            // Devices.Pro is the only device nearby, so "1" in the later "away 1" and "near 1"
            // commands refers to it.
            using var phone = new PhoneRun(Devices.Pro);
            Opens(phone, "StartScreen", "Get Started");
            // With the device out of range, Get Started leads to AddDevice and its help link, not
            // to pairing.
            phone.Send("away 1");
            phone.Tap("Get Started");
            Opens(phone, "AddDevice", "What if I can't find my device?");
            phone.Tap("What if I can't find my device?");
            Opens(phone, "HelpMenu", "Help Tool Tips");
            // Each tuple holds a HelpMenu row label, the page it must open and a text that only
            // that page shows. The Device row is expected to open ProSupport because the nearby
            // device is a Pro.
            foreach (var (row, page, text) in new[]
            {
                ("Connection", "ConnectionV3", "Bluetooth connectivity range"), ("App", "AppSupportV3", "Add Another Device?"),
                ("Device", "ProSupport", "Factory Reset"), ("Advanced", "Advanced", "Start Range Test"),
                ("Contact Support", "Contact", "Full name"), ("About Prirozo", "AboutV3", "Version:"),
            })
            {
                phone.Tap(row);
                Opens(phone, page, text);
                // Waiting for the HelpMenu header before the next tap makes sure the tap lands on
                // the menu and not on the page being closed.
                phone.Send("back");
                phone.WaitFor("== HelpMenu");
            }
            phone.Tap("Back");
            Opens(phone, "MyMachines", "+ Add New");
            // The device is brought back into range before + Add New, so that adding it and typing
            // the room name "Bedroom" lead to MainScreen.
            phone.Send("near 1");
            phone.Tap("+ Add New");
            phone.Type("entry:", "Bedroom");
            Opens(phone, "MainScreen", "Settings");
            phone.Tap("Settings");
            phone.Tap("Software Update");
            Opens(phone, "OTAUpdatePage", "Current Version:");
            phone.Send("back");
            phone.Tap("Sound Meter Setup");
            phone.Tap("Prirozo Setup Instructions");
            Opens(phone, "CalibrationSetup", "Allow the app to record audio?");
            // Refusing the microphone must raise the MicOffPopUp on top of the page, which the
            // Contains check on the popup marker confirms.
            phone.Tap("Deny");
            Assert.Contains("-- popup MicOffPopUp --", phone.WaitFor("Microphone permissions off"));
            phone.Send("back");
            phone.Send("back");
            phone.WaitFor("== MainScreen");
            // A paired device going out of range from MainScreen opens Connecting, which offers
            // its own help link leading to CalibrationConnection.
            phone.Send("away 1");
            Opens(phone, "Connecting", "What if I can't find my device?");
            phone.Tap("What if I can't find my device?");
            Opens(phone, "CalibrationConnection", "Retry");
            phone.Tap("Retry");
            phone.WaitFor("== Connecting");
            // This text must match the popup's string exactly as the app shows it.
            phone.Send("bluetooth off");
            Assert.Contains("-- popup BTOffPopUp --", phone.WaitFor("Please turn on your bluettoth"));
            // A page that loads with missing resources still opens, but it can leave "[crash]" in
            // the output or "failed" in the log. Both are checked once the whole walk is done.
            Assert.DoesNotContain("[crash]", phone.Output);
            Assert.DoesNotContain("failed", phone.Log);
        }
    }

    public partial class InProcessTests
    {
        string Open(string page)
        {
            // The navigation runs through app.Screen.Act, and the method returns the screen once
            // that page's header appears within Deadline.
            app.Screen.Act(() => App.NavigationService.NavigateAsync(page));
            return app.Screen.WaitFor($"== {page} ==", Deadline);
        }

        /// <summary>
        /// This waits for the header of the page the tap should open and returns that screen, so
        /// the caller can check the page's contents.
        /// </summary>
        string Tap(string text, string page)
        {
            app.Screen.Tap(text);
            return app.Screen.WaitFor($"== {page} ==", Deadline);
        }

        /// <summary>
        /// The pages nothing navigates to, opened as a navigation to them would (WNM, ProSupport and ButtonSupport
        /// from HelpDevice's rows).
        /// </summary>
        [Fact]
        public void PagesNothingNavigatesToOpenWithTheirResources()
        {
            // HelpDevice lists one row per product, each labelled with its image file and name.
            // The rows are tapped by that exact label.
            Assert.Contains("<Button_Charcoal.png> · Button", Open("HelpDevice"));
            Assert.Contains("Factory Reset", Tap("<Pro_Cotton.png> · Prirozo PRO", "ProSupport"));
            app.Screen.Back();
            Assert.Contains("Adjust Speaker Tone", Tap("<Original_Cloud.png> · Prirozo", "WNM"));
            app.Screen.Back();
            Assert.Contains("Switch Modes", Tap("<Button_Charcoal.png> · Button", "ButtonSupport"));
            app.Screen.Back();
            // The second Back leaves HelpDevice itself. The first Back only closed the
            // ButtonSupport page opened from it.
            app.Screen.Back();
            Assert.Contains("Portuguese", Open("LanguagePage"));
            app.Screen.Back();
            Assert.Contains("PRIROZO WARRANTY", Open("EmailSignupPage"));
            app.Screen.Back();
            Assert.Contains("PRIROZO WARRANTY", Open("WarrantyPage"));
            app.Screen.Back();
            Assert.Empty(app.Screen.Errors);
        }

        /// <summary>The controls no page places, called as the platform calls them, with no command bound and no image set.</summary>
        [Fact]
        public void ControlsNothingPlacesIgnoreCallsWithNothingBound()
        {
            // Each control is created fresh, so no command, image or binding is set when the call
            // arrives. Any exception from these calls would show up in app.Screen.Errors.
            app.Screen.Act(() =>
            {
                new LongPressButton().SendLongPress();
                ((ICustomTimePickerController)new CustomTimePicker()).TimePickerPressed();
                ((ICustomTimePickerController)new CustomTimePicker()).TimePickerExited();
                new OrbitalView().IsAnimating = true;
            });
            Assert.Empty(app.Screen.Errors);
        }

        /// <summary>The sound meter calibrated again after an abort spreads its bars over its 49 columns as before.</summary>
        [Fact]
        public void TheMeterCalibratedAgainKeepsItsColumns()
        {
            // Turning Calibrated on, off and on again runs the grid set-up twice.
            var meter = new DecibelLevelControl { Calibrated = true };
            meter.Calibrated = false;
            meter.Calibrated = true;
            // The counts must stay at 1 row and 49 columns after the second set-up, so definitions
            // left from the first set-up must not be added again.
            Assert.Equal((1, 49), (meter.RowDefinitions.Count, meter.ColumnDefinitions.Count));
        }

        /// <summary>LanguagePage's choice, kept in the phone's preferences, is the language of the next start.</summary>
        [Fact]
        public void TheLanguageChosenIsShownFromTheNextStart()
        {
            // An empty device list is enough here, because only StartScreen's text matters.
            using var phone = new PhoneRun("");
            PageTests.Opens(phone, "StartScreen", "Get Started");
            Open("LanguagePage");
            app.Screen.Tap("Portuguese");
            app.Screen.Answer("Ok");
            // The choice is made in the in-process app and copied into the phone run's
            // preferences.json. The phone run's own preferences are seen only at its next start,
            // hence the restart that follows.
            var chosen = new Dictionary<string, string> { ["cultureInfo"] = Preferences.Get("cultureInfo", null) };
            File.WriteAllText(Path.Combine(phone.DataFolder, "preferences.json"), JsonConvert.SerializeObject(chosen));
            phone.Restart();
            // "Começar" on StartScreen shows that the saved cultureInfo was applied when the app
            // started again.
            PageTests.Opens(phone, "StartScreen", "Começar");

            // English again, for the other tests in this process.
            app.Screen.Tap("English");
            app.Screen.Answer("Ok");
            app.Screen.Back();
        }
    }
}
