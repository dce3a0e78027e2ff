// Stand-in for Prism's Prism.Events and Prism.Services.Dialogs namespaces: the app imports both and uses
// nothing from them, so each holds one type for its using to compile.
namespace Prism.Events
{
    public interface IEventAggregator
    {
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
    }
}
