/*
 * Holds the binding helpers used by XAML views. Value converters turn connection states into
 * labels, compare enum values for visibility, pick firmware-specific timer layouts, map a flag to
 * a row number and unwrap tapped items; there is also a button trigger and a Json.NET converter
 * for TimerModel. The converters cast their input directly, so a null or wrongly typed value
 * throws instead of falling back. All ConvertBack methods throw except InvertBooleanConverter's,
 * which is its own inverse.
 */
using JalviFen.Enums;
using JalviFen.Modules;
using JalviFen.Core.Resources.Resx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviFen.Extensions
{
    public class ConnectionStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Besides searching and connecting, Connected is the only state with its own text.
            // Disconnected and every unlisted state show the no-device text.
            var state = (ConnectionState)value;
            switch (state)
            {
                case ConnectionState.Scanning:
                    return AppResources.searching;
                case ConnectionState.Connecting:
                    return AppResources.connecting;
                case ConnectionState.Connected:
                    return AppResources.connected;
                case ConnectionState.Disconnected:
                    return AppResources.rangeTestNoDevice;
                default:
                    return AppResources.rangeTestNoDevice;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("DeviceStateConverter is one-way");
        }
    }

    public class DevicesPageStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only scanning and connecting produce text; Connected and any other state fall
            // through to the empty string.
            var state = (ConnectionState)value;
            switch (state)
            {
                case ConnectionState.Scanning:
                    return "Searching for PRIROZO";
                case ConnectionState.Connecting:
                    return "Connecting to PRIROZO";
                case ConnectionState.Disconnected:
                    return "";
                default:
                    return "";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("DeviceStateConverter is one-way");
        }
    }

    public class EmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var theString = (string)value;
            // Null, empty or whitespace names show a placeholder. Other names are upper-cased with
            // the current culture, not the culture argument.
            return string.IsNullOrWhiteSpace(theString) ? "<un-named device>" : theString.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("EmptyStringConverter is one-way");
        }
    }

    public class EnumVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both value and parameter must be boxed ints or int-backed enums, and a parameter
            // given as a XAML string fails the cast. Example: value 2 with parameter 2 gives true.
            int box = (int)value;
            int param = (int)parameter;
            return (box == param) ? true : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("EnumVisibilityConverter is one-way");
        }
    }

    public class EnumVisibilityInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int box = (int)value;
            int param = (int)parameter;
            // Exact negation of EnumVisibilityConverter for the same inputs.
            return (box == param) ? false : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("EnumVisibilityConverter is one-way");
        }
    }

    public class ExpanderToRowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isExpanded = (bool)value;
            // Expanded maps to row 2 and collapsed maps to row 1.
            return isExpanded ? 2 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FirmwareVersionToV1TimerVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var firmware = (FirmwareVersions)value;
            // Firmware at or below 1 shows the first timer layout.
            return (int)firmware <= 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("FirmwareVersionToV1TimerVisibilityConverter is one-way");
        }
    }

    public class FirmwareVersionToV2TimerVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var firmware = (FirmwareVersions)value;
            // The thresholds overlap: firmware 3 or higher satisfies both this converter and the
            // V3 one, while firmware 2 satisfies only this one.
            return (int)firmware >= 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("FirmwareVersionToV2TimerVisibilityConverter is one-way");
        }
    }

    public class FirmwareVersionToV3TimerVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var firmware = (FirmwareVersions)value;
            return (int)firmware >= 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("FirmwareVersionToV3TimerVisibilityConverter is one-way");
        }
    }

    public class ImageButtonPressedTriggerAction : TriggerAction<Button>
    {
        protected override void Invoke(Button button)
        {
            // Runs on whatever trigger the XAML attaches it to and sets the text blue; nothing
            // here restores the earlier color.
            button.TextColor = Color.Blue;
        }
    }

    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so both directions use the same expression.
            return !(bool)value;
        }
    }

    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null also fails the type test and throws; otherwise the tapped item itself is
            // returned.
            var args = value as ItemTappedEventArgs;
            if (!(value is ItemTappedEventArgs))
            {
                throw new ArgumentException("Expected value to be of type ItemTappedEventArgs", nameof(value));
            }

            return args.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Read-only Json.NET converter for TimerModel. Because CanWrite is false, the serializer falls
    /// back to default writing and does not call WriteJson.
    /// </summary>
    public class TimerJsonConverter : JsonConverter
    {
        private const int DAYS_A_WEEK = 7;
        private readonly Action<TimerModel> _verifyTimerDeltaAction;

        public override bool CanRead => true;

        public override bool CanWrite => false;

        /// <summary>
        /// The converter does not set the delta to fade times, use <see cref="verifyTimerDeltaAction"/> to configure the delta as needed
        /// </summary>
        public TimerJsonConverter(Action<TimerModel> verifyTimerDeltaAction = null)
        {            
            _verifyTimerDeltaAction = verifyTimerDeltaAction;                 
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(TimerModel));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);

            // The token is first deserialized to a plain TimerModel and then copied through the
            // TimerModel copy constructor. The optional verify action is attached only to the
            // copy, which is the object returned.
            TimerModel timer = token.ToObject<TimerModel>();
            TimerModel convertedTimerModel = new TimerModel(timer);
            if (_verifyTimerDeltaAction != null)
            {
                convertedTimerModel.SetVerifyFadeDelta(_verifyTimerDeltaAction);
            }

            //All Days on timer. Apply its on state to each day of the week
            for (int i = 0; i < DAYS_A_WEEK; i++)
            {
                convertedTimerModel.WeekDays[i].IsOn = timer.WeekDays[DAYS_A_WEEK].IsOn;
                timer.WeekDays.RemoveAt(DAYS_A_WEEK);
            }
            return convertedTimerModel;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
