using System;

namespace Brareza.DotNetLib.Constructs
{
	/// <summary>
	/// Pairs the object that handles a call with the context of that call for the length of a using block.
	/// </summary>
	public class InstanceContext<T, TK> : IDisposable
	{
		public InstanceContext(T instance, TK context)
		{
			Instance = instance;
			Context = context;
		}

		public T Instance { get; private set; }

		public TK Context { get; private set; }

		public virtual void Dispose()
		{
			Instance = default(T);
			Context = default(TK);
		}
	}
}
