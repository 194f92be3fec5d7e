using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;

namespace Brareza.NS.StandardItems.Legacy
{
	#region LegacyPresentationItem
	/// <summary>
	/// Implements an <see cref="Item"/> that represents a classic Brareza NS view
	/// or web page.
	/// </summary>
	[Guid("4C2F3F9E-A72A-442d-BB31-1A3020DBE165")]
	[Obsolete("5_5 item types are no longer supported.")]
	public class LegacyPresentationItem : LegacyItem, IItemPresentation
	{
		//--------------------------------------------------------------------------------------
		// Pseudo item overrides.
		//--------------------------------------------------------------------------------------
		/// <summary>
		/// Allows a derived item to specify a custom urlo define the properties page
		/// for instances of the item. A derived item must override this method instead
		/// of the <see cref="IItemPresentation.GetBaseUrl"/> method allowing the base item
		/// to agregate any additional url parameters that it may support.
		/// </summary>
		/// <param name="args">Key/value pairs.</param>
		/// <returns>A url relative to IIS virtual root that is used to construct the Item Property window.</returns>
		protected override string OnGetBaseUrl(Hashtable args)
		{
			// Every instance of these legacy items opens the same fixed property page.
			return "/Brareza/NS/Admin/Legacy/LegacyTemplateInstanceItem.aspx";
		}

