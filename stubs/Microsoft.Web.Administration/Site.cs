// Stand-in for Microsoft.Web.Administration.Site and SiteCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Site
    {
        internal Site(string name, long id)
        {
            Name = name;
            Id = id;
            Bindings = new BindingCollection();
            Applications = new ApplicationCollection();
        }

        public string Name { get; private set; }

        public long Id { get; private set; }

        public BindingCollection Bindings { get; private set; }

        public ApplicationCollection Applications { get; private set; }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> _sites = new List<Site>();

        /// <summary>
        /// Site names are compared ignoring case; an unknown name gives null.
        /// </summary>
        public Site this[string name]
        {
            get { return _sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Adds a site with the next free id, one binding and its root application.
        /// </summary>
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            var site = new Site(name, _sites.Count == 0 ? 1 : _sites.Max(s => s.Id) + 1);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            site.Applications.Add("/", physicalPath);
            _sites.Add(site);
            return site;
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return _sites.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
