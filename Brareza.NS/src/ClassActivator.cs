using System;
using System.Reflection;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS
{
	/// <summary>
	/// Creates instances of the classes registered in the Class table (class guid, type name, assembly).
	/// </summary>
	public static class ClassActivator
	{
		/// <summary>
		/// The registered type of the class guid; ArgumentException when the guid is not registered.
		/// </summary>
		public static Type GetType(Guid classGuid)
		{
			string typeName = null, assembly = null;
			DatabaseAbilities.ExecuteContainer("select [Type], [Assembly] from [Class] where [Guid] = @guid", new object(),
				(reader, o) => { typeName = reader.GetString(0); assembly = reader.GetString(1); }, "@guid", classGuid);
			if (typeName == null)
				throw new ArgumentException("Unknown class " + classGuid.ToString("B"), "classGuid");
			return Type.GetType(typeName + ", " + assembly, true);
		}

		public static object CreateInstance(Guid classGuid)
		{
			return Activator.CreateInstance(GetType(classGuid), true);
		}

		public static object CreateInstance(string assembly, string typeName)
		{
			return Activator.CreateInstance(Type.GetType(typeName + ", " + assembly, true), true);
		}

		public static object CreateInstance(string assembly, string typeName, params object[] args)
		{
			return Activator.CreateInstance(Type.GetType(typeName + ", " + assembly, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
		}
	}
}
