/*
 * Answers the open/save provider calls for resource selectors with constant results.
 * ObjectDataType reports ResourceTarget, and GetExistingObjects returns a new empty list.
 * SaveObject returns the string notComplete without reading the document, and OpenObject returns a
 * new, empty XmlDocument for any id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Security.Principal;
using System.Xml;
using Brareza.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using ResourceManager = System.Resources.ResourceManager;
namespace Brareza.NS.UI.DataProviders
{
	public class NSResourceSelectorOpenSaveProvider : IOpenSaveProvider
	{
		private ResourceManager _rm = new Brareza.NS.Utilities.BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);

		#region IOpenSaveProvider Members

		public virtual Type ObjectDataType
		{
			get
			{
				return typeof(ResourceTarget);
			}
		}

		public virtual IList<IOpenSaveItem> GetExistingObjects()
		{
			IList<IOpenSaveItem> returnList = new List<IOpenSaveItem>();
			return returnList;
		}

		public virtual string SaveObject(XmlDocument dataDocument)
		{
			return("notComplete");
		}

		public virtual XmlDocument OpenObject(string id)
		{
			XmlDocument newDoc = new XmlDocument();
			return newDoc;
		}

		#endregion
	}
}
