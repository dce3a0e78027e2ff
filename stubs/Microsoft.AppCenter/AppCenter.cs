// Stand-in for the Microsoft.AppCenter SDK (AppCenter, Analytics, Crashes): what would be sent to the
// service is written as one line to standard error, the phone stand-in's log.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("AppCenter: started with " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.Error.WriteLine("Analytics: " + name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine($"Crashes: {exception.GetType().FullName}: {exception.Message}");
        }
    }
}
