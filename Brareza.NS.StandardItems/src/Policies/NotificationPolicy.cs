using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.StandardItems.NSMessaging.Filters;
using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// Policy that runs a query or report and raises a message with the results.
	/// </summary>
	[Serializable, Guid("FF0A95E4-304E-45d2-90B7-7D0267865A25")]
	[Obsolete("6.0 Notification policies will be removed entirely at some future point.")]
	public class NotificationPolicy : Policy, IItemScheduling, ILegacyItemConversion, IItemPresentation, IItem, IItemUpdate, IItemHierarchyEditable
	{
		/// <summary>
		/// Stored as PolicyActionParameters; created on first access, so it is never null to
		/// callers.
		/// </summary>
		PolicyActionParameterCollection m_actionParameters;
		DataSource m_sourceType;
		Guid m_reportGuid;
		BuilderQuery m_query;
		/// <summary>
		/// Not serialized, so it is null after deserialization; the ResMgr property recreates it on
		/// demand.
		/// </summary>
		[NonSerialized] BrarezaResourceManager m_resMgr = null;
		/// <summary>
		/// Set by OnPreImport when the hierarchy manages Enabled; OnSave then puts back the Enabled
		/// value captured in m_enabledState.
		/// </summary>
		bool m_restoreEnabled = false;
		bool m_enabledState = false;

		public NotificationPolicy ()
		{
			m_resMgr = null;
			m_reportGuid = Guid.Empty;
			// New policies default to a Report source with an empty report Guid, which OnSave
			// rejects or warns about once the policy is enabled.
			m_sourceType = DataSource.Report;
		}

		public override bool ScheduleEnabled
		{
			get
			{
				return base.ScheduleEnabled;
			}
			set
			{
				// Enabling or disabling the schedule also sets Enabled to match; the check avoids
				// a redundant set when they already agree.
				base.ScheduleEnabled = value;
				if (Enabled != value)
				{
					Enabled = value;
				}
			}
		}
		
		#region support methods and properties
		public PolicyActionParameterCollection PolicyActionParameters
		{
			get
			{
				if (null == m_actionParameters)
					m_actionParameters = new PolicyActionParameterCollection();
				return m_actionParameters;
			}
		}

		/// <summary>
		/// Retrieves the context menu, if any, to display for the item.
		/// </summary>
		/// <param name="args">hashtable containing any specific parameters, keyed on the parameter name.
		/// There are no mandatory entries, but the args parameter is required</param>
		public override ContextMenu GetCurrentContextMenu(Hashtable args)
		{
			return base.GetCurrentContextMenu (args);
		}
		#endregion

		#region Item Overrides

		/// <summary>
		/// During a state check on a policy whose Enabled property is hierarchy-editable, the hash
		/// leaves out the enabled node, so toggling Enabled alone does not change the hash.
		/// </summary>
		protected override string OnGetHashString()
		{
			SerializationContext context = SerializationContext.GetContext();
			if (context == null)
			{
				return base.OnGetHashString();
			}
			else if (context.Scope != SerializationScope.StateCheck)
			{
				return base.OnGetHashString();
			}
			else if (ItemHelper.IsHierarchyEditablePropertyEnabled(this, "Enabled") == false)
			{
				return base.OnGetHashString();
			}

			try
			{
				// Export the XML, remove the Enabled node, and produce a new hash
				string xml = this.Export();

				// create new document, and node to remove
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xml);

				// Only a direct "enabled" child of the root "item" element is removed; a missing
				// node leaves the XML as it is.
				XmlNode guidNode = xmlDoc.SelectSingleNode("item" + "/" + "enabled");
				if (guidNode != null) xmlDoc.DocumentElement.RemoveChild(guidNode);
				xml = xmlDoc.OuterXml;

				return Utils.GetMd5(xml);
			}
			catch (System.Exception ex)
			{
				// Any failure while building the reduced hash falls back to the base hash instead
				// of failing the state check.
				EventLog.ReportException("Failed to generate a hash that excludes the enabled property. Resorting to the original hash generation", ex);
				return base.OnGetHashString();
			}
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/NS/Admin/Tasks/NotificationPolicy2.aspx?Guid=" + this.Guid.ToString("B");
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// The filter must exist before subscribers can be bound to it and before the created
			// message is raised.
			this.EnsureFilter();
			new NotificationPolicyCreatedMessage { NotificationPolicyGuid = this.Guid }.Raise();
		}
		
		protected override void OnDelete()
		{
			// The deleted message is raised while the item still exists, before the base delete
			// runs.
			new NotificationPolicyDeletedMessage { NotificationPolicyGuid = this.Guid }.Raise();
			base.OnDelete();
		}

		protected override void OnClone()
		{
			base.OnClone();

			// A clone needs its own filter, so every subscriber reference is bound again to the
			// new filter Guid.
			Guid filterGuid = this.EnsureFilter();

			foreach (ItemReference reference in this.References["NPMessageSubscriber"])
			{
				Brareza.NS.Messaging.NSMessaging.RegisterNSMessageFilterSubscriberBinding(filterGuid, reference.ChildItemGuid);
			}

			new NotificationPolicyCreatedMessage { NotificationPolicyGuid = this.Guid }.Raise();
		}

		protected override void OnPreImport(XmlNode itemNode)
		{
			base.OnPreImport(itemNode);

			if (ItemHelper.IsHierarchyManaged(this) == true)
			{
				if (ItemHelper.IsHierarchyEditablePropertyEnabled(this, "Enabled") == true)
				{
					// Enabled is captured before import overwrites it, so a hierarchy-managed
					// Enabled value survives the import.
					m_restoreEnabled = true;
					m_enabledState = this.Enabled;
				}
			}
		}

		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport(itemNode);
			try
			{
				if (this.Enabled)
				{
					SerializationContext context = SerializationContext.GetContext();
					// With no serialization context the mode counts as Strict, so a missing
					// subscriber throws instead of logging a warning.
					SerializationMode mode = (context == null) ? SerializationMode.Strict : context.Mode;

					if (this.HaveEnabledSubscriber() == false)
					{
						ResourceManager resMan = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
						string message = string.Format(resMan.GetString("NoSubscribers"), this.Name, this.Guid);
						if (mode == SerializationMode.Strict)
							throw new InvalidNotificationPolicySubscriberListException(message);
						else
							EventLog.ReportWarning(message);
					}
				}
				// This expects at least one NPMessageFilter reference; if there is none, indexing
				// fails and the error is wrapped as an import messaging error below.
				Guid msgFilterGuid = this.References.GetFirst("NPMessageFilter").ChildItemGuid;
				foreach (ItemReference reference in this.References["NPMessageSubscriber"])
				{
					Brareza.NS.Messaging.NSMessaging.RegisterNSMessageFilterSubscriberBinding(msgFilterGuid, reference.ChildItemGuid);
				}

				new NotificationPolicyCreatedMessage { NotificationPolicyGuid = this.Guid }.Raise();
			}
			catch (Exception ex)
			{
				// Every failure here, including the strict subscriber check, is rethrown as a
				// BrireRenException that carries the full text of the inner exception.
				throw new BrireRenException(string.Format(((ResourceManager)ResMgr).GetString ("errImportMessaging"), this.Name, this.Guid.ToString(), ex.ToString()), ex);
			}
		}

		/// <summary>
		/// Returns true when at least one referenced subscriber loads as an NPMessageSubscriber and
		/// is enabled. References that do not load as NPMessageSubscriber are skipped.
		/// </summary>
		private bool HaveEnabledSubscriber()
		{
			bool haveEnabled = false;

			NPMessageSubscriber msgSub;
			foreach (ItemReference reference in this.References["NPMessageSubscriber"])
			{
				msgSub = Item.GetItem (reference.ChildItemGuid) as NPMessageSubscriber;
				if (null != msgSub)
				{
					if (msgSub.Enabled)
					{
						haveEnabled = true;
						break;
					}
				}
			}

			return haveEnabled;
		}

		[Obsolete("5_5 item xml is not supported. This function has been changed to throw an exception.")]
		protected override void OnImportLegacy(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}

		protected override void OnSave(bool bExistingItem)
		{
			if (this.SourceType == DataSource.Query)
			{
				// A query-based policy must not keep a report dependency left over from an earlier
				// report source.
				this.References["Notification Policy uses Report"].Clear();
			}

			// Restore the state of the enabled flag.
			if (m_restoreEnabled)
			{
				// This runs before base.OnSave, so the restored Enabled value is the one
				// persisted.
				Enabled = m_enabledState;
			}

			base.OnSave(bExistingItem);

			// Data source checks apply only to enabled policies; in non-Strict modes they only log
			// a warning.
			if (this.Enabled)
			{
				SerializationContext context = SerializationContext.GetContext();
				SerializationMode mode = (context == null) ? SerializationMode.Strict : context.Mode;

				// Verify Report data source information.
				if (DataSource.Report == this.SourceType && Guid.Empty == this.ReportGuid)
				{
					ResourceManager resourceManager = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
					string message = string.Format(resourceManager.GetString("InvalidReportDataSource"), this.Name);

					if (mode == SerializationMode.Strict)
						throw new InvalidNotificationPolicyDataSourceException(message);
					else
						EventLog.ReportWarning(message);
				}
				else if (this.SourceType == DataSource.Query)
				{
					ResourceManager resourceManager = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
					string message = string.Format(resourceManager.GetString("InvalidQueryDataSource"), Name);
					if (this.Query == null || string.IsNullOrEmpty(this.Query.Query))
					{
						if (mode == SerializationMode.Strict)
							throw new InvalidNotificationPolicyDataSourceException();
						else
							EventLog.ReportWarning(message);
					}
				}
			}
		}

		public override void OnSchedule(string identifier)
		{
			this.Execute();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			try
			{
				SerializationContext context = SerializationContext.GetContext();
				if (context != null)
				{
					if (context.Mode == SerializationMode.StateData || context.Mode == SerializationMode.Source)
					{
						// On state or source loads the policy stays enabled only if both the
						// schedule and the policy are enabled. For example, Enabled true with
						// ScheduleEnabled false turns both off.
						bool enable = this.ScheduleEnabled && this.Enabled;
						this.Enabled = enable;
						this.ScheduleEnabled = enable;
					}
				}

				this.PolicyActionParameters.FromXml((XmlElement)itemNode);
				this.ImportDataSource((XmlElement)itemNode.SelectSingleNode("dataSource"));
			}
			catch (BrireRenException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new BrireRenException(String.Format(((ResourceManager)ResMgr).GetString("errFromXML"), ex.Message), ex);
			}
		}

		/// <summary>
		/// sourceType is compared without regard to case. The query XML is read from the first
		/// child element, and an empty first child leaves the current query as it is. For a Report
		/// with no reportGuid, the Guid defaults to Guid.Empty.
		/// </summary>
		private void ImportDataSource(XmlElement dataSrcElem)
		{
			string nodeValue = string.Empty;				
			nodeValue = dataSrcElem.GetAttribute("sourceType");

			if (string.Compare(nodeValue, "Query", true) == 0)
			{
				this.SourceType = DataSource.Query;
				// FirstChild must exist for a Query source, otherwise this throws.
				if(dataSrcElem.FirstChild.ChildNodes.Count > 0)
				{
					this.Query.FromXml (dataSrcElem.FirstChild);
				}
			}
			else if (string.Compare(nodeValue, "Report", true) == 0)
			{
				this.SourceType = DataSource.Report;
				this.ReportGuid = new Guid(XmlUtils.GetXmlNodeText(dataSrcElem, 
					"reportGuid"
					, Guid.Empty.ToString()));
			}
			else
				throw new ApplicationException(String.Format(((ResourceManager)ResMgr).GetString("errInvalidXmlNode"), "dataSource/sourceType"));
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			try
			{
				PolicyActionParameters.ToXml(xmlBuilder);

				xmlBuilder.WriteStartElement("dataSource");
				if (DataSource.Query == this.SourceType)
				{
					xmlBuilder.WriteAttributeString("sourceType", "Query");
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(Query.ToXml());
					// All parameters elements are stripped from the query XML before it is
					// written, so they are not exported.
					XmlNodeList nodes = doc.SelectNodes("//parameters");
					foreach (XmlNode node in nodes)
						node.ParentNode.RemoveChild(node);
					XmlNodeReader reader = new XmlNodeReader(doc);
					xmlBuilder.WriteNode(reader, false);
				}
				else if (DataSource.Report == this.SourceType)
				{
					xmlBuilder.WriteAttributeString("sourceType", "Report");
					xmlBuilder.WriteElementString("reportGuid", m_reportGuid.ToString("B"));
				}

				xmlBuilder.WriteEndElement();
			}
			catch(Exception ex)
			{
				throw new BrireRenException(String.Format(((ResourceManager)ResMgr).GetString("errToXML"),  ex.Message), ex);
			}
		}
		#endregion

		#region ILegacyItemConversion implementation
		[Obsolete("5_5 item xml is no longer supported.  This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}
		#endregion

		#region Item State Management overrides

		/// <summary>
		/// Saves the state XML of this Notification Policy
		/// This includes:
		/// Policy Parent folder Guid
		/// Policy properties - enabled, priority, maximumEvents, losePolicy
		/// Policy Action Parameters
		/// Policy Data Source state 
		/// </summary>
		protected override void OnSaveState (XmlTextWriter xmlBuilder)
		{
			EventLog.ReportVerbose(string.Format("OnSaveState for Item \"{0}\"", this.Name));

			xmlBuilder.WriteStartElement("policyData");

			//save the item properties specific to the base Item class
			base.OnSaveState (xmlBuilder);

			//write the xml of the parent folder where this item belongs. This information
			//is useful during the restore phase to determine if the item has ben relocated to a
			//different folder
			xmlBuilder.WriteElementString ("parentFolderGuid", base.ParentFolderGuid.ToString("B"));

			//save the policy parameters like onSuccess, onFailure, Comment
			this.PolicyActionParameters.SaveState (xmlBuilder);
			
			//save the item's data source query
			xmlBuilder.WriteStartElement("dataSource");
			if (DataSource.Query == SourceType)
			{
				xmlBuilder.WriteAttributeString("sourceType", "Query");
				XmlDocument doc = new XmlDocument();
				doc.LoadXml (Query.ToXml());
				XmlNodeList nodes = doc.SelectNodes("//parameters");
				foreach (XmlNode node in nodes)
					node.ParentNode.RemoveChild (node);
				XmlNodeReader reader = new XmlNodeReader(doc);
				xmlBuilder.WriteNode (reader, false);
			}
			else if (DataSource.Report == SourceType)
			{
				xmlBuilder.WriteAttributeString("sourceType", "Report");
				xmlBuilder.WriteElementString("reportGuid", m_reportGuid.ToString("B"));
			}
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();
		}

		protected override void OnRestoreState (XmlElement restoreXmlElement)
		{
			EventLog.ReportVerbose(string.Format("OnRestoreState for Item \"{0}\"", this.Name));

			//move the item back to its last known parent folder, if it has been moved and if the item location
			//has not been restored chronologically
			base.OnRestoreState (restoreXmlElement);

			//move the item to its last known parent folder before proceeding with the restore operation
			if(base.ParentFolderGuid.CompareTo( new Guid (restoreXmlElement.SelectSingleNode ("parentFolderGuid").InnerText)) != 0)
			{
				this.MoveToFolder (new Guid (restoreXmlElement.SelectSingleNode ("parentFolderGuid").InnerText));
			}

			XmlElement source = null;
			string sourceType = "";

			PolicyActionParameters.RestoreState (restoreXmlElement);

			source = (XmlElement) restoreXmlElement.SelectSingleNode ("dataSource");
			sourceType = source.GetAttribute("sourceType");

			if(string.Compare( sourceType, "Query", true) == 0)
			{
				this.SourceType = DataSource.Query;
				if(source.FirstChild.ChildNodes.Count > 0)
					this.Query.FromXml (source.FirstChild);
			}
			else if (string.Compare(sourceType, "Report", true) == 0)
			{
				this.SourceType = DataSource.Report;
				
				this.ReportGuid = new Guid(XmlUtils.GetXmlNodeText( source, "reportGuid", Guid.Empty.ToString()));
			}
			else
				throw new ApplicationException(String.Format(((ResourceManager)ResMgr).GetString("errInvalidXmlNode"), "dataSource/sourceType"));
		}
		#endregion

		#region AttributeInformation

		/// <summary>
		/// Specifies the data source type for the 
		/// Notification Policy. It could either be 
		/// a Query or a Report
		/// </summary>
		public	DataSource SourceType
		{
			get { return this.m_sourceType;}
			set{this.m_sourceType = value; }
		}

		/// <summary>
		/// Sets the Guid of the report, incase the 
		/// Notification Policy is of type report
		/// </summary>
		public	Guid ReportGuid
		{
			get { return this.m_reportGuid; }
			set 
			{
				m_reportGuid = value;
				// Each set replaces the single report reference, including when the value is
				// Guid.Empty.
				this.References["Notification Policy uses Report"].Clear();
				this.References.Add(new ItemReference(m_reportGuid, "Notification Policy uses Report"));
			}
		}

		/// <summary>
		/// Stores the build query, if the source
		/// is a query
		/// </summary>
		public BuilderQuery  Query
		{
			get {
				if (null == m_query)
					m_query = new BuilderQuery();
				return m_query;
			}
		}

		private BrarezaResourceManager ResMgr
		{
			get {
				if (null == m_resMgr)
					m_resMgr = new BrarezaResourceManager(typeof(NotificationPolicy));
				return m_resMgr;
			}
		}

		#endregion

		/// <summary>
		/// Calls the MHSupport.ReplaceActionParameters() to replace the dynamic tokens in the action data
		/// source
		/// </summary>
		/// <param name="sourceText">Action data to be replaced.</param>
		/// <param name="npMsg">NPMessage, from the msg Q.</param>
		/// <param name="row">DataRow, from the NPMessage.ResultsData.</param>
		/// <returns>sourceText with any actionParamter tokens replaced</returns>
		public string ReplaceActionParameters(string sourceText, NPMessage npMsg, DataRow row)
		{
			return MHSupport.ReplaceActionParameters(this, sourceText, npMsg, row);
		}

		/// <summary>
		/// Executes the policy against its data source
		/// </summary>
		public int Execute()
		{ 
			DataTable resultData = null;
			DataSet resultsDataSet = null;
			int totalResults = 0;

			DateTime lastStepDateTime = DateTime.Now;
			string message = "";

			try
			{
				if (DataSource.Query == m_sourceType)
				{
					Query.RunQuery(out resultData);
				}
				else if (DataSource.Report == m_sourceType)
				{
					Report queryReport = null;
					// For a Report source the report item is loaded and cast to Report.
					queryReport = (Report) Item.GetItem(m_reportGuid);

					if (queryReport.HaveActiveQuery)
					{
						queryReport.Run();

						// Stale LastResults from an earlier run are not sent when this run
						// produced none.
						if (queryReport.HaveResults)	// Avoid restoring last results after a failed last attempt.
							resultData = queryReport.LastResults;
					}
				}

				if (resultData != null && resultData.Rows.Count > 0)
				{
					totalResults = resultData.Rows.Count;

					// When the table already belongs to a DataSet, that DataSet is reused, because
					// a DataTable can belong to only one DataSet and adding it to a new one would
					// fail.
					if (null != resultData.DataSet)
						resultsDataSet = resultData.DataSet;
					else
					{
						resultsDataSet = new DataSet("NotificatonPolicyResults");
						resultsDataSet.Tables.Add(resultData);
					}

					new NPMessage{Source = this.Guid.ToString(), ResultsData = resultsDataSet}.Raise();
				}
			}
			catch (Exception ex)
			{
				message = string.Format(((ResourceManager)ResMgr).GetString("errSchedule"), this.Guid.ToString("B"), ex.Message);
				throw new BrireRenException(message, ex);
			}
			finally
			{
			}

			return totalResults;
		}

		/// <summary>
		/// Reuses the filter whose NSMessageSource matches this policy's lowercased Guid, or
		/// creates one, then rewrites its properties and makes it the single strong NPMessageFilter
		/// reference.
		/// </summary>
		private Guid EnsureFilter()
		{
			Guid filterGuid = Guid.Empty;
			NPMessageFilter filter = null;

			using (DatabaseContext dbContext =  DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("SELECT TOP 1 FilterGuid FROM NSMessageFilter WHERE NSMessageSource = @messageSource ");
				cmd.Parameters.AddWithValue("@messageSource", this.Guid.ToString().ToLower());
				object result = cmd.ExecuteScalar();
				if (null != result && DBNull.Value != result && result is Guid)
					filterGuid = (Guid)result;
			}
			if (filterGuid != Guid.Empty)	// Look for filter items with an NPMessageFilter table.
				filter = Item.GetItem<NPMessageFilter> (filterGuid, ItemLoadFlags.RecurseOnce);

			// A filter row whose item no longer loads is treated as missing, so a new filter is
			// created.
			if (filterGuid == Guid.Empty || null == filter)
			{
				filter = new NPMessageFilter();
				filter.Create(this.Guid);
				filterGuid = filter.Guid;
			}

			filter.Name = string.Format(((ResourceManager) ResMgr).GetString("FilterName"), this.Guid.ToString("B"));
			filter.ItemAttributes = ItemAttributes.Hidden;
			filter.Description = ((ResourceManager) ResMgr).GetString("FilterDesc");
			filter.NSMessageSource = this.Guid.ToString();
			filter.Save ();

			this.References["NPMessageFilter"].Clear ();
			this.References.Add(filterGuid, "NPMessageFilter", ItemReferenceType.DependentChild);

			return filterGuid;
		}

		protected override void OnUpdateItem(XmlElement updateTypeElement)
		{
			base.OnUpdateItem (updateTypeElement);

			string updateNodeName = string.Empty;
			updateNodeName = updateTypeElement.Name;

			EventLog.ReportProfile(string.Format("Start parsing item update nodes for the Notification Policy '{0}'.", this.Guid));

			switch (updateNodeName)
			{
				// Besides performing the data source change after tearing down existing data source information,
				// dataSource node is the only supported update node for a Notification Policy now.

				case "dataSource":
					try
					{
						this.UpdateDataSource(updateTypeElement);
					}
					catch (ArgumentException ex)
					{
						// Errors from a data source update are logged instead of thrown, so the
						// item update call does not fail.
						EventLog.ReportError(string.Format("{0}", ex.Message), MethodInfo.GetCurrentMethod().ReflectedType.ToString());
					}
					catch (BrireRenException ex)
					{
						EventLog.ReportError(string.Format("{0}", ex.Message), MethodInfo.GetCurrentMethod().ReflectedType.ToString());
					}
					catch (Exception ex)
					{
						EventLog.ReportError(string.Format("An unexpected exception has occurred. {0}:{1}", ex.Message, ex.StackTrace), MethodInfo.GetCurrentMethod().ReflectedType.ToString());
					}
					break;
			}
		}

		private void UpdateDataSource(XmlElement updateNode)
		{
			try
			{
				ImportDataSource(updateNode);
				Save();
				string message = string.Format("Item Update performed successfully for item guid '{0}'. The data source of the Notification Policy has been updated to {1} with ", this.Guid.ToString("B"), this.SourceType.ToString());
				if (SourceType == DataSource.Report)
				{
					message += string.Format("the report Guid:{0}.", ReportGuid.ToString("B"));
				}
				else
				{
					message += string.Format("the query as below:\n{0}", this.Query.Query);
				}

				EventLog.ReportVerbose(message, MethodInfo.GetCurrentMethod().ReflectedType.ToString());
			}
			catch (BrireRenException)
			{
				throw;
			}
			catch (ApplicationException ex)
			{
				// An ApplicationException raised for an unrecognized sourceType is reported as an
				// ArgumentException that names the bad value.
				throw new ArgumentException(string.Format ("Failed to perform a data source update. Missing or invalid source type found '{0}' for Item with Guid='{1}'. The 'sourceType' attribute must have a value of ether 'Query' or 'Report'", updateNode.GetAttribute("sourceType"), this.Guid),ex);
			}
		}


	}

	/// <summary>
	/// This exception occurs if attempting to perform an action on
	/// an NotificationPolicy item, where in it's source is missing or invalid.
	/// </summary>
	[Serializable]
	public class InvalidNotificationPolicyDataSourceException : BrireRenCustomSoapException
	{
		/// <summary>
		/// Constructs a new InvalidNotificationPolicyDataSourceException and set the message to a default value.
		/// </summary>
		public InvalidNotificationPolicyDataSourceException() : base()
		{
		}

		/// <summary>
		/// Constructs a new InvalidNotificationPolicyDataSourceException with the message text.
		/// </summary>
		public InvalidNotificationPolicyDataSourceException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// This exception occurs if an enabled NotificationPolicy item
	/// has no enabled subscribers.
	/// </summary>
	[Serializable]
	public class InvalidNotificationPolicySubscriberListException : BrireRenCustomSoapException
	{
		/// <summary>
		/// Constructs a new InvalidNotificationPolicySubscriberListException and set the message to a default value.
		/// </summary>
		public InvalidNotificationPolicySubscriberListException() : base()
		{
		}

		/// <summary>
		/// Constructs a new InvalidNotificationPolicySubscriberListException with the message text.
		/// </summary>
		public InvalidNotificationPolicySubscriberListException(string message) : base(message)
		{
		}
	}
}
