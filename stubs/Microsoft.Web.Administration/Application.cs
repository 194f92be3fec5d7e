// Stand-in for Microsoft.Web.Administration.Application and ApplicationCollection.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public sealed class Application
    {
        internal Application(string path, string physicalPath)
        {
            Path = path;
            PhysicalPath = physicalPath;
        }

        public string Path { get; private set; }

        internal string PhysicalPath { get; private set; }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private readonly List<Application> _applications = new List<Application>();

        internal Application Add(string path, string physicalPath)
        {
            var application = new Application(path, physicalPath);
            _applications.Add(application);
            return application;
        }

        public IEnumerator<Application> GetEnumerator()
        {
            return _applications.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
