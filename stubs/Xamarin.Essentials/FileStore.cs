// Part of the Xamarin.Essentials stand-in: a string dictionary kept as a JSON file in the phone's data folder, used by
// Preferences and SecureStorage so that their values survive a restart.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    class FileStore
    {
        readonly string _fileName;
        readonly object _lock = new object();

        public FileStore(string fileName)
        {
            _fileName = fileName;
        }

        string FilePath => Path.Combine(Platform.DataFolder, _fileName);

        public string Get(string key)
        {
            lock (_lock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Write(values);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Write(new Dictionary<string, string>());
            }
        }

        Dictionary<string, string> Read()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        void Write(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + ".tmp";
            // Values are saved as plain, readable JSON. Xamarin.Essentials SecureStorage on
            // Android encrypts its values with the Android KeyStore, but this store, which also
            // backs SecureStorage here, does not.
            File.WriteAllText(temporary, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }
    }
}
