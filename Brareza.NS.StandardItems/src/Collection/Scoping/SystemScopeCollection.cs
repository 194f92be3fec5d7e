using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

using Resource = Brareza.NS.ResourceManagement.Resource;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
    using Resource = Brareza.NS.ResourceManagement.Resource;
    /// <summary>
    /// A collection of endpoints that Brareza is aware.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.GuidAttribute("BA71450C-9CD5-4fc5-9A3F-42512DC8FFD0")]
    public class SystemScopeCollection : ScopeCollection, IItemScheduling
    {
        /// <summary>
        /// Holds the query that drives scheduled membership; the setter turns null into an empty
        /// string, so this never holds null.
        /// </summary>
        private string m_inclusionQuery    = String.Empty;
        protected bool m_autoUpdate        = true;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of a system collection with a newly generated guid.
        /// </summary>
        public SystemScopeCollection()
        {
            // Setup the base object
            m_allowDuplicateResources = true;

            // Every constructor sets the same flags and duplicate setting, so a new, guid-bound or
            // wrapped instance all behave alike under scheduling.
            ItemAttributes 
                = ItemAttributes.There 
                | ItemAttributes.Automatic;
        }

        /// <summary>
        /// Initializes a new instance of a system collection with a specific guid.
        /// </summary>
        /// <param name="scopeSetGuid">Specific guid to use for the instance.</param>
        public SystemScopeCollection(Guid scopeSetGuid) : base(scopeSetGuid)
        {
            // Setup the base object
            m_allowDuplicateResources = true;

            ItemAttributes 
                = ItemAttributes.There 
                | ItemAttributes.Automatic;
        }

        /// <summary>
        /// Initializes this instance by binding to an existing instance.
        /// </summary>
        /// <param name="scopeSet">Existing instance to bind to.</param>
        public SystemScopeCollection(IScopeSet scopeSet) : base(scopeSet)
        {
            // Setup the base object
            m_allowDuplicateResources = true;

            ItemAttributes 
                = ItemAttributes.There 
                | ItemAttributes.Automatic;
        }

        #endregion Constructors

        #region Public Properties

        public virtual bool AutoUpdate
        {
            set { m_autoUpdate = value; }
            get { return m_autoUpdate; }
        }

        public string InclusionQuery
        {
            set
            {
                // Null is stored as empty so the emptiness checks in export and scheduling see one
                // value for "no query".
                if (value == null)
                {
                    m_inclusionQuery = String.Empty;
                }
                else
                {
                    m_inclusionQuery = value;
                }
            }
            get { return m_inclusionQuery; }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // Add the base members
            base.OnToXml(xmlBuilder);

            //Add all of the inclusion query members
            xmlBuilder.WriteStartElement("inclusionQuery");
            // Written as CDATA so SQL text with angle brackets or ampersands survives the XML
            // round trip unescaped.
            xmlBuilder.WriteCData((string.IsNullOrEmpty(InclusionQuery)) ? string.Empty : InclusionQuery);
            xmlBuilder.WriteEndElement();

            //Add all of the auto update members
            xmlBuilder.WriteElementString("autoUpdate", AutoUpdate.ToString());
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            // Get all of the base members
            base.OnFromXml(itemNode);

            // A missing element leaves the current query in place rather than clearing it.
            XmlNode node = itemNode.SelectSingleNode("inclusionQuery");
            if (null != node)
            {
                InclusionQuery = node.InnerText;
            }

            node = itemNode.SelectSingleNode("autoUpdate");
            if (null != node)
            {
                // bool.Parse throws on anything but "True" or "False" in any case, which matches
                // what AutoUpdate.ToString() writes.
                AutoUpdate = bool.Parse(node.InnerText);
            }
        }

        protected override void OnClone()
        {
            // Attributes are cleared before the base clone runs.
            ItemAttributes = ItemAttributes.None;

            base.OnClone();
        }

        #endregion Protected Methods

        #region Export Functions

        protected override void ExportMembers(XmlTextWriter xmlBuilder)
        {
            // Members are exported only when there is no query; with a query they are rebuilt from
            // it on each schedule run.
            if (string.IsNullOrEmpty(InclusionQuery))
            {
                // Export all members that currently exist
                base.ExportMembers(xmlBuilder);
            }
        }

        #endregion Export Functions

        #region IItemScheduling Members

        public override void OnSchedule(string identifier)
        {
            using(CodeProfiler profiler = CodeProfiler.StartProfiling( "SystemScopeCollection", "OnSchedule" )) {
            // Counts feed the info log entry written after a changed run.
            int rAdded = 0, rRemoved = 0;
            //Call the base on schedule to load delay load items and such
            base.OnSchedule(identifier);

            //If the query is empty then do nothing
            if (string.IsNullOrEmpty(InclusionQuery)) return;

            // Process the query and get a list of resource guids
            IResourceList directGuids = DirectMembers;
            // Stays false when the query result already matches the members, so no save or log
            // happens.
            bool collectionUpdated = false;

            using (DatabaseContext dbc = DatabaseContext.GetContext())
            {
                SqlCommand cmd    = dbc.CreateCommand() as SqlCommand;
                cmd.CommandText   = InclusionQuery;
                cmd.CommandType   = CommandType.Text;

                // A set, so a query returning the same guid twice adds it only once.
                Set<Guid>   guids = new Set<Guid>();

                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // Only the first column is read and it must be a uniqueidentifier;
                            // GetGuid throws on another type and on a null value.
                            guids.Add(rdr.GetGuid(0));
                        }
                    }
                }

                //Create a list of all the guids to be added to the list
                List<Guid> newGuids = new List<Guid>();
                // Add any guids that do not exist in the direct collection list
                foreach (Guid guid in guids)
                {
                    // Additions are found against the members as loaded before this run, before
                    // Add can change them.
                    if (!((IReadOnlyDelayLoadCollection<Resource>)directGuids).ContainsKey(guid))
                    {
                        newGuids.Add(guid);
                        collectionUpdated = true;
                        rAdded++;
                    }
                }

                if (newGuids.Count > 0)
                {
                    Add(newGuids);
                }

                //Create a list of all the guids to be removed from the list
                List<Guid> removeGuids = new List<Guid>();
                // Remove any guids that do not exist in the query list
                foreach (Guid guid in ((IReadOnlyDelayLoadCollection<Resource>)directGuids).Keys)
                {
                    if (!guids.Contains(guid))
                    {
                        removeGuids.Add(guid);
                        collectionUpdated = true;
                        rRemoved++;
                    }
                }

                if (removeGuids.Count > 0)
                {
                    Remove(removeGuids);
                }
            }

            // Example: query returns A and B, members are B and C; A is added, C removed, and the
            // log reads 1 added, 1 removed.
            if (collectionUpdated)
            {
                Save();
                EventLog.ReportInfo(string.Format("System Scope Collection '{0}' updated. {1} resource(s) added, {2} resource(s) removed", Guid.ToString("B"), rAdded.ToString(), rRemoved.ToString()));
            }
        }
        }

        #endregion IItemScheduling Members

        #region Protected Functions
        /// <summary>
        /// Resources cannot be assigned by hand; membership comes from the query.
        /// </summary>
        protected override bool CanAssignResources()
        {
            return false;
        }
        #endregion
    }
}
