using System;
using JalviFen.Modules;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace JalviFen
{
    /// <summary>
    /// Keeps the connected machine's weekly timers on the phone: "{id}_SavedSchedule" holds the
    /// timers (JSON that TimerJsonConverter reads back) and "{id}" the fade times. Forgetting a
    /// machine clears both keys.
    /// </summary>
    public static class ScheduleBackup
    {
        public static void SaveToLocalStorage(TimerModel[] timers, int fadeIn, int fadeOut)
        {
            var bluetoothModule = BluetoothModule.Instance;
            Guid id = bluetoothModule.CurrentlyConnectedPrirozo?.Id ?? bluetoothModule.LastConnectedPrirozo?.Id ?? Guid.Empty;
            if (id == Guid.Empty)
            {
                return;
            }
            Preferences.Set($"{id}_SavedSchedule", JsonConvert.SerializeObject(timers));
            Preferences.Set(id.ToString(), JsonConvert.SerializeObject(new { FadeIn = fadeIn, FadeOut = fadeOut }));
        }
    }
}
