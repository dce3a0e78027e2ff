namespace JalviFen.Core.Styles
{
    public partial class PrirozoStyle : Xamarin.Forms.ResourceDictionary
    {
        public PrirozoStyle()
        {
            // Loads the paired XAML resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
