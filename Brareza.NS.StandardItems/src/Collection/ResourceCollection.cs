using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Collection
{
    /// <summary>
    /// Summary description for ResourceCollection.
    /// </summary>
    [Guid("B8B666E1-FED3-4482-8D5A-0895658317B2")]
    [Serializable]
    [Obsolete("6.0 Collections are not going to be supported at all at some future date.")]
    public class ResourceCollection : BaseCollection, IItemPresentation,
        IItemMenuCallback, ILegacyItemConversion, IItem
    {
        private ConditionArray includeConditions;		// conditions the items of this collection need to meet to be be included
        private ConditionArray excludeConditions;		// conditions the items of this collection need to meet to be be excluded
        private ParameterArray parameters;						// parameters used within the include and exclude conditions
        private FilterArray filters;                 // filters allow dynamic customization of the conditions in the form of and ad-hoc filter

        /// <summary>
        /// include conditions for collection membership update
        /// Back compat for gets
        /// </summary>
        public ConditionArray IncludeConditions
        {
            get { return includeConditions; }
        }
        /// <summary>
        /// exclude conditions for collection membership update
        /// Back compat for gets
        /// </summary>
        public ConditionArray ExcludeConditions
        {
            get { return excludeConditions; }
        }

        /// <summary>
        /// The collection of parameter definitions for the collection update query.
        /// </summary>
        public ParameterArray Parameters
        {
            get { return parameters; }
        }
        public FilterArray Filters
        {
            get { return filters; }
        }

        /// <summary>
        /// Initializes a new instance of the ResourceCollection class.
        /// </summary>
        public ResourceCollection()
        {
            includeConditions = new ConditionArray();
            excludeConditions = new ConditionArray();

            //always set this as it was previously the default
            parameters = new ParameterArray();
            parameters.ContainedWithinCollection = true;

            //initialize filters
            filters = new FilterArray();
        }

        private bool m_duplicateParamFound = false;

        /// <summary>
        /// Internal schema version. Increment if the schema changes.
        /// </summary>
        protected int m_itemXmlSchemaVersion = 1;

        #region Add Membership
        /// <summary>
        /// Adds the rule-based SELECT only when include conditions exist; with no conditions the
        /// command is left untouched, so no UNION is emitted for an empty rule set.
        /// </summary>
        protected override void AddDynamicMembershipString(SqlCommand updateCommand, bool addUnion)
        {
            if (includeConditions.Count > 0)
            {
                if (addUnion)
                {
                    updateCommand.CommandText += "\nUNION\n";
                }
                updateCommand.CommandText +=
                    "SELECT w.Guid AS ResourceGuid \n" + includeConditions.ToJoinedSql();
                // The flag is set again here because building the command text depends on
                // parameters being marked as belonging to a collection.
                parameters.ContainedWithinCollection = true;
                // Filter values are substituted into the whole accumulated text, so any earlier
                // SELECT added by the base class is also rewritten.
                updateCommand.CommandText = filters.SubstituteValue(updateCommand.CommandText);
                parameters.AddParametersToCommand(updateCommand);
            }
        }
        #endregion

        #region Test Membership
        public override string ToString()
        {
            return "ResourceCollection:" + Name + ":" + Guid;
        }


        /// <summary>
        /// Builds a UNION of explicitly included collection members and explicitly included
        /// resources; either side becomes an empty set when its list is empty.
        /// </summary>
        private string CreateTestMembershipSelectString(GuidCollection includeResources, GuidCollection includeCollections)
        {
            string memberResults = string.Empty;
            // select collections 
            if (includeCollections.Count > 0)
            {
                // select the guids that are in the current includeCollections guid collection for which the user has permission to see
                memberResults += "SELECT cm.ResourceGuid as ResourceGuid FROM CollectionMembership cm WHERE cm.CollectionGuid IN \n";
                string comma = "(";
                foreach (Guid collectionGuid in includeCollections)
                {
                    // Guids are written upper-case inside braces, for example
                    // '{6F9619FF-8B86-D011-B42D-00C04FC964FF}', so they compare as
                    // uniqueidentifier literals.
                    memberResults += comma + "'{" + ((Guid)collectionGuid).ToString().ToUpper() + "}'" ;
                    comma = ", ";
                }
                memberResults += ") \n";
            }
            else
            {
                // A zero-row SELECT keeps both sides of the following UNION valid when there are
                // no included collections.
                memberResults += "SELECT top 0 newid() \n";
            }

            // since collections also return a resource guid, we have should UNION non-collection
            memberResults += " UNION \n";

            // select non-collections
            if (includeResources.Count > 0)
            {
                // select from the vResource table, rather than the selectableGuids table because the security manager does not work against the RawSql
                // we get without a select or where
                memberResults += "SELECT w.Guid as ResourceGuid FROM vResource w \n WHERE w.Guid IN \n";
                string comma = "(";
                foreach (object resourceGuid in includeResources)
                {
                    Guid guid = (Guid) resourceGuid;
                    memberResults += comma + "'{" + (guid).ToString().ToUpper() + "}'" ;
                    comma = ", ";
                }
                memberResults += ") \n";
            }
            else
            {
                // Same zero-row placeholder for the resource side, so the UNION always has two
                // operands.
                memberResults += "SELECT top 0 newid() \n";
            }

            return memberResults;
        }
        
        /// <summary>
        /// Returns a CREATE TABLE followed by one INSERT per guid, each row pairing this
        /// collection's Guid with the given guid; an empty list yields an empty table.
        /// </summary>
        private string CreateIncludeTableString(string tableName, string columnName, GuidCollection guids)
        {
            string commandstr = string.Format(
@"
				create table {0} 
					( CollectionGuid uniqueidentifier, {1} uniqueidentifier )
				",
				tableName,
				columnName
				);
            foreach (Guid guid in guids)
            {
                commandstr += string.Format("insert into {0} ([CollectionGuid], {3}) values ('{1}', '{2}')\n", tableName, Guid, guid, columnName);
            }
            return commandstr;
        }

        /// <summary>
        /// Returns a DataTable containing names and guids of the resources which are included
        /// in the current collection (irrespective of current user's membership).
        /// Doesn't change the results.
        /// Very slow query.
        /// </summary>
        /// <returns>collection of resources guids with names to text box</returns>
        public DataTable TestMembership()
        {
            // If no IncludeResources or IncludeCollections, we can just return an empty test result
            DataSet resultsSet = new DataSet();
            // With nothing included the query would return no rows, so an empty table is returned
            // without opening a database context.
            if (IncludeResources.Count == 0 && IncludeCollections.Count == 0 && IncludeConditions.Count == 0)
            {
                // Create an emty data table and return it.
                DataTable newTable = new DataTable();
                resultsSet.Tables.Add(newTable);
                return newTable;
            }

            DatabaseContext context = DatabaseContext.GetContext();
            try
            {
                // Create a temp table to store the results so the caller can requery
                // on the results if needed
                // a context-independent temp table name for the results
                string resultsTableName = "[#" + System.Guid.NewGuid().ToString().Replace("-", "") + "]"; ;

                // create temp table with results
                SqlCommand queryCmd = CreateMembershipTempTableCmd(resultsTableName, context);
                
                // The real membership table names are swapped for session temp tables so the test
                // reads only the in-memory include and exclude lists, not stored data.
                queryCmd.CommandText = queryCmd.CommandText.Replace(IncludeResourcesTableName, "#CollectionIncludeResource");
                queryCmd.CommandText = queryCmd.CommandText.Replace(ExcludeResourcesTableName, "#CollectionExcludeResource");
                queryCmd.CommandText = queryCmd.CommandText.Replace(IncludeCollectionsTableName, "#CollectionIncludeCollection");
                queryCmd.CommandText = queryCmd.CommandText.Replace(ExcludeCollectionsTableName, "#CollectionExcludeCollection");

                // fill the "include resource" temp table
                queryCmd.CommandText =
                    CreateIncludeTableString("[#CollectionIncludeResource]", "ResourceGuid", IncludeResources) + queryCmd.CommandText;

                // fill the "exclude resource" temp table
                queryCmd.CommandText =
                    CreateIncludeTableString("[#CollectionExcludeResource]", "ResourceGuid", ExcludeResources) + queryCmd.CommandText;

                // fill the "include collection" temp table
                queryCmd.CommandText =
                    CreateIncludeTableString("[#CollectionIncludeCollection]", "SubCollectionGuid", IncludeCollections) + queryCmd.CommandText;

                // fill the "exclude collection" temp table
                queryCmd.CommandText =
                    CreateIncludeTableString("[#CollectionExcludeCollection]", "SubCollectionGuid", ExcludeCollections) + queryCmd.CommandText;

                queryCmd.CommandText +=
                    string.Format(
								@" 
						SELECT w.Name,w.Guid from vResourceEx w join {0} tm on w.Guid = tm.ResourceGuid
						drop table {0}", resultsTableName);
                try
                {
                    SqlDataAdapter sqlAdapter = (SqlDataAdapter) context.CreateDataAdapter(queryCmd);
                    sqlAdapter.Fill(resultsSet);
                    // Index 1 is used because the first result set comes from the temp-table
                    // membership command and the second is the Name and Guid SELECT appended
                    // above.
                    return resultsSet.Tables[1];
                }
                catch (SqlException ex)
                {

                    throw new BrireRenSqlException("Membership Test query failed", queryCmd, ex);
                }
                finally
                {
                    // drop the table
                    try
                    {
                        // The batch already drops the results table; this second drop covers a
                        // failure before that point, and its error is swallowed because on success
                        // the table is already gone.
                        context.CreateCommand("drop table " + resultsTableName).ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                context.Dispose();
            }
        }
        #endregion

        #region Update Membership

        protected override bool UpdateMembership()
        {
            string parameterValue = null;
            // Only reads each parameter's Value; nothing is kept, and membership is then updated
            // by the base class.
            foreach (Parameter parameter in parameters)
            {
                parameterValue = parameter.Value;
            }
            return base.UpdateMembership();
        }
        #endregion
        #region CMDB
        static readonly public Guid ResourceCollectionEditCollectionContextMenuGuid = new Guid("{117677C9-364B-48c7-B5AC-94C72970170F}");
        #endregion

        #region NIC:Power Management
        static readonly public Guid ResourceCollectionPowerManagementContextMenuGuid = new Guid("{2523338F-8DC0-43AA-B58E-B8CEDC5804B7}");
        #endregion

        #region CMDB Footer
        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/images/icn20Collections.gif";
        }

        [NonSerialized]
        private BrarezaResourceManager m_resMgr = null;
        private BrarezaResourceManager ResMgr
        {
            get
            {
                // Lazily creates the resource manager once; the field is not serialized, so it is
                // rebuilt after deserialization.
                lock (this)
                {
                    if (m_resMgr == null)
                    {
                        m_resMgr = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
                    }
                }
                return m_resMgr;
            }
        }

        static readonly public Guid ResourceCollectionItemMenuCallbackGuid = new Guid("{385D18BB-E0BA-4a56-9405-E209CE6A8D85}");

        protected override string OnGetBaseUrl(Hashtable args)
        {
            if (args.Contains("edit"))
            {
                return "/Brareza/NS/Admin/Collections/CollectionModify.aspx?Guid=" + Escaping.Escape(Guid.ToString(), EscapeFor.QueryString);
            }
            else
            {
                return "/Brareza/NS/Admin/Collections/collection_summary.aspx?Guid=" + Escaping.Escape(Guid.ToString(), EscapeFor.QueryString);
            }
        }

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            BrarezaResourceManager resMgr = ResMgr;
            bool isvisible = CanModify();
            Guid collectionGuid_Start = new Guid("{DA98471B-919C-4d48-9E6D-0889F60860D1}");
            IContextMenuBase defaultCollectionsMenu = new ContextMenuItem(collectionGuid_Start);
            contextMenu.Insert(ItemRenameContextMenuGuid, defaultCollectionsMenu, true);

            Hashtable editArg = new Hashtable();
            editArg.Add("edit", null);

            contextMenu.Insert(collectionGuid_Start,
                new ContextMenuItem(
                                    ResourceCollectionEditCollectionContextMenuGuid,
                                    resMgr.GetString("EditCollectionMenuItem"),
                                    AppendArgsToUrl(string.Format(OnGetBaseUrl(editArg), Escaping.Escape(Guid.ToString(), EscapeFor.QueryString)), args),
                                    ContextMenuItemTarget.NewWindow,
                                    isvisible),
                true);

            contextMenu.Items.Add(ContextMenuItem.CreateSeparator(isvisible));

        }
        #endregion

        #region NIC:Power Management

        public override Guid OnMenuCallback(string arg)
        {
            #region #CMDB_MENU_START
            // Expected form is callback guid, then anything, then a command name, split on ':';
            // the command name must parse as a PowerManagement.Commands value or Enum.Parse
            // throws.
            String[] argArr = arg.Split(new char[] { ':' });

            if (ResourceCollectionItemMenuCallbackGuid == new Guid(argArr[0]))
            {
                PowerManagement.Commands commandCd = (PowerManagement.Commands)System.Enum.Parse(typeof(PowerManagement.Commands), argArr[2]);

                // Call the Power Manager to issue the commands.
                PowerManagement.PowerManager.Interface.RunCommands(Guid, commandCd);

                // We don't return anything
                return Guid.Empty;
            }
            else
            #endregion 
            {
                return base.OnMenuCallback(arg);
            }


        }

        #endregion #CMDB_MENU_END

        #region XML Processing
        /// <summary>
        /// Handle legacy XML
        /// </summary>
        /// <param name="xmlString"></param>
        public void FromXml(string xmlString)
        {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xmlString);
            // The root element is parsed, so an XML declaration before it is skipped.
            OnFromXml(xd.DocumentElement);
        }


        // here is the model we should try to follow on all legacy items
        /// <summary>
        /// Create a ResourceCollection from 5.x xml
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static ResourceCollection From5xXmlFactory(string xmlString)
        {
            // ILegacyItemConversion is internal
            ResourceCollection result = new ResourceCollection();
            ((ILegacyItemConversion)result).ImportLegacy(xmlString);
            return result;
        }


        public override void Load(Guid itemGuid)
        {
            // Reset before loading because OnFromXml sets this flag while parsing parameters.
            m_duplicateParamFound = false;
            base.Load(itemGuid);
            if (m_duplicateParamFound)
            {
                EventLog.ReportWarning("Duplicate parameters detected in collection : " + Name + " " + Guid.ToString() + ". All duplicate parmeters were removed.");
                // Saving writes back the definition without the skipped duplicates, so the warning
                // is logged once per repaired collection.
                Save();
                m_duplicateParamFound = false;
            }
        }

        /// <summary>
        /// Builds a ResourceCollection object from passed in xml node
        /// </summary>
        /// <param name="node">xml object to build ResourceCollection off of</param>
        /// <returns>the new ResourceCollection created from the acqState xml definition</returns>
        protected override void OnFromXml(XmlNode node)
        {
            base.OnFromXml(node);
            // A missing or non-numeric schemaVersion is accepted; only a number above the
            // supported version is rejected.
            string strVersion = XmlUtils.GetXmlNodeText(node, "/collection/@schemaVersion", "0");
            if (StringUtils.IsNumeric(strVersion))
            {
                int iVersion = Int32.Parse(strVersion);
                if (iVersion > m_itemXmlSchemaVersion)
                {
                    throw new BrireRenException("This version of the ResourceCollection does not support schema versions higher than " + m_itemXmlSchemaVersion);
                }
            }
            XmlNode versionNameNode = node.SelectSingleNode("version");
            if (versionNameNode != null)
            {
                Version = versionNameNode.InnerText;
            }
            IsManualUpdate = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(node, "isManualUpdate", "false"));
            XmlNode manufacturerNode = node.SelectSingleNode("manufacturerRef");
            // manufacturerRef takes precedence; the plain manufacturer element is only a fallback.
            if (manufacturerNode == null)
                manufacturerNode = node.SelectSingleNode("manufacturer");
            if (manufacturerNode != null)
                Manufacturer = manufacturerNode.InnerText;
            XmlNode legacySolutionGroupGuidNode = node.SelectSingleNode("legacySolutionGroupGuid");
            if (legacySolutionGroupGuidNode != null)
            {
                LegacySolutionGroupGuid = new Guid(legacySolutionGroupGuidNode.InnerText);
            }

            XmlNodeList includeNodes = node.SelectNodes("include/condition");
            XmlNodeList excludeNodes = node.SelectNodes("exclude/condition");

            includeConditions = new ConditionArray();
            foreach (XmlNode includeNode in includeNodes)
            {
                IncludeConditions.Add(ConditionFromXml(includeNode));
            }

            excludeConditions = new ConditionArray();
            foreach (XmlNode excludeNode in excludeNodes)
            {
                ExcludeConditions.Add(ConditionFromXml(excludeNode));
            }

            Hashtable paramNames = new Hashtable();
            XmlNodeList parameterNodes = node.SelectNodes("parameters/parameter");

            string filterConnectorValue = string.Empty;
            XmlNode parametersNode = node.SelectSingleNode("parameters");
            if (parametersNode != null)
            {
                XmlAttribute connectorNode = parametersNode.Attributes["filterConnector"];
                if (connectorNode != null)
                {
                    filterConnectorValue = connectorNode.Value;
                }
                // The connector is set only when a parameters element exists, and is an empty
                // string if it has no filterConnector attribute.
                Filters.Connector = filterConnectorValue;
            }

            foreach (XmlNode parameterNode in parameterNodes)
            {
                Parameter param = Parameter.XmlFactory(parameterNode);
                // check for duplicates. Some of the SW files have the same param loaded twice. 
                if (paramNames.ContainsKey(param.Name))
                {
                    m_duplicateParamFound = true;
                }
                else
                {
                    // mark this as a param that has been
                    paramNames[param.Name] = "";
                    // find the filter param
                    if (param is FilterParameter)
                    {
                        //detect if this was a local param. if it was, replace it with a filter param
                        foreach (Parameter currentParam in Filters.LocalParameters)
                        {
                            if (currentParam.Name == param.Name)
                            {
                                //replace it :)
                                Filters.LocalParameters.Remove(currentParam);
                                break; //we are done
                            }
                        }

                        Filters.Add(param);
                    }
                    else
                    {
                        Parameters.Add(param);
                    }
                }
            }

            XmlNodeList filterOperatorNodes = node.SelectNodes("parameters/filterOperator");

            foreach (XmlNode filterOperatorNode in filterOperatorNodes)
            {
                // Both name and operator attributes are required; a missing one throws a
                // NullReferenceException, and a repeated name may throw on Add.
                Filters.FilterOperators.Add(filterOperatorNode.Attributes["name"].Value,
                    filterOperatorNode.Attributes["operator"].Value);
            }
        }
        /// <summary>
        /// Takes a condition XmlNode and returns either a RawCondition or
        /// an actual Condition object
        /// </summary>
        /// <param name="node"></param>
        /// <returns>a new condition object</returns>
        private ICondition ConditionFromXml(XmlNode node)
        {
            ICondition condition;
            // Only type="raw" yields a RawCondition; any other or missing type is built as a
            // BuilderCondition.
            if (node.Attributes != null && node.Attributes["type"] != null && node.Attributes["type"].Value == "raw")
            {
                condition = new RawCondition(@"");
                condition.FromXml(node);
            }
            else
            {
                condition = new BuilderCondition(node);
            }
            return condition;
        }


        protected override void OnToXml(XmlTextWriter xw)
        {
            base.OnToXml(xw);

            xw.WriteStartElement("parameters");
            if (Filters != null)
            {
                string globalConnector = string.Empty;
                xw.WriteAttributeString("filterConnector", Filters.Connector);
            }

            if (Parameters != null)
            {
                foreach (Parameter param in Parameters)
                {
                    param.ToXml(xw);
                }
            }

            if (Filters != null)
            {
                // these all have to be plaintext because some of them
                // can hold things like table and column names
                foreach (FilterParameter param in Filters)
                {
                    param.ToXml(xw);
                }
            }

            // this saves all the filter operators as part of the parameters tag
            foreach (string key in Filters.FilterOperators.Keys)
            {
                xw.WriteStartElement("filterOperator");
                xw.WriteAttributeString("name", key);
                xw.WriteAttributeString("operator", Filters.FilterOperators[key]);
                xw.WriteEndElement();
            }
            
            xw.WriteEndElement();// parameters

            // Empty include or exclude lists are not written; reading them back gives the same
            // empty arrays.
            if (includeConditions != null && includeConditions.Count > 0)
            {
                xw.WriteStartElement("include");
                foreach (ICondition condition in includeConditions)
                {
                    condition.ToXml(xw);
                }
                xw.WriteEndElement();//include
            }

            if (excludeConditions != null && excludeConditions.Count > 0)
            {
                xw.WriteStartElement("exclude");
                foreach (ICondition condition in excludeConditions)
                {
                    condition.ToXml(xw);
                }
                xw.WriteEndElement();//exclude
            }
        }

        /// <summary>
        /// Appends the lowest free number to a taken name, for example "Name", "Name1", "Name2",
        /// and records the result mapped to the original name.
        /// </summary>
        private string EnsureUniqueName(Hashtable nameHash, string currentName)
        {
            string candidate = currentName;
            int currentNum = 0;
            while (nameHash[candidate + (currentNum == 0 ? "" : currentNum.ToString())] != null)
            {
                currentNum++;
            }
            candidate += (currentNum == 0 ? "" : currentNum.ToString());
            nameHash[candidate] = currentName;
            return candidate;
        }

        [Obsolete("5_5 item xml is not supported.  This function has been changed to throw an exception.")]
        protected override void OnFromLegacyXml(XmlNode itemNode)
        {
            throw new NotSupportedException("5_5 item xml is not supported.");
        }
        #endregion
    }
}