		/// <summary>
		/// Allows a derived item type to specify the tray node item's icon image.
		/// </summary>
		/// <param name="treeNodeImage">The treenode icon place holder:
		/// <list type="bullet">
		/// 	<item>IconProperties - The icon which, the user sees,</item>
		/// 	<item>IconFolder - A local path to the derived item's folder (for example, to build an imagepath),</item>
		/// 	<item>IconName - A filename (for example, a gif, icon, jpeg) not including (folder) directory path.</item>
		/// </list>
		/// </param>
		/// <returns>A file name and path such as the results of the <see cref="Item.GetType()"/> function. </returns>
		/// <seealso cref="TreeNodeImage">TreeNodeImage</seealso>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			// Every legacy item is shown with the disabled icon, whatever its type.
			return "/Brareza/images/icn20Disabled.gif";
		}
	}
	#endregion
	//--------------------------------------------------------------------------------------
	#region LegacyTemplate
	/// <summary>
	/// Represents the base class for all 1.2 item instance classes. Instances of LegacyTemplate
	/// are candidates for instantiation as item instances.
	/// </summary>
	[Guid("9FC2D873-CCD7-4264-BF83-1AE942633281")]
	[Obsolete("5_5 item types are no longer supported.")]
	public class LegacyTemplate : LegacyItem
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LegacyTemplate"/>.
		/// </summary>
		public LegacyTemplate() : base ()
		{
			// The flag is added with a bitwise OR, so attributes already set by the base
			// constructor are kept.
			base.ItemAttributes |= ItemAttributes.IncludeInDialog;
		}
	}
	#endregion
	//--------------------------------------------------------------------------------------
	#region LegacyTemplateInstance
	/// <summary>
	/// Implements an <see cref="Item"/> that represents all Brareza Notification Server
	/// 1.2 instance items.
	/// </summary>
	[Obsolete("5_5 item types are no longer supported.")]
	[Guid("DC846CC8-BD96-4f0c-8F56-E1EB986EFD1F")]
	public class LegacyTemplateInstance : LegacyPresentationItem
	{
		//--------------------------------------------------------------------------------------
		// Properties.
		//--------------------------------------------------------------------------------------

		protected System.Guid m_templateGuid = System.Guid.Empty;
		/// <summary>
		/// Both guids stay empty until OnFromXml loads them; nothing else here assigns them.
		/// </summary>
		protected System.Guid m_solutionGroupGuid = System.Guid.Empty;

		/// <summary>
		/// Gets the <see cref="SolutionGroup"/> identifier of the 1.2 item.
		/// </summary>
        public System.Guid SolutionGroupGuid
		{
			get { return this.m_solutionGroupGuid; }
		}

		/// <summary>
		/// Gets the 1.2 item template identifier that was used to create the item.
		/// </summary>
        public System.Guid TemplateGuid
		{
            get { return this.m_templateGuid; }
		}

		//--------------------------------------------------------------------------------------
		// XML data.
		//--------------------------------------------------------------------------------------

		protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);

			// Written in the braced "B" form; OnFromXml must read the same element names back.
			xmlBuilder.WriteElementString("templateGuid", this.TemplateGuid.ToString("B"));
			xmlBuilder.WriteElementString("solutionGroupGuid", this.SolutionGroupGuid.ToString("B"));
		}

		protected override void OnFromXml(System.Xml.XmlNode itemNode)
		{
			// The base item reads its own fields first, then the two guids are taken from the same
			// node.
			base.OnFromXml (itemNode);

			this.m_templateGuid = XmlUtils.GetXmlNodeGuid(itemNode, "templateGuid");
			this.m_solutionGroupGuid = XmlUtils.GetXmlNodeGuid(itemNode, "solutionGroupGuid");
		}
		#region NoLegacy upgrade assistance
		/// <summary>
		/// <p>
		/// Upgrades 1.2 itemnode properties taking into account the newer layout.
		/// </p>
		/// <p>
		/// THIS FUNCTION IS NO LONGER SUPPORTED IN 5.5
		/// </p>
		/// </summary>
		/// <param name="itemNode"></param>
		[Obsolete("5_5 iotem xml is not supported. This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(System.Xml.XmlNode itemNode)
		{
			// Loading the older XML layout always throws, so such items cannot be read through
			// this path.
			throw new NotSupportedException("5_5 item xml is not supported.");
		}
		#endregion
		//--------------------------------------------------------------------------------------
		// Data persistence.
		//--------------------------------------------------------------------------------------

		protected override void OnCreate()
		{
			base.OnCreate ();

			// Set again on creation so new instances are flagged even when the stored attributes
			// overwrote the constructor's value.
			base.ItemAttributes |= ItemAttributes.IncludeInDialog;
		}
	}
	#endregion
	//--------------------------------------------------------------------------------------
	#region Specific 1.2 Instances
	/// <summary>
	/// Legacy Policy.
	/// </summary>
	[Obsolete("5_5 item types are no longer supported.")]
	[Guid("6AD7D007-F925-4e3e-81F0-C5FF73CAA245")]
	public class LegacyPolicy : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy Report.
	/// </summary>
	[Guid("5ECE2FAE-18EE-425f-9958-E0A62E9F9000")]
	[Obsolete("5_5 item types are no longer supported.")]
	public class LegacyReport : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy Collection.
	/// </summary>
	[Obsolete("5_5 item types are no longer supported.")]
	[Guid("E904125C-71D8-4f14-AA18-C9CE83B90AEE")]
	public class LegacyCollection : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy Package.
	/// </summary>
	[Guid("F6426317-3088-4540-A977-93060E79C53B")]
	[Obsolete("5_5 item types are no longer supported.")]
	public class LegacyPackage : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy Gauge.
	/// </summary>
	[Obsolete("5_5 item types are no longer supported.")]
	[Guid("DB79A23B-3BA0-4ebe-A36A-0A03821ABC76")]
	public class LegacyGauge : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy Gauge Type.
	/// </summary>
	[Guid("498746DD-9770-4d0d-8A44-1ADD62EAD5E9")]
	[Obsolete("5_5 item types are no longer supported.")]
	public class LegacyGaugeType : LegacyTemplateInstance
    {
    }


	/// <summary>
	/// Legacy TemplateInstance.
	/// </summary>
	[Obsolete("5_5 item types are no longer supported.")]
	[Guid("38935C46-57B6-451f-AA08-ADD321B6342D")]
	public class LegacyNetworkService : LegacyTemplateInstance
    {
	}
    #endregion
    //--------------------------------------------------------------------------------------
}
