/*
 * Singleton that, when Init is called, merges two style dictionaries into the running
 * application's resources. Application.Current must exist by then, and each call adds another
 * pair.
 */
using Xamarin.Forms;

namespace JalviFen.Core
{
    public sealed class WhiteLabelingConfig
    {
        private static readonly WhiteLabelingConfig _instance = new WhiteLabelingConfig();

        public static WhiteLabelingConfig Instance
        {
            get
            {
                return _instance;
            }
        }

        public void Init()
        {
            this.LoadAppStyles();
        }

        private void LoadAppStyles()
        {
            Application.Current.Resources.MergedDictionaries.Add(new Styles.TnStyle());
            Application.Current.Resources.MergedDictionaries.Add(new Styles.GeneralStyle());
        }
    }
}
