using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.Common;
using Brareza.SV.Constants;

namespace Brareza.SV
{
	/// <summary>
	/// This class GUID identifies the solution item; changing it detaches existing stored
	/// instances.
	/// </summary>
	[GuidAttribute("35d8fc4b-b394-49d1-9266-5d56fd8153b2")]
	[Serializable()]
	public class SVSolution : Solution, IItemPresentation, IItem
	{
		#region Constructors

		public SVSolution()
		{
		}
		#endregion

		#region Instance method overrides
		/// <summary>
		/// returns the tree image for the solution
		/// </summary>
		/// <param name="treeNodeImage"></param>
		/// <returns></returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/images/icn20Tasks.gif";
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/SV/Default.aspx";
		}
		#endregion

		#region Static stuff

		/// <summary>
		/// Returns the solution instance
		/// </summary>
		public static SVSolution Solution
		{
			// The cast throws InvalidCastException if the item stored under the product GUID is
			// not an SVSolution; a null result stays null.
			get { return (SVSolution)Item.GetItem(Guids.Product); }
		}

		#endregion

		/// <summary>
		/// Gets a LicensingPolicy object that will be used to determine if the solution is licensed
		/// for the current context.
		/// </summary>
		public override Type LicensingPolicyType
		{
			// The platform creates this type to decide licensing, so it must keep a constructor
			// taking the product GUID.
			get { return typeof(SVSolutionLicensingPolicy); }
		}
	}
}
