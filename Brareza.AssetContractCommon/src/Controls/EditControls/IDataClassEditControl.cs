using System;
using System.Collections.Specialized;
using System.Data;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// Edit control for the rows of one data class of a resource.
	/// </summary>
	public interface IDataClassEditControl
	{
		string TabName { set; }

		bool ReadOnly { get; set; }

		ResourceItem ResourceItem { set; }

		EditableResourceDataClass ResourceDataClass { get; set; }

		AssociationTypeEditControlCollection AssociationTypeEditControlCollection { set; }

		DataClassEditControlCollection DataClassEditControlCollection { set; }

		NameValueCollection DefaultValues { set; }

		DataTable AttribValues { set; }

		ResourceItem GetResourceItem();

		void saveAttribValues(DataTable dataTable);
	}
}
