namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Defines the locking behavior of the <see cref="SellarixLock"/> class.
	/// </summary>
	public enum LockType
	{
		/// <summary>
		/// Obtains the read locking behavior.
		/// </summary>
		Read                = 0x00,

		/// <summary>
		/// Obtains the write locking behavior.
		/// </summary>
		Write               = 0x01,
	}

	/// <summary>
	/// Defines a method to stop a lock.
	/// </summary>
	internal interface ISellarixStoppable
	{
		/// <summary>
		/// Fast stop of the lock.
		/// </summary>
		void Stop();
    }
}
