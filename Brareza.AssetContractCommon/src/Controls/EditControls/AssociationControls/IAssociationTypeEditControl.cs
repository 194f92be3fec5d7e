using System;
using System.Collections.Specialized;
using Brareza.Common;
using Brareza.Resource;
using Brareza.AssetContractCommon.Controls.EditControls;

namespace Brareza.AssetContractCommon.Controls.EditControls.AssociationControls
{
	/// <summary>
	/// Edit control for the associations of one association type of a resource.
	/// </summary>
	public interface IAssociationTypeEditControl
	{
		event EventHandler Change;

		ResourceItem ResourceItem { set; }

		ResourceAssociationType ResourceAssociationType { set; }

		string TabName { set; }

		bool ReadOnly { get; set; }

		AssociationTypeEditControlCollection AssociationTypeEditControlCollection { set; }

		DataClassEditControlCollection DataClassEditControlCollection { set; }

		GuidCollection AssociationsList { get; set; }

		NameValueCollection DefaultAssociations { set; }
	}
}
