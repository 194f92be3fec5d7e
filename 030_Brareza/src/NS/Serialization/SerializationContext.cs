namespace Brareza.NS.Serialization
{
	using System;
	using System.Collections;

	/// <summary>
	/// The SerializationContext Class provides information
	/// that is needed in the process of serialization.
	/// </summary>
	public class SerializationContext
		: IDisposable
	{
		static private readonly SerializationContext Context = new SerializationContext();
		/// <summary>
		/// dummy dispose
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary> dummy full import check </summary>
		public static bool IsFullImport()
		{
		    return true;
		}

		[ThreadStatic]
		private static int _hashingDepth;

		/// <summary>
		/// True while an item's state is being serialized to compute its hash on this thread.
		/// </summary>
		public static bool IsHashing()
		{
			return _hashingDepth > 0;
		}

		/// <summary>
		/// Marks this thread as hashing until the returned object is disposed.
		/// </summary>
		public static IDisposable EnterHashing()
		{
			_hashingDepth++;
			return new HashingScope();
		}

		private sealed class HashingScope : IDisposable
		{
			private bool _disposed;

			public void Dispose()
			{
				if (!_disposed)
				{
					_disposed = true;
					_hashingDepth--;
				}
			}
		}

        public static SerializationContext GetContext()
        {
            return Context;
        }

		/// <summary> Dummy mode</summary>
		public SerializationMode Mode
		{
			get
			{
				return SerializationMode.Install;
			}
		}

		/// <summary>
		/// This property allows for persisting custom information during serialization.
		/// </summary>
		public Hashtable Parameters
		{
			get
			{
				return new Hashtable()
                           {
                               {"SqlObjectResetConnectionSettings", true}
                           };
			}
		}
	}
}
