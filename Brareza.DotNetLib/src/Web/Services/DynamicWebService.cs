using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Reflection;
using System.Net;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

using Brareza.DotNetLib.Helpers;

namespace Brareza.DotNetLib.Web.Services
{
    /// <summary>
    /// Implementation of Web Service invoker that uses WSDL to invoke web service
    /// methods.
    /// </summary>
    /// <remarks>
    /// The following pages will provide additional background information:
    /// <para>
    /// <see href="http://support.microsoft.com/default.aspx?kbid=815157">
    /// FIX: You receive an "HTTP 500: Internal Server Error" error message when the
    /// SOAP request does not contain a Content-Type header in ASP.NET </see>
    /// </para>
    /// </remarks>
    public class DynamicWebService
    {
        /// <summary>
        /// Default Timeout is set to 10 minutes.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Credentials used to access service.
        /// </summary>
        protected ICredentials m_ServiceCredentials;
        /// <summary>
        /// see ServiceCredentials property.
        /// </summary>
        public ICredentials ServiceCredentials { get { return m_ServiceCredentials; } set { m_ServiceCredentials = value; } }

        /// <summary>
        /// ServiceDescription instance the proxy is compiled from.
        /// </summary>
        protected ServiceDescription m_webServiceDescription;
        /// <summary>
        /// see WebServiceDescription property.
        /// </summary>
        public ServiceDescription WebServiceDescription {
            get { return m_webServiceDescription; }
        }

        /// <summary>
        /// see property ProxyAssembly
        /// </summary>
        protected Assembly m_proxyAssembly;
        /// <summary>
        /// Assembly produced at compile time.
        /// </summary>
        public Assembly ProxyAssembly {
            get { return m_proxyAssembly; }
        }

        /// <summary>
        /// see property Namespace
        /// </summary>
        protected CodeNamespace m_namespace;
        /// <summary>
        /// Namespace created by the compiler.
        /// </summary>
        public CodeNamespace Namespace {
            get { return m_namespace; }
        }

        /// <summary>
        /// Returns a list of the services supported by the WSDL
        /// </summary>
        public List<Type> ServiceTypes
        {
            get
            {
                List<Type> types = new List<Type>();

                // Throws NullReferenceException until one of the Load methods has compiled the
                // proxy assembly.
                Type[] innerTypes = m_proxyAssembly.GetTypes();
                foreach (Type t in innerTypes)
                {
                    // Only direct subclasses of SoapHttpClientProtocol count; data classes
                    // generated from the WSDL schema are skipped.
                    if (t.BaseType == typeof(SoapHttpClientProtocol))
                    {
                        types.Add(t);
                    }
                }

                return types;
            }
        }

        /// <summary>
        /// Use the default credentials to access the Web server.
        /// </summary>
        public DynamicWebService()
        {
            m_ServiceCredentials = CredentialCache.DefaultCredentials;
            this.Timeout = 10 * 60 * 1000;
        }

        /// <summary>
        /// Returns a list of the services methods supported by the speicified service type.
        /// </summary>
        /// <param name="serviceType">The type of service to extract methods from</param>
        public List<MethodInfo> ServiceMethods(Type serviceType)
        {
            List<MethodInfo> methods = new List<MethodInfo>();
            MethodInfo[] mis = serviceType.GetMethods();

            foreach (MethodInfo mi in mis)
            {
                // Exclude overriden methods
                if (serviceType == mi.DeclaringType)
                {
                    object[] attrs = mi.GetCustomAttributes(false);
                    bool exposed = false;
                    foreach (object attr in attrs)
                    {
                        // A generated method is a web method only if it carries an RPC or document
                        // SOAP attribute; the Begin/End async variants have neither and are
                        // excluded.
                        if (attr is SoapRpcMethodAttribute || attr is SoapDocumentMethodAttribute)
                        {
                            exposed = true;
                            break;
                        }
                    }

                    if (exposed)
                        methods.Add(mi);
                }
            }

            return methods;
        }

        /// <summary>
        /// Returns a list of the services methods supported by the speicified service type.
        /// </summary>
        /// <param name="serviceName">The name of service to extract methods from</param>
        public List<MethodInfo> ServiceMethods(string serviceName)
        {
            /* First - search for the service in our list */
            List<Type> services = this.ServiceTypes;
            /* Find the right object to describe this service's object
             * (and collect all of it's methods) */
            foreach (Type st in services)
            {
                // Name comparison is ordinal and case sensitive, and the first match wins.
                if (st.Name.Equals( serviceName )) {
                    return ServiceMethods(st);
                }
            }

            // Null, not an empty list, means no service of that name; an empty list means the
            // service exists but exposes no web methods.
            return null;
        }

        /// <summary>
        /// Compiles and initializes an object with the specified WSDL.
        /// </summary>
        /// <param name="wsdl">WSDL markup.</param>
        public void LoadFromWsdl(String wsdl)
        {
            m_webServiceDescription = ServiceDescription.Read(new StringReader(wsdl));
            Compile();
        }

        /// <summary>
        /// Compiles and initializes an object with the specified ServiceDescription.
        /// </summary>
        /// <param name="sd">Service description.</param>
        public void LoadFromServiceDescription(ServiceDescription sd)
        {
            m_webServiceDescription = sd;
            Compile();
        }

