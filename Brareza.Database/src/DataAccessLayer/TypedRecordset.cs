using System.Collections.Generic;

namespace Brareza.Database.DataAccessLayer
{
	/// <summary>
	/// Summary description for TypedRecordset.
	/// </summary>
	public class TypedRecordset<T>:List<T>
	{

	}
}
