// The phone's stand-in for its microphone (the platform's IAudioDetector): while recording it hears the room,
// a quiet ambient level plus the simulated devices nearby, ten times a second. Without the microphone
// permission it cannot start.
using System;
using JalviFen.Devices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalviFen.Phone
{
    public class Microphone : IAudioDetector
    {
        const double AmbientLevel = 35;
        readonly Random noise = new Random();
        int recording;

        public event EventHandler<EventArgs> AudioLevelsUpdated;

        public event EventHandler<EventArgs> InitializationFailed;

        public float AudioLevel { get; private set; }

        public void Initialize()
        {
            Allowed();
        }

        public void StartRecording()
        {
            if (!Allowed())
            {
                return;
            }
            int run = ++recording;
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (run != recording)
                {
                    return false;
                }
                AudioLevel = (float)(Hear() + noise.NextDouble() - 0.5);
                AudioLevelsUpdated?.Invoke(this, EventArgs.Empty);
                return true;
            });
        }

        public void StopRecording()
        {
            recording++;
        }

        /// <summary>Sound levels add as energies: the ambient level and the devices' level together.</summary>
        static double Hear()
        {
            double devices = Room.SoundLevel;
            return devices <= 0 ? AmbientLevel : 10 * Math.Log10(Math.Pow(10, AmbientLevel / 10) + Math.Pow(10, devices / 10));
        }

        bool Allowed()
        {
            if (new Permissions.Microphone().CheckStatusAsync().Result == PermissionStatus.Granted)
            {
                return true;
            }
            InitializationFailed?.Invoke(this, EventArgs.Empty);
            return false;
        }
    }
}
