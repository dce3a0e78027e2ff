namespace JalviFen.Core.Pages.V3 {
    
    
    /// <summary>
    /// MainScreen
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\V3\\MainScreen.xaml")]
    public partial class MainScreen : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.CommunityToolkit.UI.Views.Expander expander;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalviFen.Core.UserControls.V3.MenuBarTN MenuBarTN;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            // The named lookups below depend on the XAML being loaded first.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MainScreen));
            expander = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.CommunityToolkit.UI.Views.Expander>(this, "expander");
            MenuBarTN = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::JalviFen.Core.UserControls.V3.MenuBarTN>(this, "MenuBarTN");
        }
        
        /// <summary>
        /// Builds the scrollable list of snoozes shown inside the expander.
        /// </summary>
        private global::Xamarin.Forms.View CreateSnoozesView() {
            // The colour is looked up on this page first and then on the application, so a
            // page-level "ExpanderBarColor" overrides the app-wide one; if neither defines it, the
            // indexer throws.
            object barColor;
            if (!Resources.TryGetValue("ExpanderBarColor", out barColor)) {
                barColor = global::Xamarin.Forms.Application.Current.Resources["ExpanderBarColor"];
            }
            var stackSnoozes = new global::Xamarin.Forms.StackLayout {
                StyleId = "StackSnoozes",
                BackgroundColor = (global::Xamarin.Forms.Color)barColor,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // The items come from the page's binding context; the layout stays empty until that
            // context exposes "ExpanderSnoozes".
            stackSnoozes.SetBinding(global::Xamarin.Forms.BindableLayout.ItemsSourceProperty, "ExpanderSnoozes");
            // A StackLayout builds one view per item without recycling, and the ScrollView below
            // supplies scrolling.
            global::Xamarin.Forms.BindableLayout.SetItemTemplate(stackSnoozes, new global::Xamarin.Forms.DataTemplate(CreateSnoozeItemView));
            return new global::Xamarin.Forms.ScrollView {
                Content = stackSnoozes
            };
        }
    }
}
