// Stand-in for Microsoft.Web.Administration.Configuration and ConfigurationSection.
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private readonly Dictionary<string, ConfigurationSection> _sections = new Dictionary<string, ConfigurationSection>();

        /// <summary>
        /// The section at a location path such as "Site/app"; an attribute not set there is read
        /// from the nearest parent location ("Site", then the server level "").
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            string location = (locationPath ?? string.Empty).Trim('/').ToLowerInvariant();
            ConfigurationSection section;
            if (!_sections.TryGetValue(sectionPath + "|" + location, out section))
            {
                int slash = location.LastIndexOf('/');
                ConfigurationSection parent = location.Length == 0 ? null : GetSection(sectionPath, slash < 0 ? string.Empty : location.Substring(0, slash));
                section = new ConfigurationSection(parent);
                _sections.Add(sectionPath + "|" + location, section);
            }
            return section;
        }
    }

    public sealed class ConfigurationSection
    {
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private readonly ConfigurationSection _parent;

        internal ConfigurationSection(ConfigurationSection parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Attribute text that is a whole number is kept as a number, as the server's schema types
        /// it; an attribute set nowhere reads as null.
        /// </summary>
        public object this[string attributeName]
        {
            get
            {
                object value;
                if (_attributes.TryGetValue(attributeName, out value))
                    return value;
                return _parent == null ? null : _parent[attributeName];
            }
            set
            {
                int number;
                var text = value as string;
                _attributes[attributeName] = text != null && int.TryParse(text, out number) ? number : value;
            }
        }
    }
}
