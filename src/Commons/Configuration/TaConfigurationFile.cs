/*
 * The client's configuration: config.json in the program's folder, loaded once.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    public class TaConfigurationFile
    {
        private static readonly Lazy<TaConfigurationFile> _instance = new Lazy<TaConfigurationFile>(() =>
            new TaConfigurationFile(Path.Combine(AppContext.BaseDirectory, "config.json")));

        private readonly JToken _root;

        private TaConfigurationFile(string path)
        {
            _root = JToken.Parse(File.ReadAllText(path));
        }

        public static TaConfigurationFile Instance => _instance.Value;

        /// <summary>
        /// The value at a dotted path such as "providers.NetworkError.filters", null where there is none.
        /// </summary>
        public JToken ReadObject(string path)
        {
            return _root.SelectToken(path);
        }
    }
}
