using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The sound meter: its calibration against the device's motor and the live decibel meter, on the phone stand-in.</summary>
    public class SoundMeterTests
    {
        /// <summary>Settings → Sound Meter Setup → Calibrate now, up to the first step of CalibrationSetup.</summary>
        static void OpenCalibration(PhoneRun phone)
        {
            phone.Tap("Settings.png");
            phone.Tap("Sound Meter Setup");
            phone.Tap("Setup Instructions");
            phone.WaitFor("Step 1");
        }

        /// <summary>Step 1 → Step 2 → Start, until the success is shown; returns the calibration kept in the preferences.</summary>
        static JsonElement Calibrate(PhoneRun phone)
        {
            phone.Tap("Next");
            phone.Tap("Start");
            phone.WaitFor("Listening");
            phone.WaitFor("Done!");
            var saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json")));
            Assert.Equal("True", saved["IsCalibrated"]);
            return JsonDocument.Parse(saved["CalibrationData"]).RootElement;
        }

        [Fact]
        public void CalibrationSamplesMotorOffFortySeventyThenTheMeterFollowsTheMicrophoneUntilAnAbort()
        {
            using var phone = new PhoneRun(Devices.Pro);
            StartTests.Pair(phone);
            phone.Tap("Settings.png");
            phone.Tap("Sound Meter Setup");
            phone.Tap("Tap for more");
            phone.Tap("Back");
            phone.Tap("Setup Instructions");
            phone.Tap("Allow");

            var data = Calibrate(phone);
            // The room: 35 dB ambient; the Pro adds 61 dB at speed 40 and 73 dB at speed 70.
            Assert.InRange(data.GetProperty("AmbientMeasurement").GetSingle(), 34.5f, 35.6f);
            Assert.InRange(data.GetProperty("Measurement1").GetSingle(), 60.5f, 61.6f);
            Assert.InRange(data.GetProperty("Measurement2").GetSingle(), 72.5f, 73.6f);
            phone.Tap("Finish");
            phone.WaitFor("== MainScreen");

            phone.Restart();
            phone.Tap("dBButton.png");
            // Shown: level - (Measurement1 - 68.5), a bar a 4 dB above 26: motor off 42.5 dB, 4 bars.
            phone.WaitFor("<dBLevelWhite.png> x4 · <dBLevelGray.png> x12");
            phone.Tap("Power.png");
            // Sound on at the speed calibration left, 70: 80.5 dB, 13 bars white, yellow and red.
            phone.WaitFor("<dBLevelWhite.png> x6 · <dBLevelYellow.png> x4 · <dBLevelRed.png> x3 · <dBLevelGray.png> x3");
            phone.Tap("dBLevel");
            phone.WaitFor("dBButton.png");

            OpenCalibration(phone);
            phone.Tap("Next");
            phone.Tap("Start");
            phone.Tap("Cancel_Button.png");
            phone.WaitFor("== MainScreen");
            phone.Tap("dBButton.png");
            phone.WaitFor("Decibel Meter (db) is disabled");
        }

        [Fact]
        public void DeniedMicrophoneShowsMicOffPopupThenTheRationaleAndAButtonCalibratesAtFourAndSeven()
        {
            using var phone = new PhoneRun(Devices.Button);
            StartTests.Pair(phone);
            phone.Tap("dBButton.png");
            phone.WaitFor("Decibel Meter (db) is disabled");
            phone.Tap("Got it");

            OpenCalibration(phone);
            phone.WaitFor("Allow the app to record audio?");
            // The permission prompt takes the app to the background; the connection stays and the resume doesn't reconnect.
            phone.Send("sleep");
            phone.WaitFor("home screen");
            phone.Send("resume");
            phone.WaitFor("== CalibrationSetup");
            phone.Tap("Deny");
            phone.WaitFor("-- popup MicOffPopUp --");
            phone.Tap("Back");
            Assert.DoesNotContain("MicOffPopUp", phone.WaitFor("== MainScreen"));

            OpenCalibration(phone);
            phone.WaitFor("Record audio permission is needed to calibrate volume.");
            phone.Tap("Ok");
            phone.Tap("Allow");
            var data = Calibrate(phone);
            // The Button's speeds 4 and 7 (not 40 and 70): 65 dB and 77 dB.
            Assert.InRange(data.GetProperty("Measurement1").GetSingle(), 64.5f, 65.6f);
            Assert.InRange(data.GetProperty("Measurement2").GetSingle(), 76.5f, 77.6f);
        }
    }
}
