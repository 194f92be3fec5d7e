using System;
using System.Collections.Generic;
using Brareza.WebControls;
using System.Xml;
using Brareza.NS.StandardItems.Targeting;
using System.Reflection;
using System.Resources;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.DataProviders
{
    public class NSComputerSelectorOpenSaveProvider : IOpenSaveProvider
    {
        /// <summary>
        /// What kind of item does this provider handle?
        /// </summary>
        /// <value>The type of the object data.</value>
        public virtual Type ObjectDataType
        {
            get
            {
                return typeof(ResourceTarget);
            }
        }

        /// <summary>
        /// Get a list of resource targets to select from.
        /// </summary>
        /// <returns></returns>
        public virtual IList<IOpenSaveItem> GetExistingObjects()
        {
            IList<IOpenSaveItem> list = new List<IOpenSaveItem>();

            return list;
        }

        /// <summary>
        /// Create a new resource target.
        /// </summary>
        /// <param name="dataDocument"></param>
        /// <returns></returns>
        public virtual string SaveObject(XmlDocument dataDocument)
        {
            return "notComplete";
        }

        /// <summary>
        /// Open a resource target.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual XmlDocument OpenObject(string id)
        {
            XmlDocument document = new XmlDocument();

            return document;


        }

        private ResourceManager rm = new Brareza.NS.Utilities.BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
    }
}
