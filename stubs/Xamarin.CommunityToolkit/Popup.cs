// Stand-in for Xamarin.CommunityToolkit's Popup and INavigation.ShowPopupAsync: a view shown above the page
// until Dismiss gives the result that ShowPopupAsync finishes with. PopupHost (stand-in only) lists the
// popups shown, newest last, for the phone stand-in to draw and tap.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Color.Default);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

        TaskCompletionSource<object> result;

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Size Size
        {
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        /// <summary>
        /// Whether a tap outside the popup closes it, with a null result.
        /// </summary>
        public bool IsLightDismissEnabled { get; set; } = true;

        /// <summary>
        /// The view the popup is shown next to.
        /// </summary>
        public View Anchor { get; set; }

        public void Dismiss(object result)
        {
            PopupHost.Remove(this);
            this.result?.TrySetResult(result);
        }

        /// <summary>
        /// A tap outside the popup (the phone stand-in's back, too).
        /// </summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
            {
                Dismiss(null);
            }
        }

        internal Task<object> Show()
        {
            result = new TaskCompletionSource<object>();
            PopupHost.Add(this);
            return result.Task;
        }
    }

    public static class PopupHost
    {
        static readonly List<Popup> shown = new List<Popup>();

        public static IReadOnlyList<Popup> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        internal static void Add(Popup popup)
        {
            lock (shown)
            {
                shown.Add(popup);
            }
        }

        internal static void Remove(Popup popup)
        {
            lock (shown)
            {
                shown.Remove(popup);
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            return popup.Show();
        }
    }
}
