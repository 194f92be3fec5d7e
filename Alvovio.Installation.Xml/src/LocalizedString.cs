/*
 * Keeps one string per Language in an array indexed by the enum value, plus a Guid id that
 * identifies it in its listing's Strings table. The constructors either fill every slot from one
 * value or copy another instance. The listing-bound ones register the string in the listing when
 * the listing's strings are loaded. Reads fall back to slot 0 when the requested language is
 * empty. Writes record a UTC update time only when a value actually changes and the listing's
 * strings are loaded.
 */
using System;


namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class LocalizedString : PLEntity<LocalizedString>, ICloneable
    {
        public LocalizedString(LocalizedString lStr, ProductListing pl = null, Guid? stringid = null)
            : base(pl ?? lStr.PL)
        {
            // Without an explicit id, the copy keeps the fresh Guid from the field initializer, so
            // it is a distinct string.
            if (stringid != null) _stringid = stringid.Value;
            for (int i = 0; i <= (_strings.Length - 1); i++)
            {
                _strings[i] = lStr._strings[i];
            }

            // Registration is skipped while the listing's strings are not loaded, and also when
            // the id is already present. In that case the existing entry stays.
            if (!PL.StringsNotLoaded && !PL.Strings.ContainsKey(_stringid))
                PL.Strings.Add(_stringid, this);
        }

        public LocalizedString(String value, ProductListing pl, Guid? stringid = null): base(pl)
        {
            if (stringid != null) _stringid = stringid.Value;
            for (int i = 0; i <= (_strings.Length - 1); i++)
            {
                _strings[i] = value;
            }

            if (!pl.StringsNotLoaded && !pl.Strings.ContainsKey(_stringid))
                pl.Strings.Add(_stringid, this);
        }

        /// <summary>
        /// Binds to no listing and never registers in a Strings table.
        /// </summary>
        public LocalizedString(String value)
            : base(null)
        {

            for (int i = 0; i <= (_strings.Length - 1); i++)
            {
                _strings[i] = value;
            }
        }

        public Guid StringId
        {
            get { return _stringid; }
        }

        public DateTime UpdateDate
        {
            get { return _updateDate == DateTime.MinValue ? DateTime.UtcNow : _updateDate; }
            set { _updateDate = value; }
        }

        public void SetString(Language language, String value)
        {
            bool changed = _strings[(int) language] != value;
            _strings[(int)language] = value;
            if (changed && !PL.StringsNotLoaded)
                _updateDate = DateTime.UtcNow;
        }

        public void SetString(String value)
        {
            bool changed = _strings[(int)CurrentLanguage] != value;
            _strings[(int)CurrentLanguage] = value;
            if (changed && !PL.StringsNotLoaded)
                _updateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Writes values from slot 0 upward. A shorter array leaves the later slots unchanged, and
        /// a longer one throws IndexOutOfRangeException.
        /// </summary>
        public void SetStrings(String[] values)
        {
            int index = 0;
            bool changed = false;
            foreach (var value in values)
            {
                if (_strings[index] != value) changed = true;
                _strings[index] = value;
                index++;
            }
            if (changed && !PL.StringsNotLoaded)
                _updateDate = DateTime.UtcNow;
        }

        public static Language CurrentLanguage
        {
            get
            {
                // Resolved from the environment's neutral culture code on every read. An unknown
                // code resolves to English.
                return CultureCode.GetCultureCodeLanguage(EnvironmentInfo.CurrentNeutralCultureCode);
            }
        }

        public String GetString()
        {
            return GetString(CurrentLanguage);
        }

        public String GetString(Language language)
        {
            // A null or empty slot falls back to slot 0, the first Language value.
            String ret = _strings[(int)language];
            if (String.IsNullOrEmpty(ret))
            {
                ret = _strings[0];
            }
            return ret;
        }

        public String[] GetStrings()
        {
            // Returns the internal array itself. Writing to it changes this string without
            // updating UpdateDate.
            return _strings;
        }

        public override bool Equals(object obj)
        {
            var str = obj as LocalizedString;

            if (str != null)
            {
                // Instances compare equal by id alone. Copy produces such an equal instance, while
                // Clone does not.
                return StringId == str.StringId;
            }
            
            return base.Equals(obj);

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public String CurrentCultureString
        {
            get { return GetString(CurrentLanguage); }
        }

        public bool Translated
        {
            get { return _translated; }
            set { _translated = value; }
        }

        public override string ToString()
        {
            return GetString(CurrentLanguage);
        }

        #region ICloneable Members
        
        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        public override LocalizedString Clone(ProductListing pl)
        {
            // Clone gets a new id. Copy, below, keeps the id, so a listing that already holds that
            // id does not register the copy again.
            return new LocalizedString(this, pl) {_translated = _translated, _updateDate = _updateDate};
        }

        public LocalizedString Copy(ProductListing pl)
        {
            return new LocalizedString(this, pl, _stringid) {_translated = _translated, _updateDate = _updateDate};
        }

        #endregion

        private bool _translated;
        private readonly Guid _stringid = Guid.NewGuid();
        private DateTime _updateDate = DateTime.MinValue;
        private readonly String[] _strings = new String[Enum.GetValues(typeof(Language)).Length];
        
        internal bool Used;

        public static LocalizedString Empty(ProductListing pl)
        {
            return new LocalizedString(String.Empty, pl);
        }

    }
}
