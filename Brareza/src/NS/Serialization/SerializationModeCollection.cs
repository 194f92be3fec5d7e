namespace Brareza.NS.Serialization
{
	/// <summary>
	/// This class holds collection of Serializationmodes
	/// </summary>
	public class SerializationModeCollection
		: System.Collections.Generic.List<SerializationMode>
	{
		/// <summary>
		/// Parameterless constructor
		/// </summary>
		public SerializationModeCollection()
			: base()
 		{
		}

		/// <summary>
		/// Constructor initialized with the specified mode
		/// </summary>
		/// <param name="mode"></param>
		public SerializationModeCollection(SerializationMode mode)
			: base()
 		{
			// The collection starts with just this mode, and List still lets the same mode be
			// added again.
			this.Add(mode);
		}
	}
}
