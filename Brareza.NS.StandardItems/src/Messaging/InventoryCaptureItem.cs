/*
 * Imports an inventory message into the database; the message is XML text or a path to an XML
 * file. OnMessage and OnFHMessage both go through OnMessageInternal. It retries OnMessage_Impl
 * when a data class fails schema validation, recording the class so the retry forces its
 * validation. OnMessage_Impl walks the XML forward once with SeekInXmlReader, sharing one stack of
 * open elements. It finds the resources, references, associations and data class sections in order
 * and hands each to the matching importer; old-style messages go to ProcessLegacyXML instead.
 * Security resources are rejected unless the import runs through ProcessSecurityMessage.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Serialization;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Security;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems.Messaging
{
	#region InventoryCaptureItem
	[Guid("7C32A539-D757-45f1-ACAD-6BF9578D7CF5")]
	public class InventoryCaptureItem : MessagingItem, ILegacyItemConversion, IItem, IItemMessagingFileHandle
	{
		/// <summary>
		/// Data class guids that have already failed schema validation once for this instance; the
		/// value is only a marker, and only presence counts.
		/// </summary>
		private Hashtable m_invalidClasses = new Hashtable();

		/// <summary>
		/// Reads forward to the first element that matches one of the conditions and returns that
		/// condition's index, or -1 at end of input. A condition is an element path: its last entry
		/// is the element name, and its earlier entries must equal the innermost open elements in
		/// parseStack. For {"message","from","resource"}, the reader must be on a resource element
		/// with the stack ending in message, from. The matched element stays the current node and
		/// is not pushed, so the caller can hand the reader to an importer.
		/// </summary>
		static int SeekInXmlReader(XmlReader reader, string[][] conditions, ArrayList parseStack)
		{
			Debug.Assert(reader != null);
			if (reader == null) throw new ArgumentNullException("reader");
			Debug.Assert(conditions != null);
			if (conditions == null) throw new ArgumentNullException("conditions");
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:

						for (int conditionCounter = 0; conditionCounter < conditions.Length; conditionCounter++)
						{
							string[] condition = conditions[conditionCounter];
							if (reader.Name == condition[condition.Length - 1])
							{
								int conditionLen = condition.Length;
								bool isMatched = true;
								if (conditionLen > 1)
								{
									// A path of n names needs at least n-1 open elements; with
									// fewer it cannot match.
									if (parseStack.Count >= conditionLen - 1)
									{
										// Condition has more than one item
										for (int parseStackCounter = 1; parseStackCounter < conditionLen; parseStackCounter++)
										{
											// Walks backwards: condition[len-2] against the top of
											// the stack, condition[len-3] against the entry below
											// it, and so on.
											if (condition[conditionLen - parseStackCounter - 1] !=
												(string) parseStack[parseStack.Count - parseStackCounter])
											{
												isMatched = false;
												break;
											}
										}
									}
									else
									{
										isMatched = false;
									}
								}
								if (isMatched)
									return conditionCounter;
							}
						}

						// Empty elements produce no EndElement, so pushing them would leave the
						// stack unbalanced.
						if (!reader.IsEmptyElement)
							parseStack.Add(reader.Name);
						break;

					case XmlNodeType.EndElement:
						// Pops the name pushed by the matching start tag.
						parseStack.RemoveAt(parseStack.Count - 1);
						break;

					default:
						continue;
				}
			}
			return -1;

		}

		/// <summary>
		/// Uses a fresh instance, so no recorded invalid classes carry over from earlier calls.
		/// </summary>
		public static void ProcessMessage(string message)
		{
			InventoryCaptureItem iiItem = new InventoryCaptureItem();
			iiItem.OnMessage(message);
		}

		public override void OnMessage(string message)
		{
			OnMessageInternal(message, false);
		}

		private void OnMessageInternal(string message, bool useFilename)
		{
			using (BulkActionContext.Start("CreateResources"))
			{
				// Repeats until processing completes. Each new data class that fails schema
				// validation earns one retry. A class that fails again is rethrown, and so is any
				// such failure when the configuration always updates the inventory schema.
				bool shouldRetry = true;
				while (shouldRetry)
				{
					try
					{
						Guid nsContextDataCollectionGuid = new Guid("0baba5a1-b08e-4f76-8dfd-a541c7bf8f62");
						// Messages for this one item are parsed under the inventory forwarding
						// serialization scope; all others are parsed normally.
						if (Guid == nsContextDataCollectionGuid)
						{
							OnMessage_InventoryForwarding(message, useFilename);
						}
						else
						{
							OnMessage_Impl(message, useFilename);
						}
						shouldRetry = false;
					}
					catch (InvalidDataClassSchemaException idcse)
					{
						if (m_invalidClasses[idcse.DataClassGuid] == null && !Brareza.NS.Configuration.Core.AlwaysUpdateInventorySchema)
						{
							m_invalidClasses[idcse.DataClassGuid] = "";
						}
						else
						{
							throw;
						}
					}
				}
			}
		}

		private void OnMessage_InventoryForwarding(string message, bool useFilename)
		{
			using (SerializationContext.SetContext(SerializationScope.InventoryForwarding))
			{
				OnMessage_Impl(message, useFilename);
			}
		}		

		public virtual void OnFHMessage(string path)
		{
			OnMessageInternal(path, true);
		}

		public void ProcessSecurityMessage(string path)
		{
			// The privilege check comes before the flag is set, so a caller without the privilege
			// never gets a run that allows security resources.
			SecurityCache.PrivilegeCheck(SecurityPrivilegeConstant.ChangeSecurity);
			try
			{
				_allowSecurityResourceImport = true;
				OnFHMessage(path);
			}
			finally
			{
				// Resetting in finally keeps the flag from outliving this call, even when
				// processing throws.
				_allowSecurityResourceImport = false;
			}
		}

		public void OnFHMessageToDisabledItem(string path)
		{
			string message;
			using (StreamReader reader = new StreamReader(path))
			{
				message = reader.ReadToEnd();
			}
			OnMessageToDisabledItem(message);
		}

		public virtual bool FHEnabled
		{
			get
			{
				// Only an exact InventoryCaptureItem reports file handling as enabled; subclasses
				// get false unless they override this.
				return GetType() == typeof(InventoryCaptureItem);
			}
		}

		private void OnMessage_Impl(string message, bool useFilename)
		{
			using (DatabaseContext.GetContext())
			{
				Debug.Assert(message != null);
				if (message == null) throw new ArgumentNullException("message");

				// Set only when the message is a file path; closed in the outer finally.
				StreamReader reader = null;

				try
				{
					//Some initial XML content is required in order to read the XML structure.
					ArrayList parseStack = new ArrayList();
					XmlTextReader nseFileReader;

					if (useFilename)
					{
						reader = new StreamReader(message);
						nseFileReader = new XmlTextReader(reader);
					}
					else
					{
						nseFileReader = new XmlTextReader(new StringReader(message));
					}
					// With no resolver, the reader does not fetch external resources such as DTDs
					// that the message refers to.
					nseFileReader.XmlResolver = null;

					string[] resourceMessagingParseConditions = new string[] { "message", "from", "resource" };
					string[] resourceUpdateParseConditions = new string[] { "message", "body", "inventory", "resources" };
					string[] legacyResourceUpdateParseConditions = new string[] { "XmlInventory", };
					string[] legacyResourceUpdateParseConditions2 = new string[] { "XmlData", "WbemEventObject", "body" };

					string[][] parseConditions = new string[][]
						{
							resourceMessagingParseConditions, 
							resourceUpdateParseConditions,
							legacyResourceUpdateParseConditions,
							legacyResourceUpdateParseConditions2
						};
					ResourceImporter resourceImporter = null;
					MessagingResource resource = null;

					// The first seek picks the message form. Case 0 is a single sending resource
					// and case 1 a list of resources. Cases 2 and 3 are the legacy layouts, which
					// ProcessLegacyXML reprocesses from the start of the message.
					switch (SeekInXmlReader(nseFileReader, parseConditions, parseStack))
					{
						case 0:
							resource = new MessagingResource();
							resource.FromXml(nseFileReader);
							CheckSecurityResources(resource);
							resource.Save();
							OnLicenseCheck(resource.Guid);
							break;
						case 1:
							resourceImporter = new ResourceImporter();
							resourceImporter.LoadResources(nseFileReader);
							CheckSecurityResources(resourceImporter);
							break;
						case 2:
						case 3:		//This is the old style inventory message.
							ProcessLegacyXML(message, useFilename);
							return;
						default:
							throw new BrireRenException("failed to process message invalid xml - expecting message/from/resource or message/body/inventory/resources or XmlInventory");
					}

					string[] parseReferencesConditions = new string[] { "message", "body", "inventory", "references" };
					string[] parseAssociationsConditions = new string[] { "message", "body", "inventory", "resourceAssociations" };
					string[] parseClassesConditions = new string[] { "message", "body", "inventory", "dataClass" };
					string[] parseOldClassesConditions = new string[] { "message", "body", "inventory", "inventoryClass" };
					string[] parseLegacyClassesConditions = new string[] { "message", "body", "inventory", "legacyInventory" };

					parseConditions = new string[][] 
					{
						parseReferencesConditions,
						parseAssociationsConditions,
						parseClassesConditions,
						parseOldClassesConditions,
						resourceUpdateParseConditions,
						parseLegacyClassesConditions
					};

					// Sections are sought in document order. The stack carried over from the first
					// seek keeps the full paths matching.
					int seekResult = SeekInXmlReader(nseFileReader,
						parseConditions,
						parseStack);
					bool isReferencesSeekSuccessful = false;
					switch (seekResult)
					{
						case 0:	// References
							isReferencesSeekSuccessful = true;
							break;
						// The next condition list drops references, so indexes 1 to 5 shift down
						// by one to keep their meaning. For example, a dataClass found here
						// returns 2 and becomes 1, the dataClass index in that list; -1 stays -1.
						case 1: case 2: case 3: case 4: case 5:
							seekResult--;
							break;
					}


					if (isReferencesSeekSuccessful)
					{
						if (resourceImporter == null)
							resourceImporter = new ResourceImporter();
						resourceImporter.LoadResourceRefs(nseFileReader);
						CheckSecurityResources(resourceImporter);
					}

					// License checks cover every resource the importer has mapped, whether it came
					// from the resources section or the references section.
					if (resourceImporter != null)
					{
						foreach (Guid guid in resourceImporter.ResourceRefToGuidHash.Values)
						{
							OnLicenseCheck(guid);
						}
					}

					// If references were found, the reader has moved past them, so associations
					// are sought afresh; otherwise the shifted earlier result is reused.
					if (isReferencesSeekSuccessful)
					{
						parseConditions = new string[][] 
						{
							parseAssociationsConditions,
							parseClassesConditions,
							parseOldClassesConditions,
							resourceUpdateParseConditions,
							parseLegacyClassesConditions
						};
						seekResult = SeekInXmlReader(nseFileReader,	parseConditions, parseStack);
					}


					bool isAssociationSeekSuccessful = false;
					switch (seekResult)
					{
						case 0:	// Associations
							isAssociationSeekSuccessful = true;
							break;
						// The same shift again: the final list drops associations, so dataClass
						// goes from 1 to 0.
						case 1: case 2: case 3: case 4:
							seekResult--;
							break;
					}

					if (isAssociationSeekSuccessful)
					{
						ResourceAssociationImporter resourceAssociationImporter =
							new ResourceAssociationImporter();

						if (resourceImporter != null)
							resourceAssociationImporter.ResourceImporter = resourceImporter;

						switch (nseFileReader.NodeType)
						{
							case XmlNodeType.Element:
								switch (nseFileReader.Name)
								{
									case "resourceAssociations":
										resourceAssociationImporter.LoadResourceAssociations(nseFileReader);
										break;
								}
								break;
						}

					}

					parseConditions = new string[][] 
					{
						parseClassesConditions,
						parseOldClassesConditions,
						resourceUpdateParseConditions,
						parseLegacyClassesConditions
					};
					// Without associations, seekResult already indexes this list through the
					// earlier shifts.
					if (isAssociationSeekSuccessful)
						seekResult = SeekInXmlReader(nseFileReader, parseConditions, parseStack);
					

					switch (seekResult)
					{
						case 0:	// Classes
						case 1:	// Old Classes
						case 3:
							break;
						case 2:	// ResourceUpdates
							// When running a QC that resulted from a package delivery, we would
							// get the "schema_error..." item attribute of resources. We need to
							// call LoadResourceAssociations first to get that information, before
							// calling LoadResources
							if (resourceImporter == null)
							{
								// Creates an importer only when none exists yet; otherwise the
								// resources are loaded into the existing one.
								resourceImporter = new ResourceImporter();
							}
							resourceImporter.LoadResources(nseFileReader);
							CheckSecurityResources(resourceImporter);

							break;
						default:
							// When associations were loaded and no further section follows, the
							// message is finished. Without them, an empty result falls through to
							// the check that some resource was read.
							if (isAssociationSeekSuccessful)
								return;
							break;
					}

					if (resourceImporter == null && resource == null)
					{
						throw new BrireRenException("failed to process message invalid xml - missing from resource or resources!");
					}

					bool retryNotification = true;
					DataClassImporter dataClassImporter = new DataClassImporter();
					try
					{
						// Classes recorded by an earlier failed attempt are forced through schema
						// validation on this retry.
						foreach (Guid guid in m_invalidClasses.Keys)
						{
							dataClassImporter.ForceSchemaValidation(guid);
						}
						if (resourceImporter != null)
							dataClassImporter.ResourceImporter = resourceImporter;

						bool readSubSuccessful = true;
						while (readSubSuccessful)
						{
							// The reader already sits on the element found by the last seek, so
							// the first pass inspects that node without reading; later passes
							// advance until the input ends.
							if (!retryNotification)
								readSubSuccessful = nseFileReader.Read();
							else
								retryNotification = false;

							//loop through old classes definitions
							switch (nseFileReader.NodeType)
							{
								case XmlNodeType.Element:
									if (nseFileReader.Name == "inventoryClass" || nseFileReader.Name == "dataClass")
									{
										if (resourceImporter == null)
											dataClassImporter.LoadInventory(resource.Guid, nseFileReader);
										else
											dataClassImporter.LoadInventory(nseFileReader);
									}
									else if (nseFileReader.Name == "legacyInventory")
									{
										// Look for CDATA node
										string cdataString = null;
										while (readSubSuccessful = nseFileReader.Read())
										{
											if (nseFileReader.NodeType == XmlNodeType.CDATA)
												cdataString = nseFileReader.Value;

											// The end tag of legacyInventory has the same name, so
											// this stops the scan once its content, including any
											// CDATA, has been read.
											if (nseFileReader.Name == "legacyInventory")	//If we're at the end of the node, exit
												break;
										}
										string convertedString = LegacyInventoryProcessor.ConvertOldStyleInventoryToNew(cdataString);
										// The converted text can hold several dataClass elements,
										// so it is wrapped in one root element to form a readable
										// document.
										XmlTextReader tempNseReader = new XmlTextReader("<xml>" + convertedString + "</xml>", XmlNodeType.Document, null);
										tempNseReader.XmlResolver = null;
										while (tempNseReader.Read())
										{
											if (tempNseReader.NodeType == XmlNodeType.Element && tempNseReader.Name == "dataClass")
											{
												if (resourceImporter == null)
													dataClassImporter.LoadInventory(resource.Guid, tempNseReader);
												else
													dataClassImporter.LoadInventory(tempNseReader);
											}
										}
									}
									break;
							}
						}
					}
					finally
					{
						if (dataClassImporter != null)
							dataClassImporter.Dispose();
					}
				}
				catch (Exception ex)
				{
					// Every failure is logged before it leaves, so each failed attempt under the
					// retry loop leaves its own log entry.
					Brareza.NS.Logging.EventLog.ReportException("Failed to process NSE : ", ex);

					if (ex is BrireRenException)
					{
						// Exceptions of this type pass through unchanged; only other types reach
						// the wrapping below.
						throw;
					}
					else
					{
						// Non-BrireRen exceptions are wrapped so that callers only see BrireRenException.
						BrireRenException brireRenException = new BrireRenException(
							"Failed to process NSE " + ex.ToString() + " " + ex.StackTrace, ex);

						throw brireRenException;
					}
				}
				finally
				{
					// Cleanup
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
		}

		/// <summary>
		/// Checks for any legacy XML messages and responds appropriately
		/// </summary>
		private bool ProcessLegacyXML(string message, bool useFileName)
		{
			string legacyNSEContents;
			string resources;
			string associations;
			// The profiler covers only reading and converting the legacy text; it is disposed
			// before the import starts.
			CodeProfiler codeProfiler = CodeProfiler.StartProfilingNamedSubOperation("DataLoader", "ProcessLegacyXML", true);
			try
			{
				if (useFileName)
				{
					using (StreamReader reader = new StreamReader(message))
					{
						legacyNSEContents = reader.ReadToEnd();
					}
				}
				else
				{
					legacyNSEContents = message;
				}
				// Splits the legacy message into resource XML and data class XML, which are
				// imported separately below.
				LegacyInventoryProcessor.ConvertLegacyInventoryXml(legacyNSEContents, out resources, out associations);
			}
			finally
			{
				if (codeProfiler != null)
					codeProfiler.Dispose();
			}
			// Drops the reference to the full message text so it is not held for the rest of the
			// import.
			legacyNSEContents = null;
			//First make sure the resources are current/imported to the database.
			ResourceImporter resourceImporter = new ResourceImporter();
			// The converted resources have no common root, so they are wrapped in a single
			// resources element before loading.
			resourceImporter.LoadResources(string.Format("<{0}>{1}</{0}>", "resources", resources));
			CheckSecurityResources(resourceImporter);
			foreach (Guid guid in resourceImporter.ResourceRefToGuidHash.Values)
			{
				OnLicenseCheck(guid);
			}
		    DataClassImporter dataClassImporter = new DataClassImporter();
			try
            {
                // Gives the data class importer the resources just loaded, as OnMessage_Impl does
                // on its importer path.
                dataClassImporter.ResourceImporter = resourceImporter;
              
                // Parse the message parts into XML nodes
                XmlTextReader nseFileReader = new XmlTextReader("<xml>" + associations + "</xml>", XmlNodeType.Document, null);
                nseFileReader.XmlResolver = null;

                // Load the hardware inventory from the remaining XML nodes
                while (nseFileReader.Read())
                {
                    if (nseFileReader.NodeType == XmlNodeType.Element && nseFileReader.Name == "dataClass")
                        dataClassImporter.LoadInventory(nseFileReader);
                }

            }
            finally
            {
                if (dataClassImporter != null)
                    dataClassImporter.Dispose();
            }			
            // Always returns true; failures surface as exceptions.
            return true;
		}

		protected override void OnClientMessage(Brareza.NS.ClientMessaging.ClientMessage message)
		{
			throw new BrireRenException("Not Implemented!");
		}

		/// <summary>
		/// Rejects the import when any loaded resource has a type listed in the security resource
		/// type cache, and names that type in the error.
		/// </summary>
		private void CheckSecurityResources(ResourceImporter resourceImporter)
		{
			if (_allowSecurityResourceImport)
				return;

			foreach (Guid resourceTypeGuid in resourceImporter.ResourceGuidToResourceTypeGuid.Values)
			{
				if (SecurityResourceTypeCache.SecurityResourceTypes.ContainsKey(resourceTypeGuid))
					throw new BrireRenSecurityException(
						string.Format("NSE contains security resource of '{0}' type. Security resources are not allowed in NSE.",
						SecurityResourceTypeCache.SecurityResourceTypes[resourceTypeGuid]));
			}
		}

		/// <summary>
		/// The same check, applied to the single sending resource.
		/// </summary>
		private void CheckSecurityResources(MessagingResource resource)
		{
			if (_allowSecurityResourceImport)
				return;

			if (SecurityResourceTypeCache.SecurityResourceTypes.ContainsKey(resource.ResourceTypeGuid))
				throw new BrireRenSecurityException(
					string.Format("NSE contains security resource of '{0}' type. Security resources are not allowed in NSE.",
					SecurityResourceTypeCache.SecurityResourceTypes[resource.ResourceTypeGuid]));
		}

		/// <summary>
		/// True only for the duration of ProcessSecurityMessage.
		/// </summary>
		private bool _allowSecurityResourceImport = false;
	}
	#endregion
}
