using System;
using Xamarin.Essentials;

namespace JalviFen.Controls
{
	/// <summary>
	/// Static helpers for haptic taps that never throw; failures are ignored, so callers need no
	/// checks.
	/// </summary>
	public class TriggerHapticFeedback
	{
        public static void TriggerShortClick()
        {
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.Click);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        public static void TriggerLongClick()
        {
            try
            {
                HapticFeedback.Perform(HapticFeedbackType.LongPress);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }
    }
}
