/*
 * Open/save provider that reports ResourceTarget as its data type but keeps no objects. It lists
 * no existing objects, answers every save with the fixed string "notComplete" without reading the
 * document, and opens any id as an empty XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.WebControls;
using System.Xml;
using System.Collections;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Resource;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using ResourceManager = System.Resources.ResourceManager;



namespace Brareza.NS.UI.DataProviders
{
	public class NSUserSelectorOpenSaveProvider : IOpenSaveProvider
	{
		/// <summary>
		/// Resource manager for localized text
		/// </summary>
		private ResourceManager _rm = new Brareza.NS.Utilities.BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);

		public virtual Type ObjectDataType
		{
			get 
			{
				return typeof(ResourceTarget); 
			}
		}

		/// <summary>
		/// Returns a new empty list on each call.
		/// </summary>
		public virtual IList<IOpenSaveItem> GetExistingObjects()
		{
			List<IOpenSaveItem> returnObjects = new List<IOpenSaveItem>();

			return returnObjects;
		}

		public virtual string SaveObject(XmlDocument dataDocument)
		{
			return "notComplete";
		}

		public virtual XmlDocument OpenObject(string id)
		{
			XmlDocument doc = new XmlDocument();
			return doc;
		}
	}
}
