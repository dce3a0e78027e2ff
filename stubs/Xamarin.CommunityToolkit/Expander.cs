// Stand-in for Xamarin.CommunityToolkit's Expander: the Header always shown, the Content below it while
// IsExpanded. A tap on the header toggles IsExpanded, then runs Command.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Header is kept as child 0 and Content as child 1 of a StackLayout with no spacing. Place
    /// adds or removes each one when it is replaced, and it also places Content when IsExpanded
    /// changes, whether that value is bound or flipped by the tap recognizer that OnHeaderChanged
    /// moves to the new header.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnHeaderChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnContentChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Place(((Expander)bindable).Content, (bool)newValue, 1));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander), null);

        public static readonly BindableProperty ForceUpdateSizeCommandProperty =
            BindableProperty.Create(nameof(ForceUpdateSizeCommand), typeof(ICommand), typeof(Expander), null, BindingMode.OneWayToSource,
                defaultValueCreator: bindable => new Command(((Expander)bindable).ForceUpdateSize));

        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            headerTap.Tapped += (sender, e) => TapHeader();
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ICommand ForceUpdateSizeCommand
        {
            get => (ICommand)GetValue(ForceUpdateSizeCommandProperty);
            set => SetValue(ForceUpdateSizeCommandProperty, value);
        }

        public void ForceUpdateSize()
        {
            InvalidateLayout();
        }

        void TapHeader()
        {
            IsExpanded = !IsExpanded;
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            oldHeader?.GestureRecognizers.Remove(headerTap);
            Place(oldHeader, false, 0);
            newHeader?.GestureRecognizers.Add(headerTap);
            Place(newHeader, true, 0);
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            Place(oldContent, false, 1);
            Place(newContent, IsExpanded, 1);
        }

        // Adds the view at the index (or last, when fewer children) or removes it.
        void Place(View view, bool shown, int index)
        {
            if (view == null)
            {
                return;
            }
            // Content comes and goes at once here, while Xamarin.CommunityToolkit's Expander
            // animates the change over ExpandAnimationLength and CollapseAnimationLength.
            if (!shown)
            {
                Children.Remove(view);
            }
            else if (!Children.Contains(view))
            {
                Children.Insert(Math.Min(index, Children.Count), view);
            }
        }
    }
}
