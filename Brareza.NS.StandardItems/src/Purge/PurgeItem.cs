using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Xml;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.Profiling.CodeProfiling;

using Brareza.Resource.StandardResources;

namespace Brareza.NS.StandardItems.Purge
{
    /// <summary>
    /// A policy that can be scheduled
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.Guid("A2219CBD-1C28-4663-89B6-56F3928BED39")]
    public class PurgeItem : Item, IItemScheduling, IItemPresentation
    {
        /// <summary>
        /// Action to take with computers to be purged according to PurgeComputersPurgeType, PurgeComputersDuration, and PurgeComputerDurationUnit
        /// </summary>
        public enum ComputerPurgeType
        {
            /// <summary>
            /// Delete computers from the DB
            /// </summary>
            Delete,
            /// <summary>
            /// Set "Retire/Dispose" status to computers
            /// </summary>
            Retire
        }

	

        #region OnItemPresentation

        /// <summary>
        /// Gets the URL of the associated editor.
        /// </summary>
        /// <param name="args">
        /// A hashtable of arguments.
        /// </param>
        /// <returns>
        /// A URL referencing the associated editor aspx page.
        /// </returns>
        /// <remarks>
        /// We cannot edit the 'Default' purge item (well, we could, but there's no place to open it), but figured it would save time to pre-create the url for that situation.
        /// </remarks>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            // The same editor page is returned whatever the arguments.
            string baseUrl = @"/Brareza/NS/Admin/Configuration/cfgPurgeMaintenance.aspx";
            
            return baseUrl;
        }

        /// <summary>
        /// Gets the tree node image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The URL for the tree node image.
        /// </returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            string url = @"/Brareza/images7/CleanupBrarezaServerData.png";

            return url;
        }

        #endregion

        #region Privates

        private PurgeEntryCollection m_purgeData = new PurgeEntryCollection();

        //computer purge settings 7.6+
        private bool m_EnablePurgeComputers = false;
        /// <summary>
        /// Defaults used when saved XML has no purgeComputers block: purging off, and if turned on,
        /// retire computers out of contact for 6 months.
        /// </summary>
        private TimeUnit m_PurgeComputersDurationUnit = TimeUnit.Month;
        private int m_PurgeComputersDuration = 6;
        private ComputerPurgeType m_PurgeComputersPurgeType = ComputerPurgeType.Retire;
        #endregion

        #region Public
        /// <summary>
        /// Constructor
        /// </summary>
        public PurgeItem()
        {
            
        }

        /// <summary>
        /// Gets and sets the colleciton of purge data for this instance of the purge NS object.
        /// </summary>
        /// <exception cref="ArgumentNullException">The argument is null.</exception>
        public PurgeEntryCollection PurgeData{
            get{
                return m_purgeData;
            }
            set{
                // Null is refused, so code reading PurgeData never has to test for null.
                if(value != null){
                    m_purgeData = value;
                }else{
                    throw new ArgumentNullException("PurgeData cannot be null.");
                }
            }
        }


        //computer purge setting - 7.6+

        /// <summary>
        /// Enable/disable computer purging
        /// </summary>
        public bool EnablePurgeComputers
        {
            get
            {
                return m_EnablePurgeComputers;
            }
            set
            {
                m_EnablePurgeComputers = value;
            }
        }

        /// <summary>
        /// Time delta of how long computers must be offline (no contact with Brareza Agent) before they are purged
        /// </summary>
        public int PurgeComputersDuration
        {
            get
            {
                return m_PurgeComputersDuration;
            }
            set
            {
                m_PurgeComputersDuration = value;
            }
        }

        /// <summary>
        /// Time duration units, use with PurgeComputersDuration: days, minutes, etc
        /// </summary>
        public TimeUnit PurgeComputersDurationUnit
        {
            get
            {
                return m_PurgeComputersDurationUnit;
            }
            set
            {
                m_PurgeComputersDurationUnit = value;
            }
        }

        /// <summary>
        /// Action to take with computers to be purged as defined by PurgeComputersDurationUnit and PurgeComputersDuration
        /// <para></para>
        /// Retire - Set the "Retire/Dispose" flag on the computer, but don't remove its entry in the DB
        /// <para></para>
        /// Delete - Delete computers from the DB
        /// </summary>
        public ComputerPurgeType PurgeComputersPurgeType
        {
            get
            {
                return m_PurgeComputersPurgeType;
            }
            set
            {
                m_PurgeComputersPurgeType = value;
            }
        }

        #endregion

        #region OnToXml
        /// <summary>
		/// This method is called internally when this object is converted to
		/// XML.  Be sure to call the Base.OnToXml() method at some point 
		/// during this overloaded method so that internal data can be streamed
		/// to XML.  This allows this object to be re-created from persitant 
		/// memory.
		/// </summary>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			//Be sure to call to the base method!
			base.OnToXml(xmlBuilder);

            //computer purge settings - 7.6+
            xmlBuilder.WriteStartElement("purgeComputers");
            // In OnToXml the enabled flag is an attribute, while OnSaveState writes it as a child
            // element; each reader uses the matching path, so the two forms must not be mixed.
            xmlBuilder.WriteAttributeString("enabled", m_EnablePurgeComputers.ToString());
            xmlBuilder.WriteElementString("purgeType", m_PurgeComputersPurgeType.ToString("g"));
            xmlBuilder.WriteElementString("duration", m_PurgeComputersDuration.ToString());
            xmlBuilder.WriteElementString("unit", m_PurgeComputersDurationUnit.ToString("g"));
            xmlBuilder.WriteEndElement();

			//Loop though all our internal "state" information and build 
			//an XML tree that represents this entire policy object.
			xmlBuilder.WriteStartElement("purgeEntries");
			// Element names here must match those OnFromXml reads back.
			foreach(PurgeEntry pe in m_purgeData){
				xmlBuilder.WriteStartElement("purgeEntry");
				// Enums are written with the "g" format, their names, which the case-insensitive
				// Enum.Parse on load reads back.
				xmlBuilder.WriteElementString("purgeConditions",pe.Conditions.ToString("g"));
                xmlBuilder.WriteElementString("enabledPurgeConditions", pe.EnabledPurgeConditions.ToString("g"));
				xmlBuilder.WriteElementString("count",pe.Count.ToString());
				xmlBuilder.WriteElementString("duration",pe.Duration.ToString());
				xmlBuilder.WriteElementString("units",pe.Units.ToString("g"));
				xmlBuilder.WriteStartElement("query");
				// CDATA keeps SQL characters such as < and & readable without escaping.
				xmlBuilder.WriteCData(pe.Query);
				xmlBuilder.WriteEndElement();
                xmlBuilder.WriteElementString("textRef", pe.TextRef);
                xmlBuilder.WriteElementString("textRefLabel1", pe.TextRefLabel1);
                xmlBuilder.WriteElementString("textRefLabel2", pe.TextRefLabel2);
                xmlBuilder.WriteElementString("textRefLabel3", pe.TextRefLabel3);
				xmlBuilder.WriteElementString("enabled",pe.Enabled.ToString());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}
		#endregion
		#region OnFromXml
		/// <summary>
		/// This method is called internally and is a the the compliment to the 
		/// "OnToXml()" method.  This method is called, and passed a System.Xml.XmlNode
		/// representation of itself, whenever this object is re-created from persitant
		/// storage and is an opportunity for the implementor of this method 
		/// to restore all of its internal state. This object will be passed
		/// to the method in the form of an Xml Node object that represents the
		/// appropriate schema.  This method is always called the same amount of times
		/// as the OnToXml() method is called.
		/// </summary>
		/// <remarks>
		/// <b>Unsaved State Information: </b>
		/// <para>
		/// There is a possibility that the state information is not saved in this method.
		/// This only occurs when the item is in a "Read only" state.
		/// This generally happens when the item is used in a Report.
		/// If an item is "read only" and the attributes are changed an exception is thrown
		/// on a save.  This also happens when in a readonly state and OnRestoreState() is called.
		/// </para>
		/// <para>
		/// Because of this, be sure that any attributes used in this method to determin logic
		/// flow or other control are not changed in this method, otherwise attempting to save
		/// will throw exceptions because in a "read only" state.
		/// </para>
		/// </remarks>
		protected override void OnFromXml(XmlNode xmlNode)
		{
            //Be sure to call to the base method!
            base.OnFromXml(xmlNode);

			/* Ensure the object has initialized its collections (should never
			 * happen because of the constructor) */
			if(PurgeData == null){
				m_purgeData = new PurgeEntryCollection();
			}

			//Clear any existing data even though there should be nothing there.
			m_purgeData.Clear();

            //computer purging settings - 7.6+ (block)
            XmlNode _n;
            // Each computer setting is read only if its node is present, so XML without the block
            // keeps the field defaults. Present but malformed values throw.
            if ((_n = xmlNode.SelectSingleNode("purgeComputers/@enabled")) != null) m_EnablePurgeComputers = bool.Parse(_n.InnerText);
            if ((_n = xmlNode.SelectSingleNode("purgeComputers/purgeType")) != null) m_PurgeComputersPurgeType = (ComputerPurgeType)(System.Enum.Parse(typeof(ComputerPurgeType), _n.InnerText, true));
            if ((_n = xmlNode.SelectSingleNode("purgeComputers/duration")) != null) m_PurgeComputersDuration = int.Parse(_n.InnerText);
            if ((_n = xmlNode.SelectSingleNode("purgeComputers/unit")) != null) m_PurgeComputersDurationUnit = (TimeUnit)(System.Enum.Parse(typeof(TimeUnit), _n.InnerText, true));

			//Loop though and get all the nodes for a purge entry.
			XmlNodeList nodes = xmlNode.SelectNodes("purgeEntries/purgeEntry");
			foreach(XmlNode node in nodes){
				string sql = string.Empty;
				string textRef = string.Empty;

				//Variables for building the new purge entry
                string purgeRefText;
				string purgeRef1;
				string purgeRef2;
				bool enabled = false;
				// -1 means no count given; OnSchedule turns it into an error only when the count
				// condition is active.
				int count = -1;	//Invalidate any count setting until it gets updated in the next section
				int duration = -1;	//Invalidate any duration setting until it gets updated in the next section
				TimeUnit units = TimeUnit.Day;
				PurgeConditions purgeConditions = PurgeConditions.None;
				PurgeConditions enabledPurgeConditions = PurgeConditions.None;
				
				//Strings
				sql = String.Empty;
				purgeRefText = String.Empty;
				purgeRef1 = String.Empty;
				purgeRef2 = String.Empty;
				
				//Bool
				enabled = false;
				
				//Ints
				count = -1;
				duration = -1;
                
				//Enums
				units = TimeUnit.Day;
				purgeConditions = PurgeConditions.None;
				enabledPurgeConditions = PurgeConditions.None;
				
				//TimeSpan
                TimeSpan ts = TimeSpan.Zero;

				// A missing enabled node leaves the entry disabled.
				XmlNode enabledNode = node.SelectSingleNode("enabled");
				if(enabledNode != null){
					enabled = Boolean.Parse(enabledNode.InnerText);
				}

				XmlNode typeNode = node.SelectSingleNode("purgeConditions");
				if(typeNode != null){
					purgeConditions = (PurgeConditions)Enum.Parse(typeof(PurgeConditions),typeNode.InnerText,true);
				}
                // Enabled conditions are read only for enabled entries; a disabled entry keeps
                // None. An enabled entry without the node falls back to all its conditions.
                if (enabled)
                {
                    XmlNode enabledPurgeConditionsNode = node.SelectSingleNode("enabledPurgeConditions");
                    if (enabledPurgeConditionsNode != null)
                    {
                        enabledPurgeConditions = (PurgeConditions)Enum.Parse(typeof(PurgeConditions), enabledPurgeConditionsNode.InnerText, true);
                    }
                    else
                    {
                        enabledPurgeConditions = purgeConditions;
                    }
				}
				
				XmlNode countNode = node.SelectSingleNode("count");
				if(countNode != null){
					count = Int32.Parse(countNode.InnerText);
				}

				XmlNode durationNode = node.SelectSingleNode("duration");
				if(durationNode != null){
					duration = Int32.Parse(durationNode.InnerText);
				}

				XmlNode unitsNode = node.SelectSingleNode("units");
				if(unitsNode != null){
					units = (TimeUnit)Enum.Parse(typeof(TimeUnit),unitsNode.InnerText,true);
				}
				
				XmlNode sqlNode = node.SelectSingleNode("query");
				if(sqlNode != null){
					sql = sqlNode.InnerText;
				}

				XmlNode textRefNode = node.SelectSingleNode("textRef");
				if(textRefNode != null){
					textRef = textRefNode.InnerText;
				}

				XmlNode refTextNode = node.SelectSingleNode("textRefLabel1");
				if(refTextNode != null){
					purgeRefText = refTextNode.InnerText;
				}
				
				XmlNode ref1Node = node.SelectSingleNode("textRefLabel2");
				if(ref1Node != null){
					purgeRef1 = ref1Node.InnerText;
				}
				
				XmlNode ref2Node = node.SelectSingleNode("textRefLabel3");
				if(ref2Node != null){
					purgeRef2 = ref2Node.InnerText;
				}
				
				//Ok create the new purge entry;
				PurgeEntry pe = new PurgeEntry(
					sql,
					textRef,
					purgeRefText,
					purgeRef1,
					purgeRef2,
					enabled,
					count,
					duration,
					units,
					purgeConditions,
                    enabledPurgeConditions);
				
				//Add it to the data collection
				PurgeData.Add(pe);
			}
		}
        #endregion

        #region IItemScheduling members

        /// <summary>
        /// Takes an action when the item is scheduled. This method should be implemented in a derived class.
        /// </summary>
        public override void OnSchedule(string identifier)
        {
            // Start with an informational event.
            string msg = "Starting maintenance purging of data.";
            // Set only by the two-part resource event path below, so the completion log shows 0
            // for other entries, and a later entry shows what an earlier resource event entry
            // counted.
            int itemCount = 0;
            EventLog.ReportInfo(msg);

			// Fetch our data context
            using (DatabaseContext dbContext = Brareza.NS.ContextManagement.DatabaseContext.GetContext())
	        {
				//Check to see if we have anything in the collection to process
				if(m_purgeData.Count >0 )
				{
					// Loop through our purge entries, creating a command each time, setting parameters as above.
					foreach (PurgeEntry purgeEntry in m_purgeData)
					{
						// Each entry has its own try, so one failing entry is logged and the rest
						// still run.
						try
						{
							
							if (purgeEntry.Enabled)
							{
								IDbCommand cmd = dbContext.CreateCommand(purgeEntry.Query);

								// Add purge time.
								if ((purgeEntry.Conditions & PurgeConditions.Time) == PurgeConditions.Time
                                    && (purgeEntry.EnabledPurgeConditions & PurgeConditions.Time) == PurgeConditions.Time)
								{
									// Compute the purge time
									DateTime purgeTime = purgeEntry.GetTime(DateTime.Now);
									// GetTime is given the current time and returns the purge
									// cut-off for this entry.
									dbContext.AddParameter(cmd, "@Time", DbType.DateTime).Value = purgeTime;
								}
								else
								{
									// Fixed early date used when the time condition is off, so the
									// query still receives a @Time value.
									dbContext.AddParameter(cmd, "@Time", DbType.DateTime).Value = new DateTime(1900, 1, 1, 12, 0, 0, 0);
								}

                                //Set the count.
                                if ((purgeEntry.Conditions & PurgeConditions.Count) == PurgeConditions.Count
                                    && (purgeEntry.EnabledPurgeConditions & PurgeConditions.Count) == PurgeConditions.Count)
                                {
                                    //Ensure the validity of the count.
                                    if (purgeEntry.Count < 0)
                                    {
                                        // A negative count is rejected only while the count
                                        // condition is active; the thrown error is caught below
                                        // and only this entry is skipped.
                                        msg = "Unable to complete this purge event instruction. The specified count is less that zero and thus invalid.";
                                        throw new Exception(msg);
                                    }

                                    dbContext.AddParameter(cmd, "@Count", DbType.Int32).Value = purgeEntry.Count;
								}
								else
								{
                                    // -1 stands for "no count limit" when the count condition is
                                    // off.
                                    dbContext.AddParameter(cmd, "@Count", DbType.Int32).Value = -1;
                                }

                                //Currently there is a hack on resource events in order to maintain the proper stored procedure call signature.  This hack is dependent upon
                                //the assumption that the query looks like the following query:
                                //
                                //BEGIN BATCH
                                //
                                //select @event = NSEventCount from ResourceEvent
                                //
                                //exec spPurgeResourceEvent @Time, @Count, @event output
                                //
                                //END BATCH
                                //
                                //As such, the following code depends upon the above assumption.

                                if (purgeEntry.Query.IndexOf("spPurgeResourceEvent") > -1)
                                {
                                    //set the query to the first part of what is stored in the database.
                                    cmd.CommandText = purgeEntry.Query.Substring(0, purgeEntry.Query.LastIndexOf("exec"));

                                    //Now run the query.  The query here is very specific because normally
                                    //people never write "select" queries used here to get NS event counts.
                                    //purge item based operations (i.e. "retirement" operations) affect the count.
                                    itemCount = cmd.ExecuteNonQuery();
                                    // ExecuteNonQuery returns -1 for statements that report no
                                    // rows, so a negative result counts as 0.
                                    if (itemCount < 0)
                                        itemCount = 0;

                                    //set the query to the second, and activator query containing the "exec"
                                    cmd.CommandText = purgeEntry.Query.Substring(purgeEntry.Query.LastIndexOf("exec"));
                                    // Runs the exec part on the same command, so @Time and @Count
                                    // stay bound.
                                    itemCount += cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    cmd.ExecuteNonQuery();
                                }
								
								EventLog.ReportInfo(String.Format("Purge event '{0}' has completed successfully. {1} events were purged (number of events purged include resource and NS events)",purgeEntry.TextRef , itemCount > 0 ? itemCount : 0));
							}
							else
							{
								EventLog.ReportInfo(String.Format("Purge event '{0}' is disabled.",purgeEntry.TextRef));
							}
						}
						catch(Exception e)
						{
							msg = String.Format("Unable to execute the specified purge event '{0}'. Exception: {1}.",purgeEntry.TextRef,e.Message);
							EventLog.ReportError(msg);
						}
					 }
				}

                //Purge Computers
                // (after any custom consolidated purges, above, as they may affect connection data)
                try
                {
                    // Runs after the custom entries, because their purging can change the contact
                    // data used to pick computers.
                    if (EnablePurgeComputers)
                    {
                        string _cmd = "spGetComputersToPurge";
                        IDbCommand cmd = dbContext.CreateCommand(_cmd);
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // The cut-off is now minus the configured duration; with the defaults,
                        // computers last seen more than 6 months ago.
                        dbContext.AddParameter(cmd, "@Time", DbType.DateTime).Value = PurgeEntry.GetTime(DateTime.Now, m_PurgeComputersDuration, m_PurgeComputersDurationUnit);
                        GuidCollection gc = new GuidCollection();
                        // All Guids are read and the reader closed before any delete or retire,
                        // since those act through other calls while a reader would still hold the
                        // command.
                        using (IDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                gc.Add(dataReader.GetGuid(0));
                            }
                        }
                        EventLog.ReportInfo(gc.Count > 0 ? String.Format("Purging {0} computers... ({1} computers)", gc.Count.ToString(), m_PurgeComputersPurgeType.ToString()) : "No computers will be purged due to current purging settings.");
                        // A single failure stops the rest of the list, because the try covers the
                        // whole loop; computers already handled stay handled.
                        foreach(Guid g in gc)
                        {
                            if (m_PurgeComputersPurgeType == ComputerPurgeType.Delete)
                            {
                                Brareza.NS.ItemManagement.Item.DeleteItem(g);
                            }
                            else
                            {
                                // Loaded writeable so RetireDispose can be saved; the record stays
                                // in the database.
                                FixedAssetResource fixedAssetResource = Brareza.NS.ItemManagement.Item.GetItem<FixedAssetResource>(g, Brareza.NS.ItemManagement.ItemLoadFlags.Writeable);
                                fixedAssetResource.RetireDispose();
                                fixedAssetResource.Save();
                            }
                        }
                        EventLog.ReportInfo(gc.Count > 0 ? String.Format("{0} computers purged. ({1} computers)", gc.Count.ToString(), m_PurgeComputersPurgeType.ToString()) : "No computers purged due to current purging settings.");
                    }
                }
                catch (Exception ex)
                {
                   EventLog.ReportError(String.Format("Failed to purge old computers. (Exception: {0})",ex.ToString()));
                }
	        }

            // Close with an informational event.
            msg = "Finished maintenance purging of data.";
            EventLog.ReportInfo(msg);
    	}

        /// <summary>
        /// Immediately performs purging event (trust me, this is our only reference to the default purge item guid, and we treat that as constant)
        /// </summary>
        public void PurgeNow()
        {
            // Always runs the item at this fixed Guid, not the instance it is called on.
            PurgeItem pI = (PurgeItem)Brareza.NS.ItemManagement.Item.GetItem(new Guid("{de4a3a7c-2147-463e-8a06-a23b6c6e719b}"));

            using( CodeProfiler profile = CodeProfiler.StartProfilingNamedSubOperation("Item","OnSchedule") ){
                pI.OnSchedule(string.Empty);
            }
        }

        #endregion

        #region IItem members
        
        /// <summary>
		/// Save any state you want when the item is scheduled.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			// Be sure to call the baseclass before writing any new items.
            EventLog.ReportInfo(string.Format("OnSaveState for Item \"{0}\"", this.Name));

            //Start with the parent element
			xmlBuilder.WriteStartElement("policyData");

            // The base state goes inside policyData, before this item's own elements, and
            // OnRestoreState reads the nodes under the same element.
            base.OnSaveState(xmlBuilder);

			//Write out our item specific parameters
            //computer purge setting
            xmlBuilder.WriteStartElement("purgeComputers");
            // Written as a child element, unlike the attribute in OnToXml; OnRestoreState reads
            // this element.
            xmlBuilder.WriteElementString("enabled", m_EnablePurgeComputers.ToString());
            xmlBuilder.WriteElementString("purgeType", m_PurgeComputersPurgeType.ToString("g"));
            xmlBuilder.WriteElementString("duration", m_PurgeComputersDuration.ToString());
            xmlBuilder.WriteElementString("unit", m_PurgeComputersDurationUnit.ToString("g"));
            xmlBuilder.WriteEndElement();
            
            //Write out our purge tasks state
            xmlBuilder.WriteStartElement("purgeEntries");
			foreach(PurgeEntry pe in m_purgeData){
				xmlBuilder.WriteStartElement("purgeEntry");
				xmlBuilder.WriteElementString("purgeConditions",pe.Conditions.ToString("g"));
                xmlBuilder.WriteElementString("enabledPurgeConditions", pe.EnabledPurgeConditions.ToString("g"));
				xmlBuilder.WriteElementString("count",pe.Count.ToString());
				xmlBuilder.WriteElementString("duration",pe.Duration.ToString());
				xmlBuilder.WriteElementString("units",pe.Units.ToString("g"));
				xmlBuilder.WriteStartElement("query");
				xmlBuilder.WriteCData(pe.Query);
				xmlBuilder.WriteEndElement();
				xmlBuilder.WriteElementString("textRef",pe.TextRef);
				xmlBuilder.WriteElementString("textRefLabel1",pe.TextRefLabel1);
				xmlBuilder.WriteElementString("textRefLabel2",pe.TextRefLabel2);
                xmlBuilder.WriteElementString("textRefLabel3", pe.TextRefLabel3);
				xmlBuilder.WriteElementString("enabled",pe.Enabled.ToString());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();

			//Close the element
			xmlBuilder.WriteEndElement();
		}
		
		/// <summary>
		/// Restore the item when it is scheduled.
		/// </summary>
		/// <param name="restoreXmlElement"></param>
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			// You must call the base class for this OnRestoreState method...
            EventLog.ReportInfo(string.Format("OnRestoreState for Item \"{0}\"", this.Name));
			// The base is restored first; pec keeps the entries held before the restore, so older
			// values can be reused below.
			base.OnRestoreState(restoreXmlElement);

            //For upgrade scenarios, keep a reference to our previous purge item data.
            PurgeEntryCollection pec = m_purgeData;
            
            //Computer purge setting (7.6+), block
            XmlNode _n;
            if ((_n = restoreXmlElement.SelectSingleNode("purgeComputers/enabled")) != null) m_EnablePurgeComputers = Convert.ToBoolean(_n.InnerText);
            if ((_n = restoreXmlElement.SelectSingleNode("purgeComputers/purgeType")) != null) m_PurgeComputersPurgeType = (ComputerPurgeType)(Enum.Parse(typeof(ComputerPurgeType),_n.InnerText,true));
            if ((_n = restoreXmlElement.SelectSingleNode("purgeComputers/duration")) != null) m_PurgeComputersDuration = Convert.ToInt32(_n.InnerText);
            if ((_n = restoreXmlElement.SelectSingleNode("purgeComputers/unit")) != null) m_PurgeComputersDurationUnit = (TimeUnit)(Enum.Parse(typeof(TimeUnit), _n.InnerText,true));

			//Clear out any previous data.
			PurgeData = new PurgeEntryCollection();

            //The prior approach was to have the system update these purge items when performing upgrades.  With the advent of the Packaging Standard,
            //this approach has been "pulled out from under us" and will no longer be supported.  Doing so would prevent patches and cumulative updates
            //from delivering purge item updates/sql statement updates/bug fixes, etc.
			
			//Loop though and get all the nodes for a purge entry.
			XmlNodeList nodes = restoreXmlElement.SelectNodes("purgeEntries/purgeEntry");
			foreach(XmlNode node in nodes){
				string sql = string.Empty;
				string textRef = string.Empty;

				//Variables for building the new purge entry
                string purgeRefText;
				string purgeRef1;
				string purgeRef2;
				bool enabled = false;
				int count = -1;	//Invalidate any count setting until it gets updated in the next section
				int duration = -1;	//Invalidate any duration setting until it gets updated in the next section
				TimeUnit units = TimeUnit.Day;
				PurgeConditions purgeConditions = PurgeConditions.None;
				PurgeConditions enabledPurgeConditions = PurgeConditions.None;
				
				//Strings
				sql = String.Empty;
				purgeRefText = String.Empty;
				purgeRef1 = String.Empty;
				purgeRef2 = String.Empty;
				
				//Bool
				enabled = false;
				
				//Ints
				count = -1;
				duration = -1;
                
				//Enums
				units = TimeUnit.Day;
				purgeConditions = PurgeConditions.None;
				enabledPurgeConditions = PurgeConditions.None;
				
				//TimeSpan
				TimeSpan ts = TimeSpan.Zero;

				XmlNode enabledNode = node.SelectSingleNode("enabled");
				if(enabledNode != null)
                    enabled = Boolean.Parse(enabledNode.InnerText);
  
                XmlNode typeNode = node.SelectSingleNode("purgeConditions");
				if(typeNode != null)
                    purgeConditions = (PurgeConditions)Enum.Parse(typeof(PurgeConditions),typeNode.InnerText,true);

                // As in OnFromXml, a disabled entry keeps no enabled conditions, and an enabled
                // entry without the node falls back to all its conditions.
                if (enabled)
                {
                    XmlNode enabledPurgeConditionsNode = node.SelectSingleNode("enabledPurgeConditions");
                    if (enabledPurgeConditionsNode != null)
                    {
                        enabledPurgeConditions = (PurgeConditions)Enum.Parse(typeof(PurgeConditions), enabledPurgeConditionsNode.InnerText, true);
                    }
                    else
                    {
                        enabledPurgeConditions = purgeConditions;
                    }
                }
                
				XmlNode countNode = node.SelectSingleNode("count");
				if(countNode != null)
					count = Int32.Parse(countNode.InnerText);

				XmlNode durationNode = node.SelectSingleNode("duration");
				if(durationNode != null)
					duration = Int32.Parse(durationNode.InnerText);

				XmlNode unitsNode = node.SelectSingleNode("units");
				if(unitsNode != null)
					units = (TimeUnit)Enum.Parse(typeof(TimeUnit),unitsNode.InnerText,true);
				
				XmlNode sqlNode = node.SelectSingleNode("query");
				if(sqlNode != null)
					sql = sqlNode.InnerText;

				XmlNode textRefNode = node.SelectSingleNode("textRef");
				if(textRefNode != null)
					textRef = textRefNode.InnerText;

				XmlNode refTextNode = node.SelectSingleNode("textRefLabel1");
				if(refTextNode != null)
					purgeRefText = refTextNode.InnerText;
				
				XmlNode ref1Node = node.SelectSingleNode("textRefLabel2");
				if(ref1Node != null)
					purgeRef1 = ref1Node.InnerText;
				
				XmlNode ref2Node = node.SelectSingleNode("textRefLabel3");
				if(ref2Node != null)
					purgeRef2 = ref2Node.InnerText;
				
				//Ok create the new purge entry;
				PurgeEntry pe = new PurgeEntry(
					sql,
					textRef,
					purgeRefText,
					purgeRef1,
					purgeRef2,
					enabled,
					count,
					duration,
					units,
					purgeConditions,
                    enabledPurgeConditions);
				
				//Add it to the data collection
				PurgeData.Add(pe);

                //For upgrade scenarios, write info to the Verbose log regarding original values that will be overwritten by the below.  Also, write a Verbose log entry containing
                //those values that were overwritten to this instance of the purge event.
                if (textRef != null && textRef.Length > 0 && pe.Enabled) //we should not be overwriting a non-existent item textRef, or an item we normally would not do anything with
                {
                    //For the current purge entry, find the original instance of our current reference to the associated purge item
                    foreach (PurgeEntry prevItem in pec)
                    {
                        // The first earlier entry with the same textRef is used; break stops
                        // further matches.
                        if (textRef == prevItem.TextRef)
                        {
                            string verboseLogText = string.Empty;
                            if ((pe.Conditions & PurgeConditions.Time) == PurgeConditions.Time
                                && (pe.EnabledPurgeConditions & PurgeConditions.Time) == PurgeConditions.Time)
                            {
                                // A duration of 0 or -1 counts as unset and takes the earlier
                                // positive value. The time condition is then switched off, so the
                                // value is kept for display but the query's own default applies
                                // when it runs.
                                if ((pe.Duration == 0 || pe.Duration == -1) //Do not overwrite an explicit user-defined entry
                                    && prevItem.Duration > 0) //We should not be overwriting a bogus duration anyway, but just in case...
                                {
                                    verboseLogText = string.Format("The duration for purgeEntry with textRef {0} in purge item {1} being set to {2}", textRef, this.Guid.ToString(), prevItem.Duration.ToString());
                                    EventLog.ReportVerbose(verboseLogText);
                                    pe.Duration = prevItem.Duration;
                                    pe.EnabledPurgeConditions &= ~PurgeConditions.Time; //Do not use the overwritten duration value when running this purge item (will default to what's in the SQL query stored in our purge item guid)
                                }
                            }
                            if ((pe.Conditions & PurgeConditions.Count) == PurgeConditions.Count
                                && (pe.EnabledPurgeConditions & PurgeConditions.Count) == PurgeConditions.Count)
                            {
                                // Same rule for count: an unset 0 or -1 takes the earlier positive
                                // count, and the count condition is switched off so it is not
                                // bound at run time.
                                if ((pe.Count == 0 || pe.Count == -1) //Do not overwrite an explicit user-defined entry
                                    && prevItem.Count > 0) //We should not be overwriting a bogus count value anyway, but just in case...
                                {
                                    verboseLogText = string.Format("The count for purgeEntry with textRef {0} in purge item {1} being set to {2}", textRef, this.Guid.ToString(), prevItem.Count.ToString());
                                    EventLog.ReportVerbose(verboseLogText);
                                    pe.Count = prevItem.Count;
                                    pe.EnabledPurgeConditions &= ~PurgeConditions.Count; //Do not use the overwritten count value when running this purge item (will default to what's in the SQL query stored in our purge item guid)
                                }
                            }
                            break;
                        }
                    }

                    // With both conditions switched off, the entry is disabled so OnSchedule logs
                    // it as disabled instead of running it.
                    if (pe.EnabledPurgeConditions == PurgeConditions.None)
                    {
                        //The user has completely overwritten purge settings, disable this instance of the purge item.
                        //Consequently, the default purge parameters associated with each reference to the different kinds of
                        //purge entries (msgMgr, etc.) are still left intact, and this instance will simply result in a no-op.
                        pe.Enabled = false;
                    }
                }
			}
		}
        #endregion
    }

    /// <summary>
    /// A policy that can be scheduled
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.Guid("62937DE7-5931-4d40-A1BE-BEEB2B88809B")]
    public sealed class HiddenPurgingMaintenanceItem : PurgeItem
    {
        #region Public Constructor

        /// <summary>
        /// Used for scheduled maintenance; OnSchedule runs the base purge first, then three fixed
        /// stored procedures.
        /// </summary>
        public HiddenPurgingMaintenanceItem()
        {

        }

        #endregion

        #region IItemScheduling members

        /// <summary>
        /// Takes an action when the item is scheduled. This method should be implemented in a derived class.
        /// </summary>
        public override void OnSchedule(string identifier)
        {
            //Call into the base class first
            base.OnSchedule(identifier);

            // Fetch our data context
            using (DatabaseContext dbContext = DatabaseContext.GetContext())
            {
                //Purge resource event data
                try
                {
                    // Each procedure has its own try, so one failure does not stop the others.
                    // None get parameters, so their own defaults apply.
                    IDbCommand cmd = dbContext.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "spPurgeResourceEvent";
                    cmd.ExecuteNonQuery();
                    EventLog.ReportInfo("Called 'spPurgeResourceEvent'");
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to purge resource event data", ex);
                }

                //Purge resource history data
                try
                {
                    IDbCommand cmd = dbContext.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "spPurgeResourceHistoryData";
                    cmd.ExecuteNonQuery();
                    EventLog.ReportInfo("Called 'spPurgeResourceHistoryData'");
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(string.Format("Failed to purge resource history data. (Exception: {0})", ex.ToString()));
                }

                //Purge resource assoc history
                //This must follow the previous call to spPurgeResourceHistoryData
                try
                {
                    // Must run after spPurgeResourceHistoryData, as noted above; it still runs if
                    // that call failed, since each catch only logs.
                    IDbCommand cmd = dbContext.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "spPurgeResourceAssociationHistory";
                    cmd.ExecuteNonQuery();
                    EventLog.ReportInfo("Called 'spPurgeResourceAssociationHistory'");
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(string.Format("Failed to purge resource association history. (Exception: {0})", ex.ToString()));
                }

            }
        }

        #endregion
    }
}
