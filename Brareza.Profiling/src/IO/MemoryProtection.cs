namespace Brareza.Profiling.IO
{
	/// <summary>
	/// Win32 page protection of a file mapping.
	/// </summary>
	public enum MemoryProtection : uint
	{
		PageReadOnly = 0x02,
		PageReadWrite = 0x04
	}
}
