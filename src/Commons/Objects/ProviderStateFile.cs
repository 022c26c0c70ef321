/*
 * A provider's own state between runs, kept as the whole text of one file.
 */
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public class ProviderStateFile
    {
        private readonly string _path;

        public ProviderStateFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The file's text, or an empty string while there is no file.
        /// </summary>
        public string ReadFile()
        {
            return File.Exists(_path) ? File.ReadAllText(_path) : string.Empty;
        }

        public void WriteToFile(string text)
        {
            File.WriteAllText(_path, text);
        }
    }
}
