/*
 * Base class for listing entities whose display texts are LocalizedString values, kept in a
 * dictionary keyed by property name. Subclasses read them through GetProperty. Clones either share
 * or rebuild the whole map, taken from a source of the same runtime type.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public abstract class LocalizedEntity<T> : PLEntity<T>
    {
        protected LocalizedEntity(ProductListing pl) : base(pl)
        {
            _strings = new Dictionary<string, LocalizedString>();
        }

        public void SetProperty(string propertyName, LocalizedString value)
        {
            // Setting a name that already exists replaces its value.
            _strings[propertyName] = value;
        }

        public static Language CurrentLanguage
        {
            get { return LocalizedString.CurrentLanguage; }
        }

        public LocalizedString GetProperty(string propertyName)
        {
            // The dictionary indexer throws KeyNotFoundException for an unset name. Call
            // ContainsItem first when a property is optional.
            return _strings[propertyName];
        }

        public bool ContainsItem(string propertyName)
        {
            return _strings.ContainsKey(propertyName);
        }

        protected void CopyStrings(LocalizedEntity<T> localizedEntity)
        {
            if (localizedEntity == null) throw new ArgumentNullException("localizedEntity");
            // The runtime types must match exactly, so a subclass instance cannot supply strings
            // to an instance of its base type.
            if (localizedEntity.GetType() != GetType()) throw new ArgumentException(String.Format("The supplied entity is not of the same type as the caller ('{0}'.",GetType().FullName), "localizedEntity");
            _strings.Clear();
            foreach (var strEntry in localizedEntity._strings)
            {
                // Entries are copied by reference, so both entities share the same LocalizedString
                // objects afterwards.
                _strings.Add(strEntry.Key, strEntry.Value);
            }
        }

        protected void CloneNewStrings(LocalizedEntity<T> localizedEntity, Func<LocalizedString, LocalizedString> replaceFunc)
        {
            if (localizedEntity == null) throw new ArgumentNullException("localizedEntity");
            if (localizedEntity.GetType() != GetType()) throw new ArgumentException(String.Format("The supplied entity is not of the same type as the caller ('{0}'.",GetType().FullName), "localizedEntity");
            _strings.Clear();
            foreach (var strEntry in localizedEntity._strings)
            {
                // Each string is first copied into a new LocalizedString bound to this entity's
                // listing and given a fresh id. It is then passed to replaceFunc, and the result
                // is what gets stored.
                _strings.Add(strEntry.Key,replaceFunc.Invoke(new LocalizedString(strEntry.Value, PL)));
            }
        }

        private readonly Dictionary<String, LocalizedString> _strings;
    }
}
