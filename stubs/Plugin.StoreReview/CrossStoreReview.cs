// Stand-in for Plugin.StoreReview: the store's review prompt can't open here, so the phone stand-in's
// output says that it would.
using System;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new ConsoleStoreReview();

        sealed class ConsoleStoreReview : IStoreReview
        {
            public Task RequestReview(bool testMode)
            {
                Console.WriteLine("The store's review prompt would open" + (testMode ? " (test mode)" : ""));
                return Task.CompletedTask;
            }
        }
    }
}
