// Stand-in for Xamarin.CommunityToolkit's effects as the app sets them: attached values only. The phone
// stand-in reads TouchEffect's commands and runs them on a tap (Command) or a hold (LongPressCommand).
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Every effect here is only attached bindable properties with static getters, and their
    /// defaults are Default, null or -1; a value set on a view is stored and read back unchanged.
    /// </summary>
    public static class TouchEffect
    {
        /// <summary>
        /// Xamarin.CommunityToolkit's TouchEffect also has static setters and adds its effect to
        /// the view when these values change; here a value changes nothing on the view.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static ICommand GetLongPressCommand(BindableObject view) => (ICommand)view.GetValue(LongPressCommandProperty);

        public static object GetLongPressCommandParameter(BindableObject view) => view.GetValue(LongPressCommandParameterProperty);
    }

    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);
    }

    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1d);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);
    }

    public enum StatusBarStyle
    {
        Default,
        LightContent,
        DarkContent
    }

    public static class StatusBarEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(StatusBarEffect), Color.Default);

        public static readonly BindableProperty StyleProperty =
            BindableProperty.CreateAttached("Style", typeof(StatusBarStyle), typeof(StatusBarEffect), StatusBarStyle.Default);

        public static Color GetColor(BindableObject page) => (Color)page.GetValue(ColorProperty);

        public static StatusBarStyle GetStyle(BindableObject page) => (StatusBarStyle)page.GetValue(StyleProperty);
    }
}

namespace Xamarin.CommunityToolkit.PlatformConfiguration.AndroidSpecific
{
    public static class NavigationBarEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(NavigationBarEffect), Color.Default);

        public static Color GetColor(BindableObject page) => (Color)page.GetValue(ColorProperty);
    }
}
