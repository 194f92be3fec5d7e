using System;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace Brareza.SV.Resources
{
    ///<summary>
    /// Provides a wrapper object for the ResourceManager class which checks two different resources in the case that a resource is not found in the primary
	/// resource</summary>
    /// <remarks>
    /// When a resource is not found in the primary resource set, it is read from the assembly's GlobalResources resource set.
	/// </remarks>
    [SerializableAttribute]
    public class ResourceManagerEx: ResourceManager
    {
		protected ResourceManager m_rmGlobal = null;

		protected ResourceManagerEx()
		{
		}

		public ResourceManagerEx(Type resourceSource) : base (resourceSource)
		{
			Assembly asbly = resourceSource.Assembly;
			// The fallback set is named "<assembly name>.GlobalResources" in the same assembly as
			// the given type.
			m_rmGlobal	= new ResourceManager(asbly.GetName().Name + ".GlobalResources", asbly);
		}

		public ResourceManagerEx(string baseName, Assembly assembly, Type usingResourceSet): base (baseName, assembly, usingResourceSet)
		{
			m_rmGlobal = new ResourceManager (assembly.GetName().Name + ".GlobalResources", assembly, usingResourceSet);
		}

		public ResourceManagerEx (string baseName, Assembly assembly) : base (baseName, assembly)
		{ 
			m_rmGlobal = new ResourceManager (assembly.GetName().Name + ".GlobalResources", assembly);  
		}

		/// <summary>
		/// The global set is consulted only when the primary lookup returns null; an empty string
		/// found in the primary set is returned as is.
		/// </summary>
		public override string GetString(string name)
		{
			string result =  base.GetString(name);

			if(result == null)
			{
				return m_rmGlobal.GetString(name);
			}
			else
			{
				return result;
			}
		}

		public override string GetString(string name, System.Globalization.CultureInfo culture)
		{
			// With no .resx for either set, the key itself answers.
			string result = null;
			try { result = base.GetString(name, culture); } catch (MissingManifestResourceException) { }

			if(result == null)
			{
				try { result = m_rmGlobal.GetString(name, culture); } catch (MissingManifestResourceException) { }
			}
			return result ?? name;
		}

		public override object GetObject(string name)
		{
			object result =  base.GetObject(name);

			if(result == null)
			{
				return m_rmGlobal.GetObject(name);
			}
			else
			{
				return result;
			}
		}


		public override object GetObject(string name, System.Globalization.CultureInfo culture)
		{
			object result =  base.GetObject(name, culture);

			if(result == null)
			{
				return m_rmGlobal.GetObject(name, culture);
			}
			else
			{
				return result;
			}
		}

    }
}
