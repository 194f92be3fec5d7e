/*
 * Installs and uninstalls report metadata from installation XML, in three kinds: key types,
 * categories and meta objects. Each method walks its node list, builds one object per node with
 * that type's FromXml and passes any non-null result to MetadataManager.Save (configure) or
 * MetadataManager.Delete (unconfigure). Every node is handled inside its own DatabaseContext and
 * its own try block, so one bad node is logged to EventLog and the loop moves on to the next. The
 * methods share no state, and none of them calls another.
 */
using System;
using System.Xml;
using Brareza.NS.Installation;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Saves and deletes report metadata described in installation xml.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetadataHelper
	{
		#region Configure
		/// <summary>
		/// Saves one MetaObjectKeyType per node in keyTypes.
		/// </summary>
		public static void ConfigureKeyTypes(XmlNodeList keyTypes)
		{
			// Reassigned from FromXml for every node before it is used, so an object built from an
			// earlier node never reaches Save.
			MetaObjectKeyType objKeyType = null;
			try
			{
				// An empty list skips the loop, so nothing is saved and nothing is logged.
				foreach(XmlNode keyTypeNode in keyTypes)
				{
					// A failure in the context, FromXml or Save for one node is logged here, and
					// the loop goes on with the next node.
					try
					{
						// The using block disposes the context when the node's work ends,
						// including when Save throws.
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objKeyType = MetaObjectKeyType.FromXml(keyTypeNode);

							// A null from FromXml skips the node without any log entry.
							if(objKeyType != null)
							{
								MetadataManager.Save(objKeyType);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to configure metadata. Rolling back metadata object. Exception: " + e.Message,
							"Metadata::InstallHandler::Configure");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				// Only exceptions raised outside the per-node handler land here, such as those
				// from enumerating the list or from the inner ReportError call.
				EventLog.ReportError("Failed to configure metadata keytype. Exception: " + ex.Message,
					"MetadataHelper::ConfigureKeyTypes");
			}
		}

		/// <summary>
		/// Same per-node pattern as ConfigureKeyTypes, applied to MetaObjectCategory.
		/// </summary>
		public static void ConfigureCategories(XmlNodeList categories)
		{
			MetaObjectCategory objCategory = null;
			try
			{
				foreach(XmlNode categoryNode in categories)
				{
					try
					{
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objCategory = MetaObjectCategory.FromXml(categoryNode);

							if(objCategory != null)
							{
								MetadataManager.Save(objCategory);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to configure metadata. Rolling back metadata object. Exception: " + e.Message,
							"Metadata::InstallHandler::Configure");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Failed to configure metadata category. Exception: " + ex.Message, "MetadataHelper::ConfigureCategories");
			}
		}
		
		/// <summary>
		/// Same per-node pattern, applied to MetaObject.
		/// </summary>
		public static void ConfigureObjects(XmlNodeList objects)
		{
			MetaObject objMetaObject = null;
			try
			{
				foreach(XmlNode metaObjectNode in objects)
				{
					try
					{
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objMetaObject = MetaObject.FromXml(metaObjectNode);

							if(objMetaObject != null)
							{
								MetadataManager.Save(objMetaObject);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to configure metadata. Rolling back metadata object. Exception: " + e.Message,
													"Metadata::InstallHandler::Configure");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Failed to configure metadata object. Exception: " + ex.Message, "MetadataHelper::ConfigureObjects");
			}
		}
		#endregion
		#region Unconfigure
		/// <summary>
		/// Deletes key types, using objects built by the same FromXml as ConfigureKeyTypes, so one
		/// installation XML can drive both install and removal.
		/// </summary>
		public static void UnconfigureKeyTypes(XmlNodeList keyTypes)
		{
			MetaObjectKeyType objKeyType = null;
			try
			{
				foreach(XmlNode keyTypeNode in keyTypes)
				{
					try
					{
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objKeyType = MetaObjectKeyType.FromXml(keyTypeNode);

							if(objKeyType != null)
							{
								// The object passed here is rebuilt from XML, not loaded from the
								// store.
								MetadataManager.Delete(objKeyType);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to unconfigure metadata category. Rolling back metadata keytype. Exception: " + e.Message,
										"MetadataHelper::UnconfigureKeyTypes");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Failed to unconfigure metadata keytype. Exception: " + ex.Message,
					"MetadataHelper::UnconfigureKeyTypes");
			}
		}

		/// <summary>
		/// Deletes categories with the same per-node handling as UnconfigureKeyTypes.
		/// </summary>
		public static void UnconfigureCategories(XmlNodeList categories)
		{
			MetaObjectCategory objCategory = null;
			try
			{
				foreach(XmlNode categoryNode in categories)
				{
					try
					{
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objCategory = MetaObjectCategory.FromXml(categoryNode);

							if(objCategory != null)
							{
								MetadataManager.Delete(objCategory);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to unconfigure metadata. Rolling back metadata category. Exception: " + e.Message,
										"MetadataHelper::UnconfigureCategories");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Failed to unconfigure metadata category. Exception: " + ex.Message, "MetadataHelper::UnconfigureCategories");
			}
		}
		
		/// <summary>
		/// Deletes meta objects with the same per-node handling as UnconfigureKeyTypes.
		/// </summary>
		public static void UnconfigureObjects(XmlNodeList objects)
		{
			MetaObject objMetaObject = null;
			try
			{
				foreach(XmlNode metaObjectNode in objects)
				{
					try
					{
						using(DatabaseContext cntx = DatabaseContext.GetContext())
						{
							objMetaObject = MetaObject.FromXml(metaObjectNode);

							if(objMetaObject != null)
							{
								MetadataManager.Delete(objMetaObject);
							}
						}
					}
					catch (Exception e)
					{
						EventLog.ReportError("Failed to unconfigure metadata object. Rolling back metadata object. Exception: " + e.Message,
										"MetadataHelper::UnconfigureObjects");
					}
				}//End of foreach
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Failed to unconfigure metadata object. Exception: " + ex.Message, "MetadataHelper::UnconfigureObjects");
			}
		}
		#endregion
	}
}
