// Stand-in for the host program's ICSharpCode.Core: its localized texts and its stored settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace ICSharpCode.Core
{
    /// <summary>
    /// The host's texts by key, read from the key=value file embedded in this assembly.
    /// </summary>
    public static class ResourceService
    {
        static readonly Dictionary<string, string> strings = LoadStrings();

        static Dictionary<string, string> LoadStrings()
        {
            var result = new Dictionary<string, string>();
            using (var stream = typeof(ResourceService).Assembly.GetManifestResourceStream("ICSharpCode.Core.StringResources.txt"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        result[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An unknown key comes back as itself.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return strings.TryGetValue(key, out value) ? value : key;
        }
    }

    /// <summary>
    /// The host's settings, kept in memory by name.
    /// </summary>
    public static class PropertyService
    {
        static readonly Dictionary<string, Properties> properties = new Dictionary<string, Properties>();

        public static Properties Get(string name, Properties defaultProperties)
        {
            lock (properties)
            {
                Properties stored;
                if (!properties.TryGetValue(name, out stored))
                {
                    stored = defaultProperties;
                    properties[name] = stored;
                }
                return stored;
            }
        }
    }

    public class Properties
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public T Get<T>(string key, T defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            values[key] = value;
        }
    }
}