        /// <summary>
        /// Compiles and initializes an object with the WSDL at the specified URL
        /// </summary>
        /// <param name="url">URL pointing to the WSDL file</param>
        public void LoadFromUrl(String url)
        {
            // Fetched with the current ServiceCredentials, so set them before calling this if the
            // WSDL itself needs authentication.
            m_webServiceDescription = SellarixHttpOps.ExecuteXmlTextReader<ServiceDescription>(ServiceDescription.Read, url, m_ServiceCredentials);
            Compile();
        }

        /// <summary>
        /// Compiles the latest instance of the ServiceDescription into an assembly.
        /// Upon returning, the Namespace and ProxyAssembly properties are initalized.
        /// </summary>
        protected void Compile()
        {
            using (var stringWriter = new StringWriter())
            {
                // Each compile starts a fresh namespace, so Invoke always resolves types against
                // the latest description.
                m_namespace = new CodeNamespace("Brareza.DotNetLib.Web.Services");

                /* Provider used to generate and compile the proxy code */
                CSharpCodeProvider csharpProvider = new CSharpCodeProvider();

                /* Add the WSDL web service to the namespace */
                ServiceDescription sd = m_webServiceDescription;
                // Only the SOAP binding is imported; services exposing only HTTP GET/POST bindings
                // produce no proxy class.
                ServiceDescriptionImporter sdi = new ServiceDescriptionImporter {
                    ServiceDescriptions = { sd },
                    ProtocolName = "Soap"
                };

                // Import warnings are returned but ignored here; a failing description shows up
                // only as compiler errors below.
                sdi.Import(m_namespace, null);

                /* Generate source code from the namespace */
                csharpProvider.GenerateCodeFromNamespace(m_namespace, stringWriter, null);

                /* Compile generated text into assembly */
                var cp = new CompilerParameters();
                // The generated proxy needs these assemblies; DataSet-typed messages need
                // System.Data.dll.
                cp.ReferencedAssemblies.Add("System.dll");
                cp.ReferencedAssemblies.Add("System.Xml.dll");
                cp.ReferencedAssemblies.Add("System.Web.Services.dll");
                cp.ReferencedAssemblies.Add("System.Data.dll");

                /* Allow us to use in memory */
                cp.GenerateExecutable = false;
                // The assembly lives only in this AppDomain and cannot be unloaded, so each Load
                // call leaves another assembly in memory.
                cp.GenerateInMemory = true;
                /* No need for debug information */
                cp.IncludeDebugInformation = false;

                CompilerResults cr;

                cr = csharpProvider.CompileAssemblyFromSource(cp, new string[] { stringWriter.ToString() });

                // Warnings are also in Errors, so any warning aborts the load as well as real
                // errors.
                if (cr.Errors.Count > 0)
                {
                    StringWriter errors = new StringWriter();

                    foreach (CompilerError err in cr.Errors)
                    {
                        errors.Write(err.ToString());
                    }

                    throw new Exception(string.Format("Unable to compile service code.  {0}", errors.ToString()));
                }

                // Assigned only on success; on failure the previous assembly stays while Namespace
                // already holds the new import.
                m_proxyAssembly = cr.CompiledAssembly;
            } // using
        }

        /// <summary>
        /// Invokes a method on the object compiled from the WSDL contract.
        /// </summary>
        /// <param name="serviceName">Name of the service/object.</param>
        /// <param name="functionName">Name of the web method.</param>
        /// <param name="parameters">Parameters that match exactly the parameters of the web method.</param>
        /// <returns>Result object from web method invocation.</returns>
        public object Invoke(string serviceName, string functionName, params object[] parameters)
        {
            // Matches the namespace name set in Compile, e.g. service "Calc" becomes
            // "Brareza.DotNetLib.Web.Services.Calc".
            string typeName = string.Format("{0}.{1}", m_namespace.Name, serviceName);
            /* Create an instance of the type.  What we need to do, in effect,
             * is take the proxy class and afterwards we have an object to use
             * that class. */
            object obj = m_proxyAssembly.CreateInstance(typeName);
            if (obj == null)
                throw new Exception("Unable to create an instance of the type name " + typeName);

            // Credentials and timeout are set through reflection because the proxy type is known
            // only at run time.
            MethodInfo credentialsPropInfo = obj.GetType().GetMethod("set_Credentials");
            // If we have credentials, go ahead and set them.
            if (null != credentialsPropInfo)
                credentialsPropInfo.Invoke(obj, new object[] { m_ServiceCredentials });

            MethodInfo timeoutPropInfo = obj.GetType().GetMethod("set_Timeout");
            if (null != timeoutPropInfo)
                timeoutPropInfo.Invoke(obj, new object[] { Timeout });

            // Overload lookup first uses the runtime types of the arguments; when an argument is
            // null or no overload is found, each parameter is checked against its argument.
            Type[] parameterTypes = parameters.Select(p => p == null ? null : p.GetType()).ToArray();

            MethodInfo mi = parameterTypes.Contains(null) ? null : obj.GetType().GetMethod(functionName, parameterTypes);
            if (mi == null)
                mi = obj.GetType().GetMethods().FirstOrDefault(m => m.Name == functionName && ArgumentsMatch(m.GetParameters(), parameters));

            // Exceptions from the web method arrive wrapped in TargetInvocationException.
            return mi.Invoke(obj, parameters);
        }

        private static bool ArgumentsMatch(ParameterInfo[] infos, object[] args)
        {
            if (infos.Length != args.Length)
                return false;
            for (int i = 0; i < infos.Length; i++)
            {
                Type pt = infos[i].ParameterType;
                if (args[i] == null ? (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) : !pt.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }
    }
}
