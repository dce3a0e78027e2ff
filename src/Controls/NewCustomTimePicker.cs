/*
 * A TimePicker subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class NewCustomTimePicker : TimePicker
    {
    }
}
