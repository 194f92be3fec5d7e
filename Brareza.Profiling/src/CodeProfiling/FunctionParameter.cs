using System;
using System.IO;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// A named parameter of a profiled call; the value is kept as its text.
	/// </summary>
	[Serializable]
	public class FunctionParameter
	{
		private string m_name;
		private string m_value;

		public FunctionParameter(string name, object value)
		{
			m_name = name;
			m_value = (value == null) ? null : value.ToString();
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Value
		{
			get { return m_value; }
		}

		/// <summary>
		/// Writes a count then name and value of each parameter; null names and values are written empty.
		/// </summary>
		internal static void Write(FunctionParameter[] funcParams, BinaryWriter writer)
		{
			if (funcParams == null)
			{
				writer.Write(0);
				return;
			}
			writer.Write(funcParams.Length);
			foreach (FunctionParameter funcParam in funcParams)
			{
				writer.Write(funcParam.m_name ?? String.Empty);
				writer.Write(funcParam.m_value ?? String.Empty);
			}
		}

		/// <summary>
		/// Reads what <see cref="Write"/> wrote; a count of zero reads back as null.
		/// </summary>
		internal static FunctionParameter[] Read(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count <= 0)
				return null;
			FunctionParameter[] funcParams = new FunctionParameter[count];
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				funcParams[i] = new FunctionParameter(name, reader.ReadString());
			}
			return funcParams;
		}
	}
}
