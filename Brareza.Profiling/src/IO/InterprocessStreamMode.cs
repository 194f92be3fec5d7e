namespace Brareza.Profiling.IO
{
	/// <summary>
	/// The side of an <see cref="InterprocessStream"/>: the producer creates the mapping and writes, the consumer opens it and reads.
	/// </summary>
	public enum InterprocessStreamMode
	{
		Producer,
		Consumer
	}
}
