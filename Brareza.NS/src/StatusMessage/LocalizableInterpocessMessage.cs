using System;
using System.Globalization;
using Brareza.NS.Utilities;

namespace Brareza.NS.StatusMessage
{
    // A status text that travels between processes as resource class, key, default text and
    // arguments, and is localized where it is shown.
    [Serializable]
    public class LocalizableInterpocessMessage
    {
        public LocalizableInterpocessMessage()
        {
        }

        public LocalizableInterpocessMessage(Type resourceClass, string key, string defaultText, params object[] args)
        {
            ResourceClass = resourceClass == null ? null : resourceClass.AssemblyQualifiedName;
            Key = key;
            DefaultText = defaultText;
            Args = args == null ? null : Array.ConvertAll(args, a => a == null ? null : Convert.ToString(a, CultureInfo.InvariantCulture));
        }

        // Assembly-qualified name of the type whose resources hold the text.
        public string ResourceClass { get; set; }

        public string Key { get; set; }

        public string DefaultText { get; set; }

        public string[] Args { get; set; }

        public string ToString(CultureInfo culture)
        {
            Type resourceClass = string.IsNullOrEmpty(ResourceClass) ? null : Type.GetType(ResourceClass, false);
            return GetText(resourceClass, Key, culture, DefaultText, Args);
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentUICulture);
        }

        public override bool Equals(object obj)
        {
            var other = obj as LocalizableInterpocessMessage;
            if (other == null)
                return false;
            if (ResourceClass != other.ResourceClass || Key != other.Key || DefaultText != other.DefaultText)
                return false;
            if (Args == null || other.Args == null)
                return Args == other.Args;
            if (Args.Length != other.Args.Length)
                return false;
            for (int i = 0; i < Args.Length; i++)
            {
                if (Args[i] != other.Args[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return (ResourceClass ?? string.Empty).GetHashCode() ^ (Key ?? string.Empty).GetHashCode() ^ (DefaultText ?? string.Empty).GetHashCode();
        }

        public static string GetText(Type resourceClass, string key, string defaultText)
        {
            return GetText(resourceClass, key, CultureInfo.CurrentUICulture, defaultText);
        }

        // The text of key in the resources of resourceClass,
        // or defaultText when they hold none, formatted with the arguments.
        public static string GetText(Type resourceClass, string key, CultureInfo culture, string defaultText, params object[] args)
        {
            string text = null;
            if (resourceClass != null && !string.IsNullOrEmpty(key))
            {
                text = BrarezaResourceManager.GetResourceManager(resourceClass).GetString(key, culture);
                // The resource manager answers with the key itself for a missing text.
                if (text == key)
                    text = null;
            }
            if (text == null)
                text = defaultText ?? key ?? string.Empty;

            return args != null && args.Length > 0 ? string.Format(culture, text, args) : text;
        }
    }
}
