using System.Reflection;

namespace Brareza.LogViewer.Utility
{
	public static class PropertyHelper
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Follows a dotted path of properties, fields or parameterless methods, public or not;
		/// null when a step is missing.
		/// </summary>
		public static object Get(object o, string path)
		{
			foreach (string name in path.Split('.'))
			{
				if (o == null)
					return null;
				var t = o.GetType();
				PropertyInfo p = t.GetProperty(name, Any);
				if (p != null && p.GetIndexParameters().Length == 0)
				{
					o = p.GetValue(o, null);
					continue;
				}
				FieldInfo f = t.GetField(name, Any);
				if (f != null)
				{
					o = f.GetValue(o);
					continue;
				}
				MethodInfo m = t.GetMethod(name, Any, null, System.Type.EmptyTypes, null);
				o = m != null ? m.Invoke(o, null) : null;
			}
			return o;
		}
	}
}
