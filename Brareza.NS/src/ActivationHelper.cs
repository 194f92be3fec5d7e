using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Brareza.NS
{
	/// <summary>
	/// Packs the state a page hands to a control it activates (guids, arrays of values) into base-64 text, and back.
	/// </summary>
	public static class ActivationHelper
	{
		public static string SerializeStateDataToBase64String(object stateData)
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, stateData);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static object DeserializeStateDataFromBase64String(string stateString)
		{
			using (var stream = new MemoryStream(Convert.FromBase64String(stateString)))
				return new BinaryFormatter().Deserialize(stream);
		}
	}
}
