/*
 * Stores one agent-settings policy item as XML and serves it to clients and to the item framework.
 * OnFromXml and OnToXml are a matched pair: the item's settings, the keyed config fragments and
 * the subnet mapping are read into three fields and written back in the same layout. OnSaveState
 * and OnRestoreState are a second matched pair using a fixed tab-shaped layout, so an element
 * renamed in one must be renamed in the other. The UseAlternateURL hierarchy property links
 * OnPreImport, OnFromXml and OnToXml: values saved before an import are put back afterwards.
 * OnBuildClientConfigXml2 joins the settings, the enabled event filters from the database and the
 * stored fragments into the config sent to one workstation.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Serialization;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Utilities;
using Brareza.NS.Targeting;

namespace Brareza.NS.StandardItems.AgentSettings
{
	/// <summary>
	/// A policy item holding agent settings, plus raw XML fragments keyed by name that are kept and
	/// passed through without being interpreted here.
	/// </summary>
	[Serializable]
	[Guid("980DA611-A927-40c2-AE97-331F7E88CB53")]
	public class ClientSettingsItem : ClientConfigPolicy, ILegacyItemConversion
	{
		#region Public Constants

		// Hierarchy Editable Properties
		public static readonly string HEP_USEALTERNATEURL = "UseAlternateURL";

		#endregion

		#region Public Variables

		 // This is the object which handles reading, writing, and hierarchy
		 // updates to the settings for the policy item.
		public ClientSettings m_ClientSettings = new ClientSettings();

		#endregion

		#region Protected Variables

		/// <summary>
		/// Maps a key string to the complete outer XML of one config fragment. OnFromXml and
		/// AddToConfigXml fill it, and OnToXml and OnBuildClientConfigXml2 write each value out
		/// raw. A repeated key replaces the earlier fragment.
		/// </summary>
		protected Hashtable m_ConfigXmlTable = new Hashtable();
		
		#endregion

		/// <summary>
		/// Holds the full outer XML of the ClientToServerMapping element, or an empty string when
		/// there is none. OnToXml writes it back unchanged, so an empty value adds nothing to the
		/// output.
		/// </summary>
		private string m_SubnetMappingData = "";

		#region Constructor

		public ClientSettingsItem()
		{
		}

		#endregion

		#region Xml Management

		/*-----------------------------------------------------------------------
			OnFromXml:
				Description: De-serialization xml settings into the client settings item
		-------------------------------------------------------------------------*/
		protected override void OnFromXml(XmlNode itemElem)
		{
			// Any exception in the steps below is logged and then rethrown wrapped, with the
			// original as the inner exception.
			XmlNode configElement=null;
			try
			{
				// The base class reads its part first, so the fields it sets, such as m_isCreated,
				// are ready for the checks below.
				base.OnFromXml(itemElem);

				// read the client-to-server subnet mapping
				configElement = itemElem.SelectSingleNode("ClientToServerMapping");
				if(configElement!=null)
					m_SubnetMappingData = configElement.OuterXml;

				// Disabled is the fallback. An upgradeMode attribute that is missing or does not
				// parse leaves the mode as Disabled, because the empty catch swallows the parse
				// error.
				Item.UpgradeMode mode = Item.UpgradeMode.Disabled;
				try 
				{ 
					// The parse ignores case, so an attribute value of "UPGRADEONLY" still gives
					// UpgradeOnly.
					mode = (Item.UpgradeMode) Enum.Parse(typeof(Item.UpgradeMode), 
						   XmlUtils.GetXmlNodeText(itemElem, "clientPolicies/@upgradeMode", Item.UpgradeMode.Disabled.ToString()).ToLower(), true); 
				} 
				catch { }

				// Settings are skipped only when m_isCreated is true and the mode is UpgradeOnly.
				// In every other case, including a mode that failed to parse, the XML replaces the
				// current settings.
				if (!m_isCreated || mode != Item.UpgradeMode.UpgradeOnly)
				{
					m_ClientSettings.FromXml(itemElem);
				}

				// Restore alt URL hierarchy state
				if(SerializationContext.IsImporting() && SerializationContext.IsScope(SerializationScope.UpgradeErrorFixup))
				{
					// Runs only while importing in the UpgradeErrorFixup scope. It reads back the
					// values OnPreImport saved, and each saved value is a string or null.
					object savedState;

					savedState = SerializationContext.RestoreState("UseAltUrl");
					// Null means OnPreImport decided not to keep the existing value, so the
					// imported value just loaded stays in place.
					if(savedState != null)
						this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURL = (string)savedState;

					savedState = SerializationContext.RestoreState("UseAltUrlServerName");
					if(savedState != null)
						this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerName = (string)savedState;

					savedState = SerializationContext.RestoreState("UseAltUrlServerWeb");
					if(savedState != null)
						this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb = (string)savedState;
				}

				// Selects every grandchild of the item element that has a key attribute, which
				// matches how OnToXml nests fragments inside clientPolicies. The table is not
				// cleared first, so entries already present stay unless a key is repeated.
				XmlNodeList policiesNodeList = itemElem.SelectNodes("*/*[@key]");
				string key;
				string configXml;
				foreach(XmlNode policyNode in policiesNodeList)
				{
					key = policyNode.Attributes.GetNamedItem("key").Value;
					configXml = policyNode.OuterXml;
					m_ConfigXmlTable[key] = configXml;
				}


			}
			catch(Exception e)
			{
				// The full exception text goes to the event log before the exception is wrapped,
				// so the inner stack trace is kept even if the caller only shows the outer
				// message.
				EventLog.ReportError("ClientSettingsItem - failed in 'OnFromXml', error-" + e.ToString(), "ClientSettingsItem:OnFromXml");
				throw new BrireRenException("ClientSettingsItem - failed in 'ClientSettingsItem'", e);
			}
		}

		/*-----------------------------------------------------------------------
			OnToXml:
				Description: Serialization the client settings item to xml
		-------------------------------------------------------------------------*/
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			try
			{
				// The base writes its part first. The clientPolicies element opened next holds the
				// settings and every stored fragment, and it must be closed before the subnet
				// mapping is written.
				base.OnToXml(xmlBuilder);
				xmlBuilder.WriteStartElement("clientPolicies");

				// Stays empty unless this is hashing in the UpgradeErrorFixup scope with
				// UseAlternateURL enabled. It is passed to ClientSettings.ToXml, which decides
				// what to do with the names it contains.
				Set<string> epProperties = new Set<string>();
				// Determine if this is an export, which would require hierarchical
				// settings that have been changed to be exported.
				if(SerializationContext.IsHashing() 
					&& SerializationContext.IsScope(SerializationScope.UpgradeErrorFixup))
				{
					if(ItemHelper.IsHierarchyEditablePropertyEnabled(this, HEP_USEALTERNATEURL))
					{
						epProperties.Add(HEP_USEALTERNATEURL);
					}
				}

				xmlBuilder.WriteRaw(m_ClientSettings.ToXml(epProperties));
				// Hashtable enumeration order is not defined, so the order of fragments in the
				// output can differ from the order in which they were added.
				foreach(string policyXml in m_ConfigXmlTable.Values)
					xmlBuilder.WriteRaw(policyXml);

				// End clientPolicies
				xmlBuilder.WriteEndElement();

				// Written after clientPolicies is closed, so it becomes a direct child of the item
				// element. That is where OnFromXml's SelectSingleNode("ClientToServerMapping")
				// looks for it.
				xmlBuilder.WriteRaw(m_SubnetMappingData);

			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed in ToXml in Client Setting Item", e);
			}
		}

		/// <summary>
		/// Writes every public field of o as an attribute on the element that is currently open,
		/// using the field name and the value's ToString. Members that are not fields, such as
		/// properties and methods, are skipped. RestoreObjectFromXml reads these attributes back.
		/// </summary>
		private void SaveObjectToXml(XmlTextWriter xmlBuilder, object o)
		{
			int count = o.GetType().GetMembers().Length;
			for(int iTemp=0; iTemp < count; iTemp++)
			{
				MemberInfo Memberinfo = o.GetType().GetMembers()[iTemp];
				if(Memberinfo.MemberType == MemberTypes.Field)
				{
					FieldInfo FiledInfo = o.GetType().GetField(Memberinfo.Name);
					xmlBuilder.WriteAttributeString(FiledInfo.Name, FiledInfo.GetValue(o).ToString());
				}
			}
		}

		/// <summary>
		/// The reverse of SaveObjectToXml. Each attribute name is looked up as a public field. Only
		/// int, bool and string fields are assigned; an attribute whose field has another type is
		/// ignored. A value that does not convert, such as "abc" for an int field, makes Convert
		/// throw.
		/// </summary>
		private void RestoreObjectFromXml(XmlNode node, object o)
		{
			foreach(XmlAttribute attribute in node.Attributes)
			{
				FieldInfo info = o.GetType().GetField(attribute.Name);
				if(info.FieldType == typeof(int))
				{
					info.SetValue(o, Convert.ToInt32(attribute.Value));
				}
				else if(info.FieldType == typeof(bool) )
				{
					info.SetValue(o, Convert.ToBoolean(attribute.Value));
				}
				else if(info.FieldType == typeof(string))
				{
					info.SetValue(o, attribute.Value);
				}
			}
		}

		/*-----------------------------------------------------------------------
			OnSaveState:
				Description: Serialization the client settings item to xml
		-------------------------------------------------------------------------*/
		protected override void OnSaveState(XmlTextWriter xmlBuilder)
		{
			// Writes an agentSettingsPolicy snapshot. OnRestoreState reads it back with XPaths
			// that match the element and attribute names here exactly.
			EventLog.ReportInfo(String.Format("OnSaveState for Item \"{0}\"", Name));
			xmlBuilder.WriteStartElement("agentSettingsPolicy");
			base.OnSaveState(xmlBuilder);
			// The "B" format writes the GUID in braces, for example
			// {00000000-0000-0000-0000-000000000000}. new Guid in OnRestoreState accepts that
			// form.
			xmlBuilder.WriteElementString("parentFolderGuid", ParentFolderGuid.ToString("B"));

			xmlBuilder.WriteStartElement("applyToCollections");
			foreach (ItemReference item in AppliesToCollections)
			{
				// Only the GUID of each collection reference is kept. OnRestoreState rebuilds each
				// reference as a DependentChild named PolicyAppliesToCollection.
				xmlBuilder.WriteElementString("collectionGuid", item.ChildItemGuid.ToString("B"));
			}
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("resourceTargets");
			foreach (IResourceTarget item in ResourceTargets)
			{
				xmlBuilder.WriteStartElement("resourceTarget");
				xmlBuilder.WriteAttributeString("guid",item.Guid.ToString("B"));
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();

			// General
			xmlBuilder.WriteStartElement("generalTab");
				xmlBuilder.WriteStartElement("agentBasicSettings");
					xmlBuilder.WriteElementString("configInterval",m_ClientSettings.m_ClientPolicy.Communications.ClientPoliciesRequest.Interval.ToString());
					xmlBuilder.WriteElementString("basicInvInterval",m_ClientSettings.m_ClientPolicy.Communications.BasicInventory.Interval.ToString());
					xmlBuilder.WriteStartElement("agentCompressEvents");
						xmlBuilder.WriteAttributeString("enabled",m_ClientSettings.m_ClientPolicy.Communications.EnableCompression.ToString());
						xmlBuilder.WriteAttributeString("value",m_ClientSettings.m_ClientPolicy.Communications.EventSizeCompression.ToString());
					xmlBuilder.WriteEndElement();
					xmlBuilder.WriteElementString("startupBlockout",m_ClientSettings.m_ClientPolicy.Blockouts.randomBlockoutMax.ToString());
				xmlBuilder.WriteEndElement();

				xmlBuilder.WriteStartElement("downloadAndExecuteOptions");
					xmlBuilder.WriteStartElement("runFromTheServerIfBandwidthIsAbove");
						xmlBuilder.WriteAttributeString("enabled",m_ClientSettings.m_ClientPolicy.SWD.bMinExecuteSpeed.ToString());
						xmlBuilder.WriteAttributeString("value",m_ClientSettings.m_ClientPolicy.SWD.minExecuteSpeed.ToString());
					xmlBuilder.WriteEndElement();
					xmlBuilder.WriteStartElement("downloadAndRunLocallyIfBandwidthIsAbove");
						xmlBuilder.WriteAttributeString("enabled",m_ClientSettings.m_ClientPolicy.SWD.bMinExecuteSpeed.ToString());
						xmlBuilder.WriteAttributeString("value",m_ClientSettings.m_ClientPolicy.SWD.minDownloadSpeed.ToString());
						xmlBuilder.WriteAttributeString("downloadPackageFilesASAP",m_ClientSettings.m_ClientPolicy.SWD.downloadImmediately.ToString());
						// Written as the opposite of downloadImmediately: True becomes "False" and
						// False becomes "True". OnRestoreState does not read this attribute back.
						xmlBuilder.WriteAttributeString("downloadPackageFilesBeforeRunningProgram",(m_ClientSettings.m_ClientPolicy.SWD.downloadImmediately)?bool.FalseString:bool.TrueString);
					xmlBuilder.WriteEndElement();
					xmlBuilder.WriteElementString("defaultMinimumConnectionSpeedToRunSWDPackages",m_ClientSettings.m_ClientPolicy.SWD.defaultMinSpeed);
				xmlBuilder.WriteEndElement();

				xmlBuilder.WriteStartElement("bandwidthThrottlingSettings");
					xmlBuilder.WriteElementString("bandwidthThreshold",m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.BandwidthThreshold.ToString());
					xmlBuilder.WriteElementString("useTheServerTimeForThrottlingSettings",m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC.ToString());
					xmlBuilder.WriteStartElement("throttlingSettings");
					// Each throttling record is an ArrayList of five strings in this order:
					// enabled, startTime, duration, amount, unit. The casts need string entries,
					// and OnRestoreState rebuilds the records in the same order.
					foreach(ArrayList ThrottlingRecord in m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.arrOfThrottling)
					{
						xmlBuilder.WriteStartElement("throttling");
						xmlBuilder.WriteAttributeString("enabled",(string)ThrottlingRecord[0]);
						xmlBuilder.WriteAttributeString("startTime",(string)ThrottlingRecord[1]);
						xmlBuilder.WriteAttributeString("duration",(string)ThrottlingRecord[2]);
						xmlBuilder.WriteAttributeString("amount",(string)ThrottlingRecord[3]);
						xmlBuilder.WriteAttributeString("unit",(string)ThrottlingRecord[4]);
						xmlBuilder.WriteEndElement();
					}
					xmlBuilder.WriteEndElement();// end of throttlingSettings
				xmlBuilder.WriteEndElement();// end of bandwidthThrottlingSettings

				xmlBuilder.WriteStartElement("disabledPeriodAndBlockoutType");
					xmlBuilder.WriteElementString("UseServerTimeForBlockoutSettings", m_ClientSettings.m_ClientPolicy.Blockouts.BlockoutUseUTC.ToString());
					xmlBuilder.WriteStartElement("blockoutSettings");
					// Blockout records work the same way with four strings: enabled, startTime,
					// duration, type.
					foreach(ArrayList BlockoutRecord in m_ClientSettings.m_ClientPolicy.Blockouts.Blockout.arrOfBlockout)
					{
						xmlBuilder.WriteStartElement("blockout");
						xmlBuilder.WriteAttributeString("enabled",(string)BlockoutRecord[0]);
						xmlBuilder.WriteAttributeString("startTime",(string)BlockoutRecord[1]);
						xmlBuilder.WriteAttributeString("duration",(string)BlockoutRecord[2]);
						xmlBuilder.WriteAttributeString("type",(string)BlockoutRecord[3]);
						xmlBuilder.WriteEndElement();
					}
					xmlBuilder.WriteEndElement();// end of blockoutSettings
				xmlBuilder.WriteEndElement();// end of disabledPeriodAndBlockoutType

			xmlBuilder.WriteEndElement();

			// Interaction
			xmlBuilder.WriteStartElement("interactionTab");
				xmlBuilder.WriteElementString("displayAgentOnSystemTray",m_ClientSettings.m_ClientPolicy.UI.TrayIcon.enabled.ToString());
				xmlBuilder.WriteElementString("notifyUsersWhenScheduledSWDTasksArrive",m_ClientSettings.m_ClientPolicy.SWD.notifyArrivedMandatoryAdvert.ToString());
				xmlBuilder.WriteElementString("notifyUsersWhenManualSWDTasksArrive",m_ClientSettings.m_ClientPolicy.SWD.notifyArrivedOptionalAdvert.ToString());
				xmlBuilder.WriteElementString("showSWDOptionsOnAgent",m_ClientSettings.m_ClientPolicy.SWD.showSWDOptions.ToString());
				xmlBuilder.WriteElementString("notifyInAdvanceValue",m_ClientSettings.m_ClientPolicy.SWD.mandatoryAdvertPopup);
			xmlBuilder.WriteEndElement();

			// Multicast

			xmlBuilder.WriteStartElement("MulticastTab");
			    // Multicast settings are written by reflection rather than field by field, so a
			    // public field added to that type appears here with no change to this method.
			    SaveObjectToXml(xmlBuilder, m_ClientSettings.m_ClientPolicy.Multicast);
			xmlBuilder.WriteEndElement();
			
			// Advanced
			xmlBuilder.WriteStartElement("AdvancedTab");
				xmlBuilder.WriteStartElement("alternateURLForAccessNS");
					// These three values are written as they are, with no ToString, because the
					// enabled flag and the two server values are already strings.
					xmlBuilder.WriteAttributeString("enabled",m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURL);
					xmlBuilder.WriteAttributeString("serverName",m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerName);
					xmlBuilder.WriteAttributeString("serverWeb",m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb);
				xmlBuilder.WriteEndElement();
				xmlBuilder.WriteElementString("enablePowerManagementOnAgents",m_ClientSettings.m_ClientPolicy.Communications.TCPIPReceiver.EnablePowerManagement.ToString());
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();
		}

		/*-----------------------------------------------------------------------
			OnRestoreState:
				Description: Restores the client settings item from saved state xml
		-------------------------------------------------------------------------*/
		protected override void OnRestoreState(XmlElement restoreXmlElement)
		{
			// Set the state for this item
			EventLog.ReportInfo(String.Format("OnRestoreState for Item \"{0}\"", Name));
			
			// The base restores its part first. Each required element below is read with
			// SelectSingleNode(...).InnerText, so a missing node throws a NullReferenceException
			// before later fields are set.
			base.OnRestoreState(restoreXmlElement);

			// Move to where it used to be.
			if (ParentFolderGuid.CompareTo(new Guid(restoreXmlElement.SelectSingleNode("parentFolderGuid").InnerText)) != 0)
			{
				// moving the item to the folder should save the item
				MoveToFolder(new Guid(restoreXmlElement.SelectSingleNode("parentFolderGuid").InnerText));
			}

			// The references are cleared and then rebuilt, so restoring replaces the applied
			// collections rather than merging with them.
			References["PolicyAppliesToCollection"].Clear();
			XmlNodeList theNodes = restoreXmlElement.SelectNodes("applyToCollections/collectionGuid");
			foreach (XmlNode node in theNodes)
				References.Add(new Guid(node.InnerText), "PolicyAppliesToCollection", ItemReferenceType.DependentChild);

			// Resource targets are likewise replaced completely by the saved list.
			ResourceTargets.Clear();
			theNodes = restoreXmlElement.SelectNodes("resourceTargets/resourceTarget");
			foreach (XmlNode node in theNodes)
			{
				ResourceTargets.Add(new Guid(node.Attributes["guid"].Value));
			}

			m_ClientSettings.m_ClientPolicy.Communications.ClientPoliciesRequest.Interval = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/agentBasicSettings/configInterval").InnerText);
			m_ClientSettings.m_ClientPolicy.Communications.BasicInventory.Interval = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/agentBasicSettings/basicInvInterval").InnerText);
			// EnableCompression is a string field and takes the attribute text directly. The
			// numeric values around it go through Convert.ToInt32 and throw FormatException on
			// text that is not a number.
			m_ClientSettings.m_ClientPolicy.Communications.EnableCompression = restoreXmlElement.SelectSingleNode("generalTab/agentBasicSettings/agentCompressEvents/@enabled").InnerText;
			m_ClientSettings.m_ClientPolicy.Communications.EventSizeCompression = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/agentBasicSettings/agentCompressEvents/@value").InnerText);
			m_ClientSettings.m_ClientPolicy.Blockouts.randomBlockoutMax = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/agentBasicSettings/startupBlockout").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.bMinExecuteSpeed = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/runFromTheServerIfBandwidthIsAbove/@enabled").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.minExecuteSpeed = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/runFromTheServerIfBandwidthIsAbove/@value").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.bMinExecuteSpeed = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/downloadAndRunLocallyIfBandwidthIsAbove/@enabled").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.minDownloadSpeed = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/downloadAndRunLocallyIfBandwidthIsAbove/@value").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.downloadImmediately = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/downloadAndRunLocallyIfBandwidthIsAbove/@downloadPackageFilesASAP").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.defaultMinSpeed = restoreXmlElement.SelectSingleNode("generalTab/downloadAndExecuteOptions/defaultMinimumConnectionSpeedToRunSWDPackages").InnerText;
			m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.BandwidthThreshold = Convert.ToInt32(restoreXmlElement.SelectSingleNode("generalTab/bandwidthThrottlingSettings/bandwidthThreshold").InnerText);

			m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.ThrottlingUseUTC = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("generalTab/bandwidthThrottlingSettings/useTheServerTimeForThrottlingSettings").InnerText);
			// Cleared before the saved records are added, so a snapshot with no throttling
			// elements leaves the list empty.
			m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.arrOfThrottling.Clear();
			theNodes = restoreXmlElement.SelectNodes("generalTab/bandwidthThrottlingSettings/throttlingSettings/throttling");
			foreach(XmlNode throttling in theNodes)
			{
				ArrayList arrSingleThrottlingRecord = new ArrayList();
				// A throttling element that is missing any of the five attributes makes
				// GetNamedItem return null and the .Value read throw.
				arrSingleThrottlingRecord.Add(throttling.Attributes.GetNamedItem("enabled").Value);
				arrSingleThrottlingRecord.Add(throttling.Attributes.GetNamedItem("startTime").Value);
				arrSingleThrottlingRecord.Add(throttling.Attributes.GetNamedItem("duration").Value);
				arrSingleThrottlingRecord.Add(throttling.Attributes.GetNamedItem("amount").Value);
				arrSingleThrottlingRecord.Add(throttling.Attributes.GetNamedItem("unit").Value);
				m_ClientSettings.m_ClientPolicy.Communications.DataTransfer.arrOfThrottling.Add(arrSingleThrottlingRecord);
			}

			m_ClientSettings.m_ClientPolicy.Blockouts.BlockoutUseUTC = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("generalTab/disabledPeriodAndBlockoutType/UseServerTimeForBlockoutSettings").InnerText);
			// Blockouts are rebuilt the same way, with four attributes for each record.
			m_ClientSettings.m_ClientPolicy.Blockouts.Blockout.arrOfBlockout.Clear();
			theNodes = restoreXmlElement.SelectNodes("generalTab/disabledPeriodAndBlockoutType/blockoutSettings/blockout");
			foreach(XmlNode blockout in theNodes)
			{
				ArrayList arrSingleBlockoutRecord = new ArrayList();
				arrSingleBlockoutRecord.Add(blockout.Attributes.GetNamedItem("enabled").Value);
				arrSingleBlockoutRecord.Add(blockout.Attributes.GetNamedItem("startTime").Value);
				arrSingleBlockoutRecord.Add(blockout.Attributes.GetNamedItem("duration").Value);
				arrSingleBlockoutRecord.Add(blockout.Attributes.GetNamedItem("type").Value);
				m_ClientSettings.m_ClientPolicy.Blockouts.Blockout.arrOfBlockout.Add(arrSingleBlockoutRecord);
			}

			m_ClientSettings.m_ClientPolicy.UI.TrayIcon.enabled = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("interactionTab/displayAgentOnSystemTray").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.notifyArrivedMandatoryAdvert = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("interactionTab/notifyUsersWhenScheduledSWDTasksArrive").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.notifyArrivedOptionalAdvert = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("interactionTab/notifyUsersWhenManualSWDTasksArrive").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.showSWDOptions = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("interactionTab/showSWDOptionsOnAgent").InnerText);
			m_ClientSettings.m_ClientPolicy.SWD.mandatoryAdvertPopup = restoreXmlElement.SelectSingleNode("interactionTab/notifyInAdvanceValue").InnerText;

			// Restores the Multicast fields from the attributes SaveObjectToXml wrote on
			// MulticastTab.
			RestoreObjectFromXml(restoreXmlElement.SelectSingleNode("MulticastTab"), m_ClientSettings.m_ClientPolicy.Multicast);

			m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURL = restoreXmlElement.SelectSingleNode("AdvancedTab/alternateURLForAccessNS/@enabled").InnerText;
			m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerName = restoreXmlElement.SelectSingleNode("AdvancedTab/alternateURLForAccessNS/@serverName").InnerText;
			m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb = restoreXmlElement.SelectSingleNode("AdvancedTab/alternateURLForAccessNS/@serverWeb").InnerText;
			m_ClientSettings.m_ClientPolicy.Communications.TCPIPReceiver.EnablePowerManagement = Convert.ToBoolean(restoreXmlElement.SelectSingleNode("AdvancedTab/enablePowerManagementOnAgents").InnerText);
		}

		#endregion

		#region ITraversible Overrides

		/// <summary>
		/// Builds the config for one workstation in this order: the output of
		/// ClientSettings.OnBuildClientConfigXml, then a ClientPolicy element holding the event
		/// filters, then each stored fragment raw. Any failure is logged and rethrown wrapped.
		/// </summary>
		public override void OnBuildClientConfigXml2(Guid workstationGuid, XmlNode requestDocumentElement, XmlTextWriter itemXmlWriter)
		{
			try
			{
				// Get the client's config xml version.
				string strConfigXmlVersion = string.Empty;
				// Both checks are needed: requestDocumentElement may be null, and the attribute
				// may be absent. In either case the version stays an empty string.
				if(requestDocumentElement != null &&
					requestDocumentElement.SelectSingleNode("/Request/@configVersion") != null)
				{
					strConfigXmlVersion = requestDocumentElement.SelectSingleNode("/Request/@configVersion").Value;
				}

				using(DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					using(SqlCommand cmd = (SqlCommand)dbContext.CreateCommand())
					{
						// WriteRaw inserts the string without escaping, so the settings XML has to
						// be well formed on its own.
						itemXmlWriter.WriteRaw(this.m_ClientSettings.OnBuildClientConfigXml(workstationGuid));

						itemXmlWriter.WriteStartElement("ClientPolicy");
						itemXmlWriter.WriteAttributeString("agentClsid", "Brareza.VeltaVexConfigUpdate");
						GetEventFilters(ref itemXmlWriter);
						itemXmlWriter.WriteEndElement();

						foreach(string configXml in m_ConfigXmlTable.Values)
						{
							itemXmlWriter.WriteRaw(configXml);
						}
					}
				}
			}
			catch(Exception e)
			{
				EventLog.ReportError("ClientSettingsItem - failed in 'GetConfigXml', error-" + e.ToString(), "");
				throw new BrireRenException("ClientSettingsItem - failed in 'GetConfigXml'", e);
			}
		}

		/// <summary>
		/// Left empty on purpose. This item writes its config only through OnBuildClientConfigXml2.
		/// </summary>
		public override void OnBuildClientConfigXml(Guid workstationGuid, XmlTextWriter itemXmlWriter)
		{
			// Do nothing.  There are other methods in place for writing the client's config xml.
		}

		/// <summary>
		/// After the base delete, this item's GUID is removed from every category that lists it and
		/// still exists, and each category is saved with the change. Any failure is wrapped in
		/// BrireRenException.
		/// </summary>
		protected override void OnDelete()
		{
			try
			{
				//clearing the trees/categories
				base.OnDelete();
				
				// Categories that no longer exist are skipped, because loading one for writing
				// would fail.
				foreach(Guid guid in Category.GetItemCategories(Guid))
				{
					if(Item.ItemExists(guid))
					{
						Category cat = Item.GetItem<Category>(guid, ItemLoadFlags.Writeable);
						cat.Remove(Guid);
						cat.Save();
					}
				}
			}
			catch(Exception e)
			{
				throw new BrireRenException("Failed in OnDelete.", e);
			} 
			finally
			{
			}
		}

		#endregion

		#region Legacy Xml Handling

		/// <summary>
		/// Reading old-format item XML always throws NotSupportedException.
		/// </summary>
		[Obsolete("5_5 item xml is not supported, this method has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new System.NotSupportedException("5_5 item xml is not supported.");
		}

		[Obsolete("5_5 item xml is not supported, this method has been changed to throw an exception.")]
		protected override void OnImportLegacy(XmlNode itemNode)
		{
			throw new System.NotSupportedException("5_5 item xml is not supported.");
		}

		#endregion

		#region Image Management

		/// <summary>
		/// The image argument is ignored; only the Enabled state decides which icon path is
		/// returned.
		/// </summary>
		public override string GetTreeNodeImage(TreeNodeImage image)
		{
			if(this.Enabled)
				return "/Brareza/images/icn20Tasks.gif";

			return "/Brareza/images/icn20Tasks-disabled.gif";
		}

		#endregion

		/// <summary>
		/// Writes ClientTransport/EventFilters with one Filter element for each enabled database
		/// row. The row's NameRef becomes the name attribute and its XPath becomes CDATA. For
		/// example, the row ("Diagnostics", x) gives &lt;Filter name="Diagnostics"&gt; holding x as
		/// CDATA.
		/// </summary>
		private void GetEventFilters(ref XmlTextWriter itemXmlWriter)
		{
			try
			{
				// Both elements are opened before the try and closed after the catch, so they stay
				// balanced even when the query throws. In that case the output has an empty
				// EventFilters element.
				itemXmlWriter.WriteStartElement("ClientTransport");
				itemXmlWriter.WriteStartElement("EventFilters");

				using(DatabaseContext dbContext = DatabaseContext.GetContext())
				{
					using(SqlCommand cmd = (SqlCommand)dbContext.CreateCommand())
					{
						// This query will return a resultset that looks like the following:
						//	NameRef, XPath
						//	"Diagnostics", "*[local-name()='Event' ..."
						// Only the enabled entries will be returned with this query.
						cmd.CommandText = "select NameRef, XPath from dbo.ClientMessageFilter where Enabled=1";

						using(SqlDataReader reader = cmd.ExecuteReader())
						{
							// reader.GetString throws on a database NULL in either column, and the
							// catch below then ends the loop.
							while(reader.Read())
							{
								itemXmlWriter.WriteStartElement("Filter");
								itemXmlWriter.WriteAttributeString("name", reader.GetString(0));
								itemXmlWriter.WriteCData(reader.GetString(1));
								itemXmlWriter.WriteEndElement();
							}
						}
					}
				}
			}
			catch(Exception thrown)
			{
				string message =  thrown.ToString();
			}
			itemXmlWriter.WriteEndElement();
			itemXmlWriter.WriteEndElement();
		}

		#region Helper Methods

		private int GetAttributeValue(XmlNode oXmlNode, string sXPath, string sAttrName, int iDiffValue)
		{
			// Turns the default into a string so the string overload can be reused, then parses
			// the result in base 10. Default 5 with the attribute absent gives "5" and then 5. An
			// attribute value of "12" gives 12.
			return Convert.ToInt32(GetAttributeValue(oXmlNode, sXPath, sAttrName, Convert.ToString(iDiffValue)), 10);
		}
		private string GetAttributeValue(XmlNode oXmlNode, string sXPath, string sAttrName, string sDiffValue)
		{
			// Selects the node at sXPath and returns its sAttrName attribute if present, otherwise
			// the default. The node itself must exist.
			XmlNode oNode = oXmlNode.SelectSingleNode(sXPath);
			XmlNode oAttr = oNode.Attributes.GetNamedItem(sAttrName);
			if(oAttr != null)
				return oAttr.Value; //return the actual attribute value
			else
				return sDiffValue;  //return the default value
		}

		#endregion

		#region Client Configs.Xml

		/// <summary>
		/// Parses sConfigXml and stores it under sKey. A key attribute is added to the root only if
		/// it has none, so a root that already has a different key keeps it. After a save and
		/// reload, OnFromXml files such an entry under the attribute's value rather than under
		/// sKey.
		/// </summary>
		public void AddToConfigXml(string sKey, string sConfigXml)
		{
			try
			{
                XmlDocument oXmlDoc = new XmlDocument();
    			
				// Invalid XML throws an XmlException here, and the table is left unchanged.
				oXmlDoc.LoadXml(sConfigXml);

				if(oXmlDoc.DocumentElement.Attributes["key"] == null)
				{
					// create an new attribute
                    XmlAttribute oAttr = oXmlDoc.CreateAttribute("key");
					
					oAttr.Value = sKey;
					oXmlDoc.DocumentElement.Attributes.Append(oAttr); 
				}

				m_ConfigXmlTable[sKey] = oXmlDoc.OuterXml;
			}
			catch(Exception)
			{
				throw;
			}
		}

		public string GetConfigXmlValue(string sKey)
		{
			// An unknown key returns an empty string rather than null.
			if(m_ConfigXmlTable.Contains(sKey))
				return (string)m_ConfigXmlTable[sKey];
			else
				return "";
		}

		public void RemoveConfigXmlValue(string sKey)
		{
			// Removing a key that is not present does nothing.
			if(m_ConfigXmlTable.Contains(sKey))
				m_ConfigXmlTable.Remove(sKey);
		}

		#endregion

		[Obsolete("Use the IScopeConsumer interface", false)]
		public GuidCollection ItemCollections
		{
			get
			{
				// Builds a new collection on each get, so adding to the returned object does not
				// change the item's references.
				GuidCollection guids = new GuidCollection();

				foreach(ItemReference reference in this.AppliesToCollections)
					guids.Add(reference.ChildItemGuid);

				return guids;
			}
			set
			{
				// Setting the property replaces every PolicyAppliesToCollection reference with the
				// given GUIDs, each one a DependentChild.
				this.References["PolicyAppliesToCollection"].Clear();

				foreach(Guid guid in (IEnumerable<Guid>)value)
					this.References.Add(guid, "PolicyAppliesToCollection", ItemReferenceType.DependentChild);
			}
		}

		#region Custom Properties

		public string SubnetMappingData
		{
			get
			{
				// The property reads and writes the raw XML string as it is. No check is made that
				// the value is well formed.
				return this.m_SubnetMappingData;
			}
			set
			{
				this.m_SubnetMappingData = value;
			}
		}

		#endregion

		#region Web Handling

		// Returns the URL to be used for modifying this Item
		protected override string OnGetBaseUrl(Hashtable args)
		{
			// The editing URL carries this item's GUID in the "B" format, with braces.
			return "/Brareza/NS/Admin/Configuration/cfgNSClientSettingsNew.aspx?Guid=" + this.Guid.ToString("B");
		}

		#endregion


		#region ItemManagement Overrides

		protected override void OnCreate()
		{
			try
			{
				// A new item always starts disabled, whatever the base class set. A
				// SecurityException from the base is turned into a BrireRenException with a
				// privileges message.
				base.OnCreate();
				Enabled=false;
			}
			catch(System.Security.SecurityException)
			{
				throw new BrireRenException("User does not have enough privileges to create a ClientSettings item");
			}
		}

		#endregion

		#region Hierarchy AddOns

		/*-----------------------------------------------------------------------
			HierarchyEditableProperties:
				Descriptoin: Retreives a list of editable properties used in
					hierarchy and allows the policy to add any properties it deems
					necessary.
					
				Created: 3/15/2006 10:16AM
		-------------------------------------------------------------------------*/
		public override HierarchyEditablePropertyCollection HierarchyEditableProperties
		{
			get
			{
				// Adds UseAlternateURL to the base class's list only when no entry already has
				// that name, so reading the property again does not create duplicates.
				bool exists = false;
				// Obtain existing hierarchy properties from base class
				HierarchyEditablePropertyCollection HEPCollection = base.HierarchyEditableProperties;


				// Check for Use Alternate URL existance
				foreach(HierarchyEditableProperty HEP in HEPCollection)
				{
					// Use Alternate URL
					if(HEP.Name == HEP_USEALTERNATEURL)
					{
						exists = true;
						break;
					}
				}

				// Create hierarchy properties
				HierarchyEditableProperty UserAlternateURLHEP = new HierarchyEditableProperty(typeof(ClientSettingsItem).GUID,
                    HEP_USEALTERNATEURL, "Alternate URL for accessing NS", true);

				// Add AddOn values
				if(!exists) HEPCollection.Add(UserAlternateURLHEP);

				return HEPCollection;
			}
		}
         
		/*-----------------------------------------------------------------------
			OnPreImport:
				Description: Saves the alternate URL settings before an import
					
				Created: 3/15/2006 11:26AM
		-------------------------------------------------------------------------*/
		protected override void OnPreImport(XmlNode itemNode)
		{
			// The base runs first. In the UpgradeErrorFixup scope, exactly one of the two branches
			// below saves all three alternate URL keys, so the restore in OnFromXml always finds a
			// value, even if it is null.
			base.OnPreImport(itemNode);

			// Save state of addon because it will be overwritten when the
			// import completes
			if(SerializationContext.IsScope(SerializationScope.UpgradeErrorFixup))
			{
				// The existing values are kept only when the item already exists and
				// UseAlternateURL is enabled both on this item and in the incoming XML. The
				// incoming check falls back to this item's default when the XML does not say.
				bool exists = Item.ItemExists(Guid);
				bool preserveExisting = ItemHelper.IsHierarchyEditablePropertyEnabled(this, HEP_USEALTERNATEURL) &&
					ItemHelper.IsHierarchyEditablePropertyEnabled(itemNode, HEP_USEALTERNATEURL, ItemHelper.GetHierarchyEditablePropertyDefaultValue(this, HEP_USEALTERNATEURL));

				if(preserveExisting && exists)
				{
					// Save off server values
					SerializationContext.SaveState("UseAltUrl", this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURL);
					SerializationContext.SaveState("UseAltUrlServerName", this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerName);
					SerializationContext.SaveState("UseAltUrlServerWeb", this.m_ClientSettings.m_ClientPolicy.Communications.AgentUseDifferentURLServerWeb);
				}
				else
				{
					// Nothing saved, so the imported values are kept
					SerializationContext.SaveState("UseAltUrl", null);
					SerializationContext.SaveState("UseAltUrlServerName", null);
					SerializationContext.SaveState("UseAltUrlServerWeb", null);
				}
			}
		}

		#endregion

	}
}
