/*
 * Holds a value with a version number, both as public fields.
 */
namespace Brareza.LogViewer.Constructs
	{
	public class VersionedValue<T>
		{
		public VersionedValue()
			{
			}

		public T Value;

		public long Version;
		}
	}
