/*
 * Turns a ResourceManager supplied by a subclass into per-culture, lower-cased key/text
 * dictionaries, cached by CultureInfo. On a cache miss the requested culture's resource set is
 * loaded, then each parent culture's set is merged in, up to and including the invariant culture.
 * Keys already present are kept, so the most specific culture's text wins. Lookups of a missing
 * key return the key itself. Refresh empties the cache, and after Dispose the public members throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Brareza.Common.UI.Components {
    [ToolboxBitmap(typeof(StringLocalizationBase), "StringLocalization.ico")]
    public abstract class StringLocalizationBase : Component, IStringLocalizationService {
        #region Private State
        private bool _disposed = false;

        /// <summary>
        /// Maps a CultureInfo to its merged StringDictionary. Entries stay until Refresh or
        /// Dispose.
        /// </summary>
        private System.Collections.Hashtable _stringTable = new System.Collections.Hashtable();
        #endregion

        #region Constructor and Destructor
        protected StringLocalizationBase() {
        }
        #endregion

        #region Abstract

        protected abstract ResourceManager ResourceManager { get; }

        #endregion

        #region Dispose
        /// <summary>
        /// Clears the cache only once, on explicit disposal. The flag makes CheckDisposed reject
        /// later public calls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && !_disposed) {
                _stringTable.Clear();
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        void CheckDisposed() {
            if (_disposed)
                throw new ObjectDisposedException("stringLocalizationBase");
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Uses the current UI culture, whereas the protected GetString overload without a culture
        /// uses the invariant culture.
        /// </summary>
        public string this[string localizationKey] {
            get {
                this.CheckDisposed();
                return GetString(localizationKey, CultureInfo.CurrentUICulture);
            }
        }

        public string this[string localizationKey, CultureInfo locale] {
            get {
                this.CheckDisposed();
                return GetString(localizationKey, locale);
            }
        }

        /// <summary>
        /// This overload returns the invariant-culture dictionary, not the current UI culture's.
        /// </summary>
        public StringDictionary GetStringDictionary() {
            this.CheckDisposed();
            return GetLocalizedStrings();
        }

        public StringDictionary GetStringDictionary(CultureInfo locale) {
            this.CheckDisposed();
            return GetLocalizedStrings(locale);
        }
        #endregion

        #region Protected Implementation
        protected string GetString(string localizationKey) {
            return GetString(localizationKey, CultureInfo.InvariantCulture);
        }

        protected string GetString(string localizationKey, CultureInfo locale) {
            StringDictionary dictionary = GetLocalizedStrings(locale);
            string s = dictionary[localizationKey];
            // A key with no text (no .resx here) answers with the key itself.
            return s ?? localizationKey;
        }

        protected StringDictionary GetLocalizedStrings() {
            return GetLocalizedStrings(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example for fr-CA: its own set seeds the dictionary, fr adds only keys that are still
        /// missing, then invariant does the same and the loop stops. Each culture is built once and
        /// then served from the cache.
        /// </summary>
        protected StringDictionary GetLocalizedStrings(CultureInfo locale) {
            // Check cache for existing StringDictionary
            StringDictionary dictionary = (StringDictionary)_stringTable[locale];

            if (null == dictionary) {
                // Cache miss

                // Determine the best match culture and load the resource set from it
                ResourceSet resourceSet = GetResourceSet(locale);

                // Initialize the StringDictionary with the local specific resources.
                dictionary = this.ResourceSetToStringDictionary(resourceSet);

                // Now load all resource sets that match the culture's parents, if any were defined
                CultureInfo parentLocale = locale.Parent;
                while (null != parentLocale) {
                    ResourceSet parentResourceSet = GetResourceSet(parentLocale);
                    this.MergeResourceSet(dictionary, parentResourceSet);

                    // The invariant culture's Parent is the invariant culture again, so this check
                    // is what ends the walk.
                    if (parentLocale == CultureInfo.InvariantCulture) {
                        // Exit gracefully as this will cause an infinite loop
                        break;
                    }

                    parentLocale = parentLocale.Parent;
                }

                // Cache this StringTable for reuse
                _stringTable.Add(locale, dictionary);
            }

            return dictionary;
        }

        protected ResourceSet GetResourceSet(CultureInfo locale) {
            // Note: createIfNotExists = true, tryParents = true; no resources at all gives no set.
            try {
                return ResourceManager.GetResourceSet(locale, true, true);
            } catch (MissingManifestResourceException) {
                // Both ResourceSetToStringDictionary and MergeResourceSet treat a null set as
                // empty, so a culture without resources just contributes nothing.
                return null;
            }
        }

        /// <summary>
        /// Re-resolves the type through its assembly-qualified name, throwing rather than returning
        /// null if it cannot be loaded.
        /// </summary>
        protected Type SafeLookupType(Type type) {
            return Type.GetType(type.AssemblyQualifiedName, /* throwOnError */ true);
        }

        /// <summary>
        /// Only string-valued entries are kept. Each key is lower-cased with the invariant culture
        /// before FilterResource can rename or reject it.
        /// </summary>
        private StringDictionary ResourceSetToStringDictionary(ResourceSet resourceSet) {
            StringDictionary dictionary = new StringDictionary();
            if (resourceSet == null)
                return dictionary;
            foreach (System.Collections.DictionaryEntry entry in resourceSet) {
                string key = entry.Key as string;
                string value = entry.Value as string;
                if (value != null) {
                    key = key.ToLower(CultureInfo.InvariantCulture);
                    if (FilterResource(ref key)) {
                        dictionary.Add(key, value);
                    }
                }
            }
            return dictionary;
        }

        private void MergeResourceSet(StringDictionary existingDictionary, ResourceSet resourceSet) {
            if (resourceSet == null)
                return;
            foreach (System.Collections.DictionaryEntry entry in resourceSet) {
                string key = entry.Key as string;
                string value = entry.Value as string;
                if (value != null) {
                    key = key.ToLower(CultureInfo.InvariantCulture);
                    // Keys already present came from a more specific culture, so they are left
                    // alone.
                    if (FilterResource(ref key) && !existingDictionary.ContainsKey(key)) {
                        existingDictionary.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Override hook. The key is passed by ref so an override can rewrite it as well as accept
        /// or reject it, and the default accepts every key.
        /// </summary>
        protected virtual bool FilterResource(ref string resourceKey) {
            return true;
        }
        #endregion

        #region IStringLocalizationService Members
        /// <summary>
        /// The next lookup for any culture rebuilds its dictionary from the ResourceManager.
        /// </summary>
        public virtual void Refresh() {
            _stringTable.Clear();
        }

        [
        Browsable(false),
        Description("When enabled, all localized strings will show up as XXXXX at run-time. This makes it easier to see which controls are already localized."),
        DefaultValue(false),
        Category("Localization")
        ]
        public bool EnableTestMode { get { return false; } set { } }
        #endregion
    }
}
