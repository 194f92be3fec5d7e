/*
 * Installs a product from an installation XML node and records which version got installed. Before
 * the base install runs, it expands aceGroup references into copies of their definitions and
 * stamps this product's Guid onto item nodes; afterwards it ensures history tables exist for the
 * product's data classes. Upgrade SQL is chosen by comparing conditions against the installed
 * version, which is read from a cached history recordset. SuperProductInstallation adds a pass
 * that checks the configured sub-product Guids against the XML, then imports, installs and strips
 * each sub-product item before the rest of the installation runs.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

using Brareza.NS.StandardItems.Product;


// Disable annoying Obsolete warnings
#pragma warning disable 0612, 0618


namespace Brareza.AssetContractCommon
{
	[Guid("8461dd92-98f0-4624-985f-e78ba2923c5a")]
	public abstract class AssetContractCommonBaseInstallation : ProductInstallation
	{
		/// <summary>
		/// Loaded on the first read of ProductVersionHistory and kept for the life of the object,
		/// so versions recorded later through RecordVersion do not appear in it.
		/// </summary>
		private TypedRecordset<DataAccessLayer.AssetVersionRow> m_productVersionHistory;
		public TypedRecordset<DataAccessLayer.AssetVersionRow> ProductVersionHistory
		{
			get
			{
				if (m_productVersionHistory == null)
				{
					m_productVersionHistory = DataAccessLayer<DataAccessLayer.ProductInstallationDAL>.Instance.spCMDB_AssetVersionGet(ProductGuid);
				}

				return m_productVersionHistory;
			}
		}

		protected override void OnInstallProduct(XmlNode installationNode)
		{
			//expands aceGroup's with their corrisponding aceGroupDefinition
			XmlNodeList groupNodes = installationNode.SelectNodes("//aceGroup");
			foreach (XmlNode groupNode in groupNodes)
			{
				XmlNode parentNode = groupNode.ParentNode;
				if (groupNode.Attributes["name"] != null)
				{
					string groupName = groupNode.Attributes["name"].Value;
					// The group definition node itself stays in the document; only clones of its
					// children are used.
					XmlNode groupDefinition = installationNode.SelectSingleNode( String.Format("//aceGroupDefinition[@name='{0}']", groupName) );
					if (groupDefinition == null)
					{
						EventLog.ReportError(String.Format("Unalble to find ace group definiation '{0}'", groupName));
						// When the definition is missing, the aceGroup element is left in place
						// unexpanded.
						continue;
					}

					//doing it this way because otherwise list count changes
					foreach (XmlNode nodeToAdd in groupDefinition.ChildNodes) parentNode.AppendChild(nodeToAdd.Clone());
					parentNode.RemoveChild(groupNode);
				}
			}

			// The order matters: groups are expanded and items stamped before the base install
			// reads the node, and history tables are ensured only after the base install has run.
			SetProductGuid(installationNode);
			base.OnInstallProduct(installationNode);
			EnsureHistoryTablesCreated();
		}

		private void SetProductGuid(XmlNode installationNode)
		{
			try
			{
				// Matches every item element with a name child anywhere in the document, including
				// items nested inside sub-product items.
				XmlNodeList itemNodes = installationNode.SelectNodes("//item[name]");
				XmlDocument doc = installationNode.OwnerDocument;

				XmlNode productGuidEl = doc.CreateElement("productGuid");
				// The "B" format wraps the Guid in braces, e.g.
				// {8461dd92-98f0-4624-985f-e78ba2923c5a}.
				productGuidEl.InnerText = this.ProductGuid.ToString("B");

				EventLog.ReportInfo(String.Format("update productGuid {0} for {1} items. ", this.ProductGuid.ToString("B"), itemNodes.Count.ToString()));

				foreach (XmlNode itemNode in itemNodes)
				{
					XmlNode productGuidValue = itemNode.SelectSingleNode("productGuid");
					// An item that already carries a productGuid element keeps its own value.
					if (productGuidValue == null)
					{
						itemNode.AppendChild(productGuidEl.Clone());
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged, so the installation carries on with the items
				// unstamped.
				EventLog.ReportException("Failed to set intallation item's productGuid.", ex);
			}
		}

		protected virtual void EnsureHistoryTablesCreated()
		{
			EventLog.ReportVerbose("Starting ensuring of history tables.");
			// If this lookup throws, the exception propagates; only failures for individual tables
			// are caught below.
			GuidCollection tableGuids = DataAccessLayer<DataAccessLayer.ProductInstallationDAL>.Instance.spCMDB_DataClassGetByProductGuid(this.ProductGuid);
			foreach (Guid tableGuid in tableGuids)
			{
				try
				{
					DataAccessLayer<DataAccessLayer.ProductInstallationDAL>.Instance.spAssetEnsureHistoryTableForTable(tableGuid);
				}
				catch (Exception e)
				{
					EventLog.ReportException(String.Format ("Failed to create history table for {0}. Ignored.", tableGuid.ToString()), e);
				}
			}

			EventLog.ReportVerbose("Competed ensuring of history tables.");
		}

		protected void ExecuteUpgradeSQL(XmlNode installationNode)
		{
			string attribCondition = "UpgradeCondition";
			string attribVersion = "UpgradeVersion";

			XmlNodeList upgradeStatements = installationNode.SelectNodes("upgrade/sql");
			Version installedVersion = InstalledVersion();
			// With no history rows the result is 0.0.0, so neither the upgrade nor the postUpgrade
			// statements run on a first install.
			if (installedVersion == new Version("0.0.0")) return;

			bool statementValid;
			foreach (XmlNode upgradeStatement in upgradeStatements)
			{
				statementValid = false;
				if (upgradeStatement.Attributes[attribCondition] != null)
				{
					string condition = upgradeStatement.Attributes[attribCondition].Value;
					// When a condition is present, the UpgradeVersion attribute must also be
					// present and parseable, or the lookup or the Version constructor throws.
					Version upgradeVersion = new Version(upgradeStatement.Attributes[attribVersion].Value);
					// Example: installed 7.1.2 with UpgradeVersion 7.1.3 runs under "<" and "<="
					// but not under "="; any other condition text leaves the statement skipped.
					switch (condition.ToLower())
					{
						case "=":
							statementValid = (installedVersion == upgradeVersion);
							break;
						case "<=":
							statementValid = (installedVersion <= upgradeVersion);
							break;
						case "<":
							statementValid = (installedVersion < upgradeVersion);
							break;
						default:
							//statement condition is invalid
							break;
					}
				}
				else
				{
					// An XmlElement's Value is null, so a sql element with no condition attribute
					// always runs.
					if (upgradeStatement.Value == null) statementValid = true;
				}

				if (statementValid)
				{
					//appy upgrade sql 
					XmlNodeList selectNodes = upgradeStatement.SelectNodes(".");
					GeneralUtilities.ExecuteSqlNodes(selectNodes);
				}
			}

			// Execute post upgrade sql
			upgradeStatements = installationNode.SelectNodes("postUpgrade/sql");
			EventLog.ReportInfo(String.Format("Executing {0} sql statements for solution post upgrade.", upgradeStatements.Count));
			// Post-upgrade statements run unconditionally once the installed version is non-zero.
			GeneralUtilities.ExecuteSqlNodes(upgradeStatements);
		}

		protected Version InstalledVersion()
		{
			Version result = new Version("0.0.0");

			if (ProductVersionHistory.Count > 0)
			{
				// Row 0 of the history supplies the version, with ServicePack as the third
				// component; e.g. 7, 1 and 2 give 7.1.2.
				string installedVersion = String.Format("{0}.{1}.{2}",
					ProductVersionHistory[0].MajorVersion,
					ProductVersionHistory[0].MinorVersion,
					ProductVersionHistory[0].ServicePack);
				result = new Version(installedVersion);
			}
			return result;
		}

		public override void InstallProduct()
		{
			base.InstallProduct();
			// The version is recorded only after the base install returns without throwing.
			RecordVersion((Product)this.Product);
		}

		private void CheckVersion(Product CurrentProduct)
		{
			Version msiVersion = new Version(CurrentProduct.MsiVersion);
			// Only major and minor are compared, and a mismatch only produces a warning.
			if (AssetContractCommonConstants.AssetContractCommonVersionMajor != msiVersion.Major || AssetContractCommonConstants.AssetContractCommonVersionMinor != msiVersion.Minor) 
				EventLog.ReportWarning(String.Format("Installing Product [{0}]: ItemVersion and MsiVersion do not match: ItemVersion [{1}.{2}] MsiVersion [{3}]", CurrentProduct.Name, AssetContractCommonConstants.AssetContractCommonVersionMajor, AssetContractCommonConstants.AssetContractCommonVersionMinor, msiVersion.ToString()));

		}
		public void RecordVersion(Product CurrentProduct)
		{
			// Parsed outside the try, so an unparseable MsiVersion throws to the caller instead of
			// being logged.
			Version installVersion = new Version(CurrentProduct.MsiVersion);
			CheckVersion(CurrentProduct);
			try
			{
				// Major, minor and build come from MsiVersion while the service pack comes from
				// the constant; e.g. "7.5.1234" records 7, 5, constant, 1234.
				DataAccessLayer<DataAccessLayer.ProductInstallationDAL>.Instance.spCMDB_RecordProductVersion(CurrentProduct.Guid, CurrentProduct.Name, installVersion.Major, installVersion.Minor, AssetContractCommonConstants.AssetContractCommonVersionServicePack, installVersion.Build);
			}
			catch (Exception ex)
			{
				EventLog.ReportException("An error occurred attempting to record the current version information.", ex);
			}
		}
	}


	/// <summary>
	/// Adds sub-product handling: the abstract SubProductGuids list must match, one for one, the
	/// item nodes flagged isSubProduct in the installation XML.
	/// </summary>
	[Guid("b4840594-8e7d-45b5-8847-aa558eef5fb9")]
	public abstract class SuperProductInstallation : AssetContractCommonBaseInstallation
	{
		/// <summary>
		/// List of guids of the sub-products this super-product contains.
		/// </summary>
		public abstract GuidCollection SubProductGuids { get; }

		/// <summary>
		/// Verifies the config has the correct sub-product guids in sync with the installation items.
		/// </summary>
		/// <seealso cref="SubProductGuids"/>
		protected override void OnMeasureInstallProduct(XmlNode installationNode)
		{
			// check that the configured subproduct guids are present as item nodes in the sub-product install items
			GetSubProductNodes(installationNode);

			// call base
			base.OnMeasureInstallProduct(installationNode);
		}

		protected override void OnInstallProduct(XmlNode installationNode)
		{
			// call install method for each subproduct
			try
			{
				EventLog.ReportInfo("Starting install of sub-products.");
				XmlNodeList subProductNodes = GetSubProductNodes(installationNode);
				EventLog.ReportInfo(String.Format("{0} sub-products found.", subProductNodes.Count));

				foreach (XmlNode subProduct in subProductNodes)
				{
					// Obtain sub-product guid and name from the single xml node:
					// <item isSubProduct="true" guid="...">
					//	   <name> ... </name> ... </item>
					string guid = subProduct.Attributes["guid"].Value;
					string name = subProduct.SelectSingleNode("name").InnerText;

					// Install the sub-product
					using (NestedProgressContext.Execute(guid, name))
					{
						OnInstallSubProduct(subProduct);
						// Removing the item keeps the base install from seeing the sub-product;
						// RemoveChild requires it to be a direct child of installationNode,
						// otherwise it throws and the catch below logs and rethrows.
						installationNode.RemoveChild(subProduct);
					}
				}
			}
			catch (Exception exception)
			{
				EventLog.ReportException("Failed to Install the sub-products.", exception);
				throw;
			}
			EventLog.ReportInfo("Completed install of sub-products.");

			// call base implementation
			base.OnInstallProduct(installationNode);
		}

		/// <summary>
		/// Retrieves the sub-product nodes and verifies that they exist within the config.
		/// </summary>
		/// <exception cref="BrireRenException">Thrown if the sub product nodes mismatch between the install items and the config.</exception>
		protected virtual XmlNodeList GetSubProductNodes(XmlNode installationNode)
		{
			// check that the configured subproduct guids are present as item nodes in the sub-product install items
			XmlNodeList subProductNodes = installationNode.SelectNodes("//item[@isSubProduct='true']");
			// Each flagged item must carry a guid attribute, or the Guid lookup below throws.
			if (SubProductGuids.Count != subProductNodes.Count) throw new BrireRenException("Mismatch between count items marked as subproducts in the config and specified in the installation items.");
			foreach (XmlNode subProduct in subProductNodes)
			{
				if (!SubProductGuids.Contains(new Guid(subProduct.Attributes["guid"].Value))) throw new BrireRenException("Mismatch between items marked as subproducts in the config and specified in the installation items.");
			}

			return subProductNodes;
		}

		protected virtual void OnInstallSubProduct(XmlNode subProduct)
		{
			if (subProduct.Name != "item") throw new BrireRenException("Sub-product node must be an item node.");
			string name = subProduct.SelectSingleNode("name").InnerText;

			EventLog.ReportInfo(String.Format("Starting install of sub-product '{0}'", name));
			// If the imported item is not an IProductInstallation, the cast gives null and the
			// next call throws.
			IProductInstallation installation = Item.ImportItem(subProduct) as IProductInstallation;
			installation.InstallProduct();
			EventLog.ReportInfo(String.Format("Completed install of sub-product '{0}'", name));
		}

		protected override void OnUninstallProduct(XmlNode installationNode)
		{
			try
			{
				EventLog.ReportInfo(String.Format("Starting uninstall of {0} sub-products.", SubProductGuids.Count));
				// Uninstall walks the configured Guids rather than the XML; the first failure
				// stops the loop and is rethrown before the base uninstall runs.
				foreach (Guid guid in SubProductGuids)
				{
					OnUninstallSubProduct(guid);
				}
			}
			catch (Exception exception)
			{
				EventLog.ReportException("Failed to uninstall the sub-products.", exception);
				throw;
			}
			EventLog.ReportInfo("Completed uninstall of sub-products.");

			base.OnUninstallProduct(installationNode);
		}

		protected virtual void OnUninstallSubProduct(Guid subProductGuid)
		{
			// get the item and cast to product installation
			IProductInstallation installer = Brareza.NS.ItemManagement.Item.GetItem(subProductGuid) as IProductInstallation;

			// call uninstall
			EventLog.ReportInfo(String.Format("Starting unininstall of sub-product '{0}'", installer.Name));
			installer.UninstallProduct();
			EventLog.ReportInfo(String.Format("Completed uninstall of sub-product '{0}'", installer.Name));
		}
	}
}
