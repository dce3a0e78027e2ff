using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace JalviFen.Extensions
{
    /// <summary>
    /// True only when every bound value is true; a value not yet bound counts as false.
    /// </summary>
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.All(value => value is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("AllTrueMultiConverter is one-way");
        }
    }

    /// <summary>
    /// True when at least one bound value is true.
    /// </summary>
    public class AnyTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Any(value => value is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("AnyTrueMultiConverter is one-way");
        }
    }

    /// <summary>
    /// Packs two bound values into one command parameter: the first as OriginalValue, the second
    /// as AdditionalValue.
    /// </summary>
    public class CombineParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new CombinedParameters
            {
                OriginalValue = values?.Length > 0 ? values[0] : null,
                AdditionalValue = values?.Length > 1 ? values[1] : null
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("CombineParametersConverter is one-way");
        }
    }

    /// <summary>
    /// Public, so view models in other assemblies can read it through dynamic.
    /// </summary>
    public class CombinedParameters
    {
        public object OriginalValue { get; set; }
        public object AdditionalValue { get; set; }
    }
}
