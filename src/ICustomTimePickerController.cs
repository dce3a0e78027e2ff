/*
 * Declares two parameterless callbacks, one for a time picker being pressed and one for it being
 * exited.
 */
namespace JalviFen
{
    public interface ICustomTimePickerController
    {
        void TimePickerPressed();

        void TimePickerExited();
    }
}
