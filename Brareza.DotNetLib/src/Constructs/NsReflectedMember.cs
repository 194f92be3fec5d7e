using System;
using System.Reflection;

namespace Brareza.DotNetLib.Constructs
{
	/// <summary>
	/// A static method or property of a late-bound server type.
	/// </summary>
	public class NsReflectedMember
	{
		private readonly NsReflectedType _type;
		private readonly string _name;
		private readonly MemberTypes _memberType;
		private readonly BindingFlags _flags;

		public NsReflectedMember(NsReflectedType type, string name, MemberTypes memberType, BindingFlags flags)
		{
			_type = type;
			_name = name;
			_memberType = memberType;
			_flags = flags;
		}

		/// <summary>
		/// Calls the method; when it cannot be bound and throwOnError is false, the default of T.
		/// </summary>
		public T CallMethod<T>(bool throwOnError, object[] args)
		{
			MethodInfo method = Bind(throwOnError) as MethodInfo;
			return method == null ? default(T) : (T)Invoke(() => method.Invoke(null, args));
		}

		public T GetProperty<T>(bool throwOnError, object[] index)
		{
			PropertyInfo property = Bind(throwOnError) as PropertyInfo;
			return property == null ? default(T) : (T)Invoke(() => property.GetValue(null, index));
		}

		private MemberInfo Bind(bool throwOnError)
		{
			Type type = _type.Bind(throwOnError);
			if (type == null)
			{
				return null;
			}
			MemberInfo[] members = type.GetMember(_name, _memberType, _flags);
			if (members.Length == 0)
			{
				if (throwOnError)
				{
					throw new MissingMemberException(type.FullName, _name);
				}
				return null;
			}
			return members[0];
		}

		private static object Invoke(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException ?? ex;
			}
		}
	}
}
