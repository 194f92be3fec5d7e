using System;

namespace Brareza.NS.Security.Cryptography
{
	/// <summary>
	/// Holds sensitive data (such as a plain password's bytes) and clears it when disposed.
	/// </summary>
	public sealed class Eraser<T> : IDisposable
	{
		public Eraser(T[] value)
		{
			Value = value;
		}

		public T[] Value { get; private set; }

		public static implicit operator Eraser<T>(T[] value)
		{
			return new Eraser<T>(value);
		}

		public void Dispose()
		{
			if (Value != null)
				Array.Clear(Value, 0, Value.Length);
		}
	}
}
