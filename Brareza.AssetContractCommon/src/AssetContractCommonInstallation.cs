/*
 * Installs and uninstalls the sub-product by overriding the install and uninstall hooks of
 * SubProductInstallation, and runs database and item changes around the base calls. On install, it
 * restores rows from temp backup tables, disables DisplayAs rules, removes one data class and
 * hides another, and sets an item description. Then it runs the base install and
 * ExecuteUpgradeSQL, and finally points item icons at the product's own images. On uninstall, it
 * disables DisplayAs rules, runs the base uninstall, then writes the shared image paths back for
 * the same items. Most database steps open their own DatabaseContext, send one T-SQL batch, and
 * log rather than rethrow their errors.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.AssetContractCommon.Settings;
using Brareza.NS.DataAccessLayer;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using System.Data.SqlClient;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Type.GUID returns this fixed value, so the installer's identifier stays the same across
	/// renames and rebuilds.
	/// </summary>
	[System.Runtime.InteropServices.Guid("7565E660-144B-4e70-A076-5099A610C724")]	
	
	public class AssetContractCommonInstallation : SubProductInstallation
	{
        /// <summary>
        /// The first five steps run before base.OnInstallProduct, so they see the database as it
        /// was before the base install. OverrideIcons runs last, so its ImageUrl values are the
        /// final ones this method writes.
        /// </summary>
        protected override void OnInstallProduct(XmlNode installationNode)
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName(false).Version;
            // RestoreUserDefinedData, DisableDisplayAsRulesBeforeInstallingCMDB and
            // RemoveAssetTagDC catch and log their own errors. RemoveAssetTagDC logs only errors
            // raised inside its try block, since its item Guid is built before that block.
            // HideAddRemoveProgramDC and UpdateItemDescription have no catch, so an exception from
            // them leaves this method and skips every later step, including the base install.
            RestoreUserDefinedData();
            DisableDisplayAsRulesBeforeInstallingCMDB();
            RemoveAssetTagDC();
            HideAddRemoveProgramDC();
            UpdateItemDescription();
            base.OnInstallProduct(installationNode);
            ExecuteUpgradeSQL(installationNode);
            OverrideIcons();
        }

        /// <summary>
        /// Writes the description only into the invariant-culture row (Culture='') whose String is
        /// still empty, so an existing or customised text is kept. A second run finds String no
        /// longer empty and updates zero rows.
        /// </summary>
        private void UpdateItemDescription()
        {
            string description = "This is the base type for configuration items inheriting network attributes.";
            string itemGuid = "ECADDEC9-3178-4ffb-BEB4-D29E0767A79E";
            // {0} takes the description and {1} the item Guid through string.Format. Both values
            // are fixed literals without quote characters, so the quoted SQL literals stay intact.
            string sqlUpdateItem = "update String set String='{0}' where BaseGuid = '{1}' and StringRef='item.description' and Culture='' and String =''";

            using (DatabaseContext dc = DatabaseContext.GetContext())
            {
                EventLog.ReportVerbose("UpdateItemDescription...");
                // The context is disposed when the using block ends, and any exception from
                // ExecuteNonQuery propagates to OnInstallProduct.
                SqlCommand cmdSql = (SqlCommand)dc.CreateCommand(string.Format(sqlUpdateItem, description, itemGuid));
                cmdSql.ExecuteNonQuery();
                EventLog.ReportVerbose("Finished UpdateItemDescription...");
            }
        }

        /// <summary>
        /// Called after the base uninstall. It writes back the shared image paths for the same 22
        /// item Guids that OverrideIcons changes (letter case aside), undoing its icon overrides.
        /// </summary>
        private void RestoreIcons()
        {
            try
            {
                // All updates go to the server as one batch in a single ExecuteNonQuery. An update
                // whose Guid matches no row changes nothing and raises no error, so a missing item
                // is simply skipped.
                string singleCommand =
                    @"
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16Company.gif' where Guid = 'D2CFA253-5266-4E77-ADF4-026D997EF7A2'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Asset.gif' where Guid = '293B836A-CABA-48F9-84C0-0AF4A8B69120'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icnNetwork.gif' where Guid = '72363B04-5794-42EF-A930-17A97D695F6E'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16monitor.gif' where Guid = 'FE46D9CE-B71C-4DE4-B790-242A9EF1A5D3'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icnNetwork.gif' where Guid = '597AB6B8-1057-4A7D-B6F1-2665F07987CC'
                    update ItemPresentation set ImageUrl = '/Brareza/images/printer10.gif' where Guid = '8B829331-AB15-446B-9FBF-35DF7014B1A9'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Asset.gif' where Guid = '94A2BCC3-8F8B-499F-A135-378C00C9C533'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16asset_gen.gif' where Guid = 'B9EE0AB2-AE0E-4867-BF4C-41D4A382163B'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/user.gif' where Guid = 'FD864F19-4437-4A4F-8709-58EB5E3AE0A4'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Asset.gif' where Guid = '75A6E3CA-C227-42DA-8764-66EC92D74DD3'
                    update ItemPresentation set ImageUrl = '/Brareza/images/icnSite.gif' where Guid = '28C3406A-8476-407D-8F99-81656E8890F8'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Comp-Desktop.gif' where Guid = '2C3CB3BB-FEE9-48DF-804F-90856198B600'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Asset.gif' where Guid = '8C85CF6D-9FEA-4B2A-B11F-A7C4DF558D17'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16scanner.gif' where Guid = 'D05FE2CE-4FF2-41CF-9112-AC5FC31D41F1'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16Department.gif' where Guid = '857B18CD-2603-4AC5-B8CC-B116BAE5BBBE'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Comp-Desktop.gif' where Guid = '493435F7-3B17-4C4C-B07F-C23E7AB7781F'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icnNetwork.gif' where Guid = '088A167B-313C-4B54-9D69-C282368B93B1'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16asset_gen.gif' where Guid = 'ECADDEC9-3178-4FFB-BEB4-D29E0767A79E'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn20Asset.gif' where Guid = 'DD2CF9C3-00C8-4123-A64F-D351703745EE'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16asset_gen.gif' where Guid = '4E638FC6-0DE4-4EA1-AEB9-D5D1E14A124F'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16asset_gen.gif' where Guid = 'A095C52E-F701-4378-919F-DE5DAB95E03C'
                    update ItemPresentation set ImageUrl = '/Brareza/Images/icn16printer.gif' where Guid = '8E4F62F4-948C-4071-87A0-F39EDFFA9795'
                            ";
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    EventLog.ReportInfo("Restoring resource icons.");
                    SqlCommand cmdSql = (SqlCommand) dbContext.CreateCommand(singleCommand);
                    cmdSql.ExecuteNonQuery();
                    EventLog.ReportInfo("Finished restoring resource icons.");
                }
            }
            catch (Exception unknown)
            {
                // Only the message is logged and the exception is not rethrown, so the uninstall
                // finishes even if the icons were not restored.
                EventLog.ReportError(string.Format("Error occurred while restoring ns icons. {0}", unknown.Message));
            }
        }

        /// <summary>
        /// Points the same 22 items at images under the product's own folder. Some images are
        /// shared: asset16.png by three items, and company16.png and inventory_rule16.png by two
        /// each. RestoreIcons reverses these updates on uninstall.
        /// </summary>
        private void OverrideIcons()
        {
            EventLog.ReportInfo("OverrideIcon menthod called");
            try
            {
                string singleCommand =
                @"
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/network_resource16.png' where Guid = 'ECADDEC9-3178-4FFB-BEB4-D29E0767A79E'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/printer16.png' where Guid = '8E4F62F4-948C-4071-87A0-F39EDFFA9795'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/computer16.png' where Guid = '493435F7-3B17-4C4C-B07F-C23E7AB7781F'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/virtual_machine16.png' where Guid = '2C3CB3BB-FEE9-48DF-804F-90856198B600'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/subnet16.png' where Guid = '597AB6B8-1057-4A7D-B6F1-2665F07987CC'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/company16.png' where Guid = '28C3406A-8476-407D-8F99-81656E8890F8'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/site_service16.png' where Guid = '088A167B-313C-4B54-9D69-C282368B93B1'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/package_service16.png' where Guid = '72363B04-5794-42EF-A930-17A97D695F6E'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/package16.png' where Guid = 'DD2CF9C3-00C8-4123-A64F-D351703745EE'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/company16.png' where Guid = 'D2CFA253-5266-4E77-ADF4-026D997EF7A2'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/department16.png' where Guid = '857B18CD-2603-4AC5-B8CC-B116BAE5BBBE'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/user16.png' where Guid = 'FD864F19-4437-4A4F-8709-58EB5E3AE0A4'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/scanner16.png' where Guid = 'D05FE2CE-4FF2-41CF-9112-AC5FC31D41F1'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/monitor16.png' where Guid = 'FE46D9CE-B71C-4DE4-B790-242A9EF1A5D3'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/culture16.png' where Guid = '8C85CF6D-9FEA-4B2A-B11F-A7C4DF558D17'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/inventory_rule16.png' where Guid = '94A2BCC3-8F8B-499F-A135-378C00C9C533'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/inventory_rule16.png' where Guid = '75A6E3CA-C227-42DA-8764-66EC92D74DD3'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/command_line16.png' where Guid = '293B836A-CABA-48F9-84C0-0AF4A8B69120'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/ResourceTypes/printer_cue16.png' where Guid = '8B829331-AB15-446B-9FBF-35DF7014B1A9'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/asset16.png' where Guid = 'a095c52e-f701-4378-919f-de5dab95e03c'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/asset16.png' where Guid = 'B9EE0AB2-AE0E-4867-BF4C-41D4A382163B'
                update ItemPresentation set ImageUrl = '/Brareza/AssetContractCommon/Images/asset16.png' where Guid = '4e638fc6-0de4-4ea1-aeb9-d5d1e14a124f'
							";
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    EventLog.ReportInfo("Overriding resource icons.");
                    SqlCommand cmdSql = (SqlCommand) dbContext.CreateCommand(singleCommand);
                    cmdSql.ExecuteNonQuery();
                    EventLog.ReportInfo("Finished overriding resource icons.");
                }
            }
            catch (Exception unknown)
            {
                // Only the message is logged. A failure leaves the icons as they were, and the
                // install still completes.
                EventLog.ReportError(string.Format("Error occurred while overriding ns icons. {0}", unknown.Message));
            }
        }

        /// <summary>
        /// Rules are disabled through the settings item before the base uninstall runs. Icons are
        /// reset only after the base uninstall has finished.
        /// </summary>
        protected override void OnUninstallProduct(XmlNode installationNode)
        {
            DisableDisplayAsRulesBeforeUninstallCMDB();
            base.OnUninstallProduct(installationNode);
            RestoreIcons();
        }

        /// <summary>
        /// The data class is loaded writeable, ignoring security and bypassing the cache, so the
        /// change applies even where the calling user lacks rights. If the item is missing or is
        /// not an EditableResourceDataClass, the as-cast gives null and nothing changes. There is
        /// no catch here, so a failed Save propagates to OnInstallProduct.
        /// </summary>
        private void HideAddRemoveProgramDC()
        {
            // Hide Add / Rmv Programs data class
            EditableResourceDataClass dcAddRemovePrograms = Item.GetItem(new Guid("8dfc7d01-d2c6-4b6a-9228-27f3b5ce28eb"), ItemLoadFlags.Writeable | ItemLoadFlags.IgnoreSecurity | ItemLoadFlags.NoCache) as EditableResourceDataClass;

            if (dcAddRemovePrograms != null)
            {
                dcAddRemovePrograms.UserEditable = false;
                dcAddRemovePrograms.Save();

                EventLog.ReportInfo("Dataclass - 8dfc7d01-d2c6-4b6a-9228-27f3b5ce28eb has been set to non UserEditable");
            }
        }

        /// <summary>
        /// Runs only if the item can be loaded. For the current table and the history table alike,
        /// the batch renames the table to *_bak and copies every row into a new table under the
        /// original name. SELECT INTO copies columns and rows but not indexes or constraints. It
        /// then renames the [Asset Tag] column in the backup copy only to System Number. Each block
        /// runs only when its name exists and is a real table.
        /// </summary>
        private void RemoveAssetTagDC()
        {
            //AND delete duplicate(customized) AssetTag Data Class
            Guid agAssetTag = new Guid("CFBB6C2E-5240-4cf5-A764-868A44DF708B");
            try
            {
                IItem agAssetTagItem = Item.GetItem(agAssetTag);
                if (agAssetTagItem != null)
                {
                    // If Inv_Asset_Tag_bak already exists, sp_rename fails. The error is caught
                    // below and logged, and the data class is not deleted.
                    string sqlCommand = @"
							if ((object_id('dbo.Inv_Asset_Tag') is not null) and (objectproperty(object_id('dbo.Inv_Asset_Tag'),'ISTABLE') = 1))
							Begin
								exec sp_rename 'Inv_Asset_Tag', 'Inv_Asset_Tag_bak'
								select * into dbo.Inv_Asset_Tag from Inv_Asset_Tag_bak
								exec sp_rename 'Inv_Asset_Tag_bak.[Asset Tag]', 'System Number'
							End
							if ((object_id('dbo.InvHist_Asset_Tag') is not null) and (objectproperty(object_id('dbo.InvHist_Asset_Tag'),'ISTABLE') = 1))
							Begin 
								exec sp_rename 'InvHist_Asset_Tag', 'InvHist_Asset_Tag_bak'
								select * into dbo.InvHist_Asset_Tag from InvHist_Asset_Tag_bak
								exec sp_rename 'InvHist_Asset_Tag_bak.[Asset Tag]', 'System Number'
							End
							";
                    using (DatabaseContext dc = DatabaseContext.GetContext())
                    {
                        SqlCommand cmdSql = (SqlCommand)dc.CreateCommand(sqlCommand);
                        cmdSql.ExecuteNonQuery();
                    }
                    // The item is reloaded writeable. Deletion happens only when its table is
                    // exactly Inv_Asset_Tag, so a data class stored elsewhere under this Guid is
                    // left untouched.
                    ResourceDataClass dc1 = Item.GetItem(agAssetTag, ItemLoadFlags.Writeable) as ResourceDataClass;
                    if (dc1 != null && dc1.DataTableName == "Inv_Asset_Tag")
                    {
                        // Attributes are cleared and saved before Item.DeleteItem is called, so
                        // the delete works on an item with no attributes set.
                        dc1.ItemAttributes = ItemAttributes.None;
                        dc1.Save();
                        dc1 = null;
                        Item.DeleteItem(agAssetTag);
                        EventLog.ReportVerbose("Removed Asset Tag Data Class from AssetContractCommon.");
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportError(string.Format("Error occurred while deleting Asset Tag Data Class . {0}", ex.Message));
            }
        }

        private void RestoreUserDefinedData()
        {
            //restore user defined data from temp backup tables
            string sqlCommand =
            @"
--Restore the references between user defined resource types to their dataclasses
if exists (select 1 from sysobjects where name = 'ResourceTypeDataClass_TempBackup' and xtype = 'U')
begin
	insert into ResourceTypeDataClass
		SELECT Bak.* FROM ResourceTypeDataClass_TempBackup Bak, ResourceType RT
			where Bak.ResourceTypeGuid = RT.Guid and not exists(select * from ResourceTypeDataClass where ResourceTypeGuid = RT.Guid and ResourceDataClassGuid = Bak.ResourceDataClassGuid)

	if @@error = 0 drop table ResourceTypeDataClass_TempBackup
end

--Backup the references between user defined resource types to their associations
if exists (select 1 from sysobjects where name = 'ResourceAssociationType_TempBackup' and xtype = 'U')
begin
	insert into ResourceAssociationType
		select Bak.* from ResourceAssociationType_TempBackup Bak
			where not exists(select * from ResourceAssociationType where Guid = Bak.Guid)
	
	if @@error = 0 drop table ResourceAssociationType_TempBackup
end
";
            try
            {
                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    SqlCommand cmdSql = (SqlCommand)dbContext.CreateCommand(sqlCommand);
                    cmdSql.ExecuteNonQuery();
                    EventLog.ReportVerbose("Restore rows in ResourceTypeDataClass, ResourceAssociationType table for Asset Solution after the upgrade.");
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportError("Back up user defined resource type and association encountered an error: " + ex.Message);
            }
        }

		#region DisplayAs Rules Related

        /// <summary>
        /// Uses the item API: if the settings item is missing or is not a StringDisplayAs, nothing
        /// is done. Errors from parsing or from the database are logged, and the uninstall
        /// continues.
        /// </summary>
        private void DisableDisplayAsRulesBeforeUninstallCMDB()
        {
            //ensure that all the rules in DisplayRule item are disabled
            StringDisplayAs item = Item.GetItem(AssetContractCommonConstants.DisplayAsSettingsItemGuid) as StringDisplayAs;

            if (item == null)
            {
                return;
            }

            try
            {
                DisableDisplayAsRules(item.DisplayAsStrings);
            
                EventLog.ReportInfo("DisplayAs Settings: Disabled all enabled rules.");
            }
            catch (Exception exp)
            {
                EventLog.ReportException("DisplayAs Settings: Encountered an exception when disabling DisplayAs rules.", exp);
            }
        }

        /// <summary>
        /// Unlike the uninstall path, reads the item's State column straight from the Item table.
        /// ExecuteScalar gives null when no row matches and DBNull when State is NULL; either skips
        /// the step. Any failure is logged and the install continues.
        /// </summary>
        private void DisableDisplayAsRulesBeforeInstallingCMDB()
        {
            //ensure that all the rules in DisplayRule item are disabled

            try
            {
                using (DatabaseContext dc = DatabaseContext.GetContext())
                {
                    string itemQuery = String.Format("select State from Item where Guid = '{0}'", AssetContractCommonConstants.DisplayAsSettingsItemGuid.ToString());

                    object objSetting;
                    using (IDbCommand itemSql = dc.CreateCommand(itemQuery))
                    {
                        objSetting = itemSql.ExecuteScalar();
                    }

                    if (objSetting != null && !Convert.IsDBNull(objSetting))
                    {
                        DisableDisplayAsRules(Convert.ToString(objSetting));
                        EventLog.ReportInfo("DisplayAs Settings: Disabled all enabled rules.");
                    }
                }
            }
            catch (Exception exp)
            {
                EventLog.ReportException("DisplayAs Settings: Encountered an exception when trying to import DisplayAs rules.", exp);
            }
        }

        /// <summary>
        /// A present but empty attribute returns "", not the default, so callers must treat "" as
        /// missing themselves.
        /// </summary>
        private string getAttributeValue(XmlNode node, string attibuteName, string defaultValue)
        {
            XmlAttribute attributeValue = node.Attributes[attibuteName];
            if (attributeValue != null)
            {
                return attributeValue.Value;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Parses the rules XML and passes each enabled, complete rule to sppDisplayAsSetting with
        /// mode 2 in one batch. It then rewrites the item state with every complete rule marked
        /// enable="false". Database changes happen only when at least one rule was enabled;
        /// otherwise the stored state is left as it is. Incomplete rules are dropped from the
        /// rewritten state.
        /// </summary>
        private void DisableDisplayAsRules(string ruleSettings)
        {
            XmlDocument settingsDocument = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the stored XML.
            settingsDocument.XmlResolver = null;
            settingsDocument.LoadXml(Convert.ToString(ruleSettings));
            // The // path matches stringSetting children of displayAs at any depth. The rewritten
            // state keeps only these elements, under a fresh <item><displayAs> root.
            XmlNodeList settingNodes = settingsDocument.SelectNodes("//displayAs/stringSetting");

            StringBuilder cmdText = new StringBuilder();
            StringBuilder itemText = new StringBuilder();
            List<SqlParameter> cmdParameters = new List<SqlParameter>();

            // The trailing spaces separate consecutive exec statements once the template is
            // appended several times into one batch.
            string cmdTemplate = "exec sppDisplayAsSetting 2, @originalName{0}, @displayName{0}  ";

            foreach (XmlNode node in settingNodes)
            {
                //parse the xml
                string id = getAttributeValue(node, "id", "");
                string originalStringName = getAttributeValue(node, "originalName", "");
                string displayStringName = getAttributeValue(node, "displayName", "");
                // Boolean.Parse accepts only true or false (case-insensitive). Any other value
                // throws, which aborts the whole method before anything is written, and the
                // callers log it.
                bool isEnabled = Boolean.Parse(getAttributeValue(node, "enable", "false"));

                // A rule missing its id, originalName or displayName is neither executed nor
                // written back.
                if (id == "" || displayStringName == "" || originalStringName == "")
                {
                    continue;
                }

                if (isEnabled == true)
                {
                    // Each enabled rule adds two parameters, so Count / 2 equals the number of
                    // enabled rules already added. Example: the first gives index 0
                    // (@originalName0, @displayName0), and the second gives index 1.
                    int parameterIndex = cmdParameters.Count / 2;
                    cmdText.AppendFormat(cmdTemplate, parameterIndex);
                    cmdParameters.Add(new SqlParameter("@originalName" + parameterIndex, originalStringName));
                    cmdParameters.Add(new SqlParameter("@displayName" + parameterIndex, displayStringName));
                }
                // The parser has already unescaped the attribute values, so SecurityElement.Escape
                // re-encodes &, <, >, " and ' before they go back into XML. For example, an
                // originalName of A&B is written as A&amp;B.
                itemText.AppendFormat(@"<stringSetting id=""{0}"" originalName=""{1}"" displayName=""{2}"" enable=""false"" />",
                    System.Security.SecurityElement.Escape(id),
                    System.Security.SecurityElement.Escape(originalStringName),
                    System.Security.SecurityElement.Escape(displayStringName));
            }

            // An empty command text means no rule was enabled. In that case the method neither
            // executes the batch nor rewrites the item state.
            if (cmdText.Length > 0)
            {
                using (DatabaseContext dc = DatabaseContext.GetContext())
                {
                    using (SqlCommand cmdSql = (SqlCommand)dc.CreateCommand(cmdText.ToString()))
                    {
                        cmdSql.Parameters.AddRange(cmdParameters.ToArray());
                        cmdSql.ExecuteNonQuery();
                    }
                }

                // Runs only after the stored-procedure batch succeeds, and outside its
                // DatabaseContext. It replaces the settings item's state with the rebuilt XML, in
                // which every rule is disabled.
                DataAccessLayer<CMDBInstallationDAL>.Instance.spCMDB_SetItemState(AssetContractCommonConstants.DisplayAsSettingsItemGuid,
                    String.Format("<item><displayAs>{0}</displayAs></item>", itemText.ToString())
                );
            }
        }
        #endregion 

	}
}
