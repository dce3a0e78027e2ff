// Stand-in for Prism's PageUtilities (Prism.Common): the page on top of the app.
using System.Linq;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>
        /// The top modal page, else mainPage itself.
        /// </summary>
        public static Page GetCurrentPage(Page mainPage)
        {
            return mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
        }
    }
}
