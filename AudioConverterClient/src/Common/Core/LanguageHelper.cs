using System.Globalization;
using System.Resources;

namespace Common.Core
{
    /// <summary>
    /// The client's language: its name and the texts of its language resource.
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// The base name must match the embedded resource in this assembly. If no resource set is
        /// found, GetString throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager m_resources = new ResourceManager("Common.Core.Language", typeof(LanguageHelper).Assembly);

        /// <summary>
        /// Name of the current UI language, such as "zh-CN".
        /// </summary>
        public static string Getlanguage
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>
        /// Text of the key in the language resource of the current UI language.
        /// </summary>
        public static string GetValue(string key)
        {
            // Falls back through parent cultures to the neutral resource, and returns null when no
            // culture has the key.
            return m_resources.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
