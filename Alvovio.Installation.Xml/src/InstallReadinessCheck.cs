/*
 * Holds a readiness check script (Source) with localized help and string resources. It registers
 * itself under its definition name in the listing's InstallReadinessChecks when constructed.
 * String resources are read lazily, one language at a time, from ResX text stored in the
 * "StringResources" property, and cached in an array indexed by Language. Dependencies on other
 * checks are parsed lazily from a hint comment in the script and cached as a set of lowercase
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using Alvovio.Installation.Logging;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class InstallReadinessCheck : LocalizedEntity<InstallReadinessCheck>
    {
        public InstallReadinessCheck(String definitionName, ProductListing pl) : base(pl)
        {
            _resources = new Hashtable[Enum.GetValues(typeof (Language)).Length];
            _definitionName = definitionName;
            // Because registration happens in the constructor, every instance, clones included, is
            // added to its listing.
            pl.InstallReadinessChecks.Add(_definitionName, this);
        }

        public String DefinitionName { get {return _definitionName;}}
        public string Source
        {
            get { return _script; }
            set { _script = value; }
        }

        public HashSet<string> Dependencies
        {
            get
            {
                // Parsed only on first read. Setting Source later does not clear the cached set.
                if(_dependencies == null)
                {
                    SetDependencies();
                }
                return _dependencies;
            }
            private set { _dependencies = value; }
        }

        public String ResourceStrings {get { return GetProperty("StringResources").CurrentCultureString; }}

        public DateTime UpdateDate
        {
            // While no date is set, each read returns the current UTC time instead of a fixed
            // value.
            get { return _updateDate == DateTime.MinValue ? DateTime.Now.ToUniversalTime() : _updateDate; }
            set {  _updateDate = value; }
        }

        public bool Encrypted
        {
            get { return _encrypted; }
            set { _encrypted = value; }
        }

        //these are pulled on-demand
        public Hashtable StringResources
        {
            get
            {
                //if we haven't read our ResX yet, read it
                if (_resources[(int)CurrentLanguage] == null)
                {
                    // The empty table is cached before parsing starts. If parsing fails, that
                    // language keeps an empty table and is not read again.
                    _resources[(int)CurrentLanguage] = new Hashtable();
                    try
                    {
                        var stringReader = new StringReader(GetProperty("StringResources").CurrentCultureString);
                        var stringsXml = new ResXResourceReader(stringReader);
                        _resources[(int)CurrentLanguage]
                            .Clear();

                        foreach (DictionaryEntry dictionaryEntry in stringsXml)
                        {
                            // When a key appears more than once, the first value is kept.
                            if (
                                !_resources[(int)CurrentLanguage]
                                     .ContainsKey(dictionaryEntry.Key))
                                _resources[(int)CurrentLanguage]
                                    .Add(dictionaryEntry.Key, dictionaryEntry.Value);
                        }
                        stringReader.Close();
                        stringsXml.Close();
                    }
                    catch (Exception ex)
                    {
                        LogActivity.ReportException(String.Format("Error while loading String Resources (Culture {0}) for InstallReadinessCheck {1}.",CurrentLanguage,DefinitionName), ex);
                    }
                }
                return _resources[(int)CurrentLanguage];
            }
        }

        /// <summary>
        /// Returns only what is already cached. Unlike StringResources, it gives null for a
        /// language whose resources have not yet been read.
        /// </summary>
        public Hashtable GetStringResources(Language culture)
        {
            return _resources[(int)culture];
        }


        public string HelpHtml { get { return GetProperty("HelpHtml").CurrentCultureString; } }
        

        public override string ToString()
        {
            return "(InstallReadinessCheck: " + DefinitionName + ")";
        }

        /// <summary>
        /// The clone is built through the public constructor, so it registers itself in the target
        /// listing. Each cached resource table is copied shallowly. The dependency cache is not
        /// copied and is parsed again when needed.
        /// </summary>
        public override InstallReadinessCheck Clone(ProductListing pl)
        {
            var ret = new InstallReadinessCheck(_definitionName, pl);
            ret._definitionName = _definitionName;
            ret._encrypted = _encrypted;
            if (_resources != null)
            {
                ret._resources = new Hashtable[_resources.Length];
                for (int i = 0; i < _resources.Length; i++)
                {
                    if (_resources[i] != null)
                    {
                        ret._resources[i] = new Hashtable(_resources[i]);
                    }
                }
            }
            ret._script = _script;
            ret._updateDate = _updateDate;
            ret.CopyStrings(this);
            return ret;
        }

        /// <summary>
        /// The name is lowercased to match the lowercase set, so the check ignores case. A null
        /// name throws.
        /// </summary>
        public bool DependsOnIRC(string ircName)
        {
            return Dependencies.Contains(ircName.ToLowerInvariant());
        }

        /// <summary>
        /// Expects a line like "//&lt;dependencyhint&gt;a;b&lt;/dependencyhint&gt;" in Source; for
        /// "a;B" the set becomes {"a","b"}. The tag may appear anywhere in Source, including at
        /// index 0.
        /// </summary>
        private void SetDependencies()
        {
            // The set is assigned before any early return. A Source with no hint therefore yields
            // an empty set, not null, and is not parsed again.
            Dependencies = new HashSet<string>();
            if (string.IsNullOrEmpty(Source)) return;
            try
            {
                int indexOfDependencyHintTag = Source.IndexOf("//<dependencyhint>", StringComparison.Ordinal);
                if (indexOfDependencyHintTag < 0) return;
                int start = indexOfDependencyHintTag + "//<dependencyhint>".Length;
                // Length runs from the start of the hint text to the first closing tag. For
                // "//<dependencyhint>a;B</dependencyhint>", the tag is at 0, start is 18, the
                // closing tag is at 21, and length is 21-0-18=3, giving "a;b". If there is no
                // closing tag, the length is negative and Substring throws. That exception is
                // logged below and the set stays empty.
                int length = Source.IndexOf("</dependencyhint>", StringComparison.Ordinal) - indexOfDependencyHintTag - "//<dependencyhint>".Length;
                string hints = Source.Substring(start, length).ToLowerInvariant();
                // A trailing ';' adds an empty string to the set.
                var allHints = hints.Split(new []{';'});
                foreach(var hint in allHints)
                {
                    Dependencies.Add(hint);
                }
            }
            catch(Exception exception)
            {
                LogActivity.ReportException("Failed to load IRC dependencies list for:" + (string.IsNullOrEmpty(DefinitionName)?"<unknown IRC>":DefinitionName), exception);
            }
        }

        private string _definitionName;
        private string _script;
        private Hashtable[] _resources;
        private bool _encrypted;
        private HashSet<string> _dependencies;
        private DateTime _updateDate = DateTime.MinValue;
    }
}
