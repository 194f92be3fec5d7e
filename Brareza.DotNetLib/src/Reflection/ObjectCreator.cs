using System;
using System.Reflection;

namespace Brareza.DotNetLib.Reflection
{
	/// <summary>
	/// Creates object instances from type and assembly names.
	/// </summary>
	public static class ObjectCreator
	{
		/// <summary>
		/// Creates an instance of the type specified in an assembly.
		/// </summary>
		/// <param name="objType">The name of the type to create.</param>
		/// <param name="objAssembly">The name of the assembly in which the type is to be created.</param>
		/// <returns>Returns an instance of the named type.</returns>
		/// <exception cref="System.Reflection.ReflectionTypeLoadException">The type was not found.</exception>
		public static object Create(string objType, string objAssembly)
		{
			// Load the specified assembly
			Assembly asm = Assembly.Load(objAssembly);

			// Create an instance
			object obj = asm.CreateInstance(objType, false);

            // Check
            if (obj == null)
            {
                // CreateInstance returns null when the type is missing, since false makes the
                // lookup case-sensitive.
                throw new ReflectionTypeLoadException(null, null, "The type \"" + objType + "\" couldn't be found in assembly \"" + objAssembly + "\"");
            }

			return obj;
		}

		/// <summary>
		/// Creates an instance of a typed specified as type name, assembly string
		/// </summary>
		/// <param name="typeAndAssembly">The type name and the assembly name, separated by a comma.</param>
		/// <returns></returns>
		/// <exception>When the type can not be loaded and instantiated or one of it's needed arguments are not valid</exception>
		public static object Create(string typeAndAssembly)
		{
			int commaLocation = typeAndAssembly.IndexOf(',');
			if (-1 == commaLocation)
			{
				throw new Exception("The type and assembly \"" + typeAndAssembly + "\" doesn't appear to be a valid type,assembly name");
			}

			string type = typeAndAssembly.Substring(0, commaLocation).Trim();
			string assembly = typeAndAssembly.Substring(commaLocation + 1).Trim();

			return ObjectCreator.Create(type, assembly);
		}

		/// <summary>
		/// Creates an instance of type specified. The type must inherit the specified generic type parameter. 
		/// </summary>
		/// <typeparam name="T">The generic type that the type must inherit.</typeparam>
		/// <param name="typeAndAssembly">A string containing the type and the assembly to create a type in.</param>
		/// <returns>Returns an instance of the named type.</returns>
		/// <exception cref="System.Exception">The type does not inherit the specified generic type parameter.</exception>
		public static T Create<T>(string typeAndAssembly)
		{
			object obj;

			int commaLocation = typeAndAssembly.IndexOf(',');
			if (-1 == commaLocation)
			{
				throw new Exception("The type and assembly \"" + typeAndAssembly + "\" doesn't appear to be a valid type,assembly name");
			}

			string typeName = typeAndAssembly.Substring(0, commaLocation).Trim();
			string assemblyName = typeAndAssembly.Substring(commaLocation + 1).Trim();
			
			// Load the specified assembly
			Assembly asm = Assembly.Load(assemblyName);

			// Create the type
			Type type = asm.GetType(typeName, true, true);

			// Check if the type inherits the specifed generic type parameter.
			Type checkType = typeof(T);
			if (ObjectCreator.CheckType(type, checkType))
			{
				// Create instance
				obj = Activator.CreateInstance(type);
			}
			else
			{
				throw new Exception(string.Format("Type: {0} does not inherit type:{1}", type, checkType));
			}

			return (T)obj;
		}

		internal static bool IsTypeEquals<T>(string typeAndAssembly)
		{
			int commaLocation = typeAndAssembly.IndexOf(',');
			if (commaLocation == -1)
			{
				throw new Exception("The type and assembly \"" + typeAndAssembly + "\" doesn't appear to be a valid type, assembly name.");
			}

			string typeName = typeAndAssembly.Substring(0, commaLocation).Trim();
			string assemblyName = typeAndAssembly.Substring(commaLocation + 1).Trim();

			// Load the specified assembly
			Assembly asm = Assembly.Load(assemblyName);

			// Create the type
			Type type = asm.GetType(typeName, true, true);

			// Exact equality only; a derived type returns false.
			return (type == typeof(T));
		}

		public static bool CheckType(Type type, Type checkType)
		{
			if (type == checkType)
			{
				return true;
			}

			// If it's an interface, check for implementation
			if (checkType.IsInterface)
			{
                // The interface is matched by simple name only, so a same-named interface in
                // another namespace also passes.
                return (type.GetInterface(checkType.Name) != null);
			}
			else
			{
                // If it's a class, check for inheritance
                return type.IsSubclassOf(checkType);
			}
		}
	}
}
