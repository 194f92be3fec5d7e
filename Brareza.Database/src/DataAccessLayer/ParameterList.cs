using System.Text;
using System.Collections.Generic;

namespace Brareza.Database.DataAccessLayer
{
	/// <summary>
	/// A list of data access layer parameters.
	/// </summary>
	public class ParameterList : List<Parameter>
	{
		/// <summary>
		/// ToTsqlParams
		/// </summary>
		/// <returns></returns>
		public string ToTsqlParams()
		{
			StringBuilder sb = new StringBuilder();
			int index = 0;
			foreach (Parameter p in this)
			{
				index++;

				sb.Append("@");
				sb.Append(p.Name);
				sb.Append(" ");
				sb.Append(p.TsqlParamType);
				// The separator goes only between entries, so the last parameter has no trailing
				// comma. An empty list gives an empty string.
				if (index != Count)
				{
					sb.Append(",\r\n");
				}
			}

			return sb.ToString();
		}
	}
}
