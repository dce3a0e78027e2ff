/*
 * Gives a pop-up page a view model with the base navigation service and one command property; the
 * constructor adds nothing else.
 */
using Prism.Commands;
using Prism.Navigation;
using JalviFen.Core.Modules;
using JalviFen.Enums;
using JalviFen.ViewModels;

namespace JalviFen.Core.ViewModels.V3
{
    public class BTOffPopUpViewModel : BaseViewModel
    {
        public DelegateCommand NavigateContact { get; }

        public BTOffPopUpViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
