// Stand-in for Xamarin.Essentials' VersionTracking: the app's version is its assembly's (JalviFen.Core); the
// versions run are kept in DataFolder/versions.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        static readonly KeptValues history = new KeptValues("versions.json");

        public static string CurrentVersion
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "JalviFen.Core")
                    ?? Assembly.GetEntryAssembly();
                return app.GetName().Version.ToString(3);
            }
        }

        /// <summary>
        /// Adds the running version to the kept history when it is new.
        /// </summary>
        public static void Track()
        {
            var versions = history.TryGet("versions", out var kept) ? kept.Split('|').ToList() : new List<string>();
            if (!versions.Contains(CurrentVersion))
            {
                versions.Add(CurrentVersion);
                history.Set("versions", string.Join("|", versions));
            }
        }
    }
}
