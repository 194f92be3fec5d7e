// Stand-in for Microsoft.Web.Administration.Binding and BindingCollection.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public sealed class Binding
    {
        internal Binding(string protocol, string bindingInformation)
        {
            Protocol = protocol;
            BindingInformation = bindingInformation;
        }

        public string Protocol { get; private set; }

        /// <summary>
        /// "ip:port:host header", for example "*:80:".
        /// </summary>
        public string BindingInformation { get; private set; }

        public byte[] CertificateHash { get; private set; }

        public string CertificateStoreName { get; private set; }

        internal static Binding Https(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            return new Binding("https", bindingInformation) { CertificateHash = certificateHash, CertificateStoreName = certificateStoreName };
        }
    }

    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new Binding(bindingProtocol, bindingInformation);
            _bindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// Adds an https binding served with the certificate of that hash from that store.
        /// </summary>
        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            Binding binding = Binding.Https(bindingInformation, certificateHash, certificateStoreName);
            _bindings.Add(binding);
            return binding;
        }

        public void Remove(Binding binding)
        {
            _bindings.Remove(binding);
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return _bindings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
