// Part of the Xamarin.Essentials stand-in: values kept by key in a JSON file in PhoneBridge.DataFolder,
// read again when the folder changes and written on every change (the platform's own settings store).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Load reads the file once for each PhoneBridge.DataFolder value and caches it, so edits made
    /// to the file elsewhere go unseen until the folder changes; every Set, and every Remove that
    /// found its key, rewrites the whole file.
    /// </summary>
    internal sealed class KeptValues
    {
        readonly string fileName;
        readonly object gate = new object();
        string folder;
        Dictionary<string, string> values;

        internal KeptValues(string fileName)
        {
            this.fileName = fileName;
        }

        internal bool TryGet(string key, out string value)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out value);
            }
        }

        internal void Set(string key, string value)
        {
            lock (gate)
            {
                Load()[key] = value;
                Save();
            }
        }

        internal void Remove(string key)
        {
            lock (gate)
            {
                if (Load().Remove(key))
                {
                    Save();
                }
            }
        }

        Dictionary<string, string> Load()
        {
            var current = PhoneBridge.DataFolder;
            if (values == null || folder != current)
            {
                folder = current;
                var path = Path.Combine(folder, fileName);
                values = (File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null)
                    ?? new Dictionary<string, string>();
            }
            return values;
        }

        void Save()
        {
            File.WriteAllText(Path.Combine(folder, fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
