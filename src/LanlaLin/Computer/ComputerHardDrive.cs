using System.Collections.Generic;
using System.Text.Json;

namespace LanlaLin.Computer
{
    // The PC's disk: data saved under a key is kept as serialized text, so a loaded value is a copy
    // and a change only sticks once it is saved again.
    public class ComputerHardDrive
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public T LoadOrCreateData<T>(string key) where T : new()
        {
            string text;
            return files.TryGetValue(key, out text) ? JsonSerializer.Deserialize<T>(text, options) : new T();
        }

        public void SaveData<T>(string key, T data)
        {
            files[key] = JsonSerializer.Serialize(data, options);
        }
    }
}
