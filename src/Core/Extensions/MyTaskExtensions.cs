using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace JalviFen.Core.Extensions
{
    public static class MyTaskExtensions
    {
        /// <summary>
        /// Runs the task without waiting for it. Its exception goes to errorHandler, or is
        /// dropped when there is none.
        /// </summary>
        public static async void Await(this Task task, Action<Exception> errorHandler = null)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                errorHandler?.Invoke(e);
            }
        }

        public static void HandleError(Exception e)
        {
            Crashes.TrackError(e);
        }
    }
}
