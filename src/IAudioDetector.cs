/*
 * Defines members to initialize, start and stop recording, a float AudioLevel, and events for
 * level updates and failed initialization.
 */
using System;
namespace JalviFen
{
    public interface IAudioDetector
    {
        void Initialize();

        void StartRecording();

        void StopRecording();

        event EventHandler<EventArgs> AudioLevelsUpdated;

        event EventHandler<EventArgs> InitializationFailed;

        float AudioLevel { get; }
    }
}
