/*
 * Installs, upgrades and uninstalls a product from an XML description that is kept as raw XML
 * strings and replayed against the item, security, console, messaging and database helpers.
 * OnFromXml and OnPreImport capture the productInstallation and productConfiguration fragments,
 * and OnFromXml also reads the dependency table and the rollout-policy Guid list. InstallProduct
 * later parses those fragments and first runs the OnMeasure methods, so the nested progress
 * context knows every step's estimate. It then runs the matching OnInstall methods inside one
 * database transaction and installs the default configuration in a second transaction. A registry
 * subkey per installation under LocalMachine records name, MSI code, uninstall arguments, created
 * date and dependencies; the static members read it back to list, order and uninstall
 * installations. A worker thread copies nested progress into the legacy progress context as small
 * XML status messages.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using Microsoft.Win32;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.Installation.Bulk.Installers.Core;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Performance;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Serialization;
using Brareza.NS.Settings;
using Brareza.NS.Security;
using Brareza.NS.Security.AccountManagement;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.NS.StandardItems.Product.DataAccessLayer;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.StandardItems.Product
{
	/// <summary>
	/// Product installation item whose imported XML fragments and dependency table drive the
	/// virtual install and uninstall pipelines. Subclasses extend them by overriding the On...
	/// hooks, which the non-virtual step methods call at fixed points. The fixed Guid attribute
	/// gives the type a constant COM identity.
	/// </summary>
	[
	System.Runtime.InteropServices.Guid("AF33BF53-F9D3-4e82-9957-6B1E5DF8E71D"),
	]
	public class ProductInstallation : ManagementItem, IProductInstallation
	{
		/// <summary>
		/// Created lazily by ResMgr and excluded from binary serialization, so a deserialized
		/// instance starts with null here and builds a new manager on first use.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		/// <summary>
		/// Cache for InstallationDirectory; null means the lookup has not run yet, or that it
		/// returned null and will run again.
		/// </summary>
		private string	m_strInstallationDirectory = null;
		/// <summary>
		/// Read from msiProductCode in OnFromXml, falling back to the item Guid. Used for the MSI
		/// version lookup, the '/x {code} /qb' uninstall arguments, the installation directory and
		/// RegisterMsiVersion.
		/// </summary>
		private Guid	m_msiProductCode			= Guid.Empty;

		/// <summary>
		/// Maps requiredProductGuid attribute text to productName, as built by
		/// RetrieveDependentProduct. Keys are the raw attribute strings, so one Guid written in two
		/// text forms gives two entries.
		/// </summary>
		private Hashtable m_requiredProductInstallations = new Hashtable();

		/// <summary>
		/// Passed to AddDefaultProductGuidToItems and InstallClassNodes; OnFromXml sets it from
		/// defaultInstallationProductGuid, or from ProductGuid when that element is absent.
		/// </summary>
		private Guid	m_defaultInsallationProductGuid = Guid.Empty;

		/// <summary>
		/// OuterXml of the productInstallation element, written back verbatim by OnToXml and
		/// reparsed by each install or uninstall. Install and uninstall need it non-empty, because
		/// XmlDocument.LoadXml throws on an empty string.
		/// </summary>
		protected string m_strInstallation = string.Empty;
		/// <summary>
		/// OuterXml of the productConfiguration element. When it is empty, InstallProduct skips
		/// measuring and installing the default configuration.
		/// </summary>
		protected string m_strConfiguration = string.Empty;
		/// <summary>
		/// Parsed copy of m_strConfiguration. InstallProduct builds it before measuring and clears
		/// it after the configuration install, and the configuration methods rebuild it when it is
		/// null.
		/// </summary>
		private XmlDocument m_xmlConfiguration = null;
		
		/// <summary>
		/// Starts as an empty array, so OldRolloutPoliciesToKeepGuids has an array to return before
		/// any import.
		/// </summary>
		private Guid[]	m_aguidOldRolloutPoliciesToKeep = new Guid[0];

		/// <summary>
		/// Compiled once and evaluated relative to a navigator on the productInstallation element,
		/// selecting the text of every guid under oldRolloutPoliciesToKeep.
		/// </summary>
		private static readonly XPathExpression XE_OLD_ROLLOUT_POLICIES_TOKEEP = XPathExpression.Compile("oldRolloutPoliciesToKeep/guid/text()");

		// A flag to determine setting of the connection string
		private bool resetConnectionSettingsPerSqlImport = false;

		/***************************************************************************/
		/***************************************************************************/
		public ProductInstallation()
		{
			// Flags the item as a product at construction. OnCreate adds the same flag after base
			// creation as well.
			ItemAttributes |= ItemAttributes.Product;
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		[Obsolete("Override the OnMeasureX methods instead.")]
		public virtual int TotalInstallProductStages { get { return 0; } }
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		[Obsolete("Override the OnMeasureX methods instead.")]
		public virtual int TotalInstallDefaultProductConfigurationStages { get { return 0; } }
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		private void StartProgressWatcherThread()
		{
			// Starts a worker that mirrors the top nested progress context into the legacy
			// ProgressContext. Both contexts are fetched here, on the calling thread, and handed
			// to the worker as arguments.
			System.Threading.ThreadStart dlgThreadStart;
			System.Threading.Thread threadInstance;

			//try to time out quickly.
			ProgressContext legacyContext;
			// If no legacy context can be obtained, the method returns without a thread and the
			// install simply runs without legacy status updates.
			try
			{
				legacyContext = ProgressContext.GetContext();
			}
			catch
			{				
				return;
			}

			// The worker loop ends when this context reports Completed.
			NestedProgressContext nestedContext = NestedProgressContext.TopContext;
			
			// Exceptions are caught inside the thread body and sent to the event log, because an
			// exception escaping a worker thread's start method ends the process.
			dlgThreadStart = delegate()
				{
					try
					{
						ProgressWatchingThread( nestedContext, legacyContext );
					}
					catch( Exception ex )
					{
						EventLog.ReportException( "Unexpected exception in ProgressWatchingThread.", ex );
					}
				};

			// Default Thread settings make this a foreground thread, so it keeps running until the
			// watched context completes.
			threadInstance = new System.Threading.Thread( dlgThreadStart );
			threadInstance.Start();
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		private void ProgressWatchingThread( NestedProgressContext context, ProgressContext legacyContext )
		{
			// Remembers the last published pair. The -1 start lets the first poll with a task
			// publish unless it reports exactly -1 percent with an empty task.
			int lastPercentComplete = -1;
			string lastCurrentTask = "";
			
			// Polls every 500 ms. Completed is checked again under SyncRoot, so a context that
			// finishes during the sleep is not read.
			while ( !context.Completed )
			{
				System.Threading.Thread.Sleep( 500 );
								
				string[] currentMessages;
				int percentComplete;
				
				// Task list and percentage are copied together under the context lock so they
				// belong to the same moment. XML building and publishing happen after the lock is
				// released.
				lock ( context.SyncRoot )
				{
					if ( context.Completed )
						return;

					currentMessages = context.CurrentTask;
					percentComplete = (int)context.PercentComplete;
				}
				
				// An empty task list publishes nothing, and only the first message is used. A poll
				// repeating the same percentage and message is skipped; for example, 40 and
				// 'Import items' on two polls in a row publish once.
				if ( currentMessages.Length > 0 )
				{
					if ( percentComplete == lastPercentComplete && lastCurrentTask == currentMessages[0] )
						continue;

					lastPercentComplete = percentComplete;
					lastCurrentTask = currentMessages[0];

					// Builds <productInstallationStatusMessage> with productName and statusMessage
					// children, indented, and stores it with the integer percentage as the legacy
					// context's Progress.
					using ( TextWriter writer = new StringWriter() )
					using ( XmlTextWriter xmlWriter = new XmlTextWriter( writer ) )
					{
						xmlWriter.Formatting = Formatting.Indented;
						xmlWriter.WriteStartElement( "productInstallationStatusMessage" );
						xmlWriter.WriteElementString( "productName", Name );
						xmlWriter.WriteElementString( "statusMessage", currentMessages[0] );
						xmlWriter.WriteEndElement();
						xmlWriter.Flush();

						legacyContext.Progress = new Progress( percentComplete, writer.ToString() );
					}
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		private void LogProductInstallEvent( bool register )
		{
			// Grab product info from MSI
			Type t				= Type.GetTypeFromProgID("WindowsInstaller.Installer");
			// Sends one install or uninstall row to the core product installation data class.
			// Creating the Windows Installer automation object from its ProgID is outside the try,
			// so only the version lookup below is guarded.
			object msidb		= Activator.CreateInstance(t);
			string productVersionStr = string.Empty;

			try
			{
				// Asks Windows Installer for VersionString of the braced MSI product code. On
				// failure the version stays empty; the error is reported only when registering,
				// and the uninstall row is still logged.
				productVersionStr			= (string)t.InvokeMember("ProductInfo", BindingFlags.Public|BindingFlags.GetProperty, null, msidb, new object[] { m_msiProductCode.ToString("B"), "VersionString" } );
			}
			catch(Exception e)
			{
				if( register )
				{

					EventLog.ReportError(string.Format("RegisterProductInstallation - failed to obtained product version information for logging purposes. Exception : {0}", e.Message));
				}
			}

			// Columns: braced item Guid, name, version (possibly empty), Install or Uninstall,
			// local time in invariant 'yyyy-MM-dd HH:mm:ss' form, and the authentication name from
			// the current security context.
			DataClassRow dataClassRow = new DataClassRow();

			dataClassRow.AddColumn(new DataClassColumn("ProductGuid",	this.Guid.ToString("B")));
			dataClassRow.AddColumn(new DataClassColumn("ProductName",	this.Name));
			dataClassRow.AddColumn(new DataClassColumn("Version",		productVersionStr));
			dataClassRow.AddColumn(new DataClassColumn("Action",		(register == true) ? "Install" : "Uninstall"));
			dataClassRow.AddColumn(new DataClassColumn("ActionDate",	DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture)));
			dataClassRow.AddColumn(new DataClassColumn("User",			SecurityContextManager.GetAuthenticationNameFromContext()));

			EventLog.ReportEvent(Configuration.Core.NSProductInstallationDataClassGuid, dataClassRow);
		}
		/***************************************************************************/
		/***************************************************************************/
		[Obsolete("Use NestedProgressContext.Execute instead.")]
		protected void ReportProgress( string status )
		{
			// Keeps the text from the last '[' onwards, including the bracket. For example 'Step 3
			// [Import items]' becomes '[Import items]'; text without '[' is kept whole.
			int startidx = status.LastIndexOf('[');
			if ( startidx != -1 )
				status = status.Substring( startidx, status.Length - startidx );
			
			// Opens and at once closes an unnamed nested step carrying the status text, so the
			// message is posted without any work happening inside it.
			using( NestedProgressContext.Execute( null, status ) ) {}
		}
		/***************************************************************************/
		/***************************************************************************/





		/***************************************************************************/
		/***************************************************************************/
		/*** S T A T I C   M E T H O D S
		/***************************************************************************/
		/***************************************************************************/


		
		/***************************************************************************/
		/***************************************************************************/
		/// <summary>
		/// Registers a product installation in the registry for the sake of the Uninstall Product Tool
		/// </summary>
		/// <param name="itemNode"></param>
		/// <param name="installationFilePath"></param>
		public static void RegisterProductInstallation( XmlNode itemNode, string installationFilePath )
		{
			// Fields read from the item node: name and msiProductCode default to empty and to the
			// item guid; guid and productGuid default to the empty Guid. Malformed Guid text makes
			// new Guid throw FormatException before the registry is touched.
			string name				= XmlUtils.GetXmlNodeText( itemNode, "name", string.Empty );
			Guid guid				= new Guid( XmlUtils.GetXmlNodeText( itemNode, "@guid", Guid.Empty.ToString("B") ) );
			Guid msiProductCode		= new Guid( XmlUtils.GetXmlNodeText( itemNode, "msiProductCode", guid.ToString("B") ) );
			Guid msiProductGuid		= new Guid( XmlUtils.GetXmlNodeText( itemNode, "productGuid", Guid.Empty.ToString("B") ) );

			// Opens the ProductInstallation key writable and creates or opens a subkey named by
			// the braced item guid. The parent key has to exist already, since OpenSubKey returns
			// null for a missing key.
			using( RegistryKey masterRegistryKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\ProductInstallation", true ) )
			using( RegistryKey productRegistryKey = masterRegistryKey.CreateSubKey( guid.ToString("B") ) )
			{
				if ( productRegistryKey != null )
				{ 
					// Writes display name, installation XML path, braced MSI code and the msiexec
					// arguments '/x {code} /qb' that UninstallProductInstallation runs later.
					productRegistryKey.SetValue( "Name", name );
					productRegistryKey.SetValue( "InstallationFilePath", installationFilePath );
					productRegistryKey.SetValue( "MsiProductCode", msiProductCode.ToString("B") );
					productRegistryKey.SetValue( "MsiUninstallParam", string.Format("/x {0} /qb", msiProductCode.ToString("B") ) );

					// CreatedDate is written only when absent, as UTC text in the sortable 's'
					// pattern. Registering again keeps the first value, and
					// ProductInstallationGuids orders installations by it.
					if ( productRegistryKey.GetValue("CreatedDate") == null )
						productRegistryKey.SetValue( "CreatedDate", System.DateTime.UtcNow.ToString("s") );

					productRegistryKey.SetValue( "MsiProductGuid", msiProductGuid.ToString("B") );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		


		/***************************************************************************/
		/***************************************************************************/
		/// <returns>String Array of fully qualified path(s) of Product Installation XML File(s).</returns>
		public static string[] ProductInstallationFiles
		{
			// Returns one path per subkey of ProductInstallation, in GetSubKeyNames order. A
			// subkey without InstallationFilePath contributes an empty string, and a missing
			// parent key gives an empty array.
			get
			{
				ArrayList retValArrayList = new ArrayList();

				// Examine the registry to find all product installation xml input files.
                using (RegistryKey masterRegistryKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\ProductInstallation"))
				{
					if (masterRegistryKey != null)
					{
						string[] installedProductGuidStringList = masterRegistryKey.GetSubKeyNames();

						foreach (string guidString in installedProductGuidStringList)
						{
							using (RegistryKey productRegistryKey = masterRegistryKey.OpenSubKey(guidString))
							{
								retValArrayList.Add(productRegistryKey.GetValue("InstallationFilePath", string.Empty));
							}
						}
					}
				}

				// Fill retVal string from the arraylist.
				return retValArrayList.ToArray(typeof(string)) as string[];
			}
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		/// <returns>Installed Product Guid List Sorted in Product Install Order.</returns>
		public static GuidCollection ProductInstallationGuids
		{
			get
			{
				// Reads the CreatedDate of each registered installation and returns the subkey
				// Guids sorted newest first by InstalledProductData.CompareTo.
				ArrayList sortedList = new ArrayList();
				GuidCollection retVal = new GuidCollection();

				using (RegistryKey productInstallKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\ProductInstallation"))
                {
					if ( productInstallKey != null )
					{ 
						// Get the list of installed prodcuts ( the sub keys) 
						string[] productGuidStrings = productInstallKey.GetSubKeyNames();

						foreach ( string guidStr in productGuidStrings )
						{
							// Extract Product Names and Created Dates and load them into a sorted array list which is sorted 
							// in decsending order on Created Date
							string createdDate = productInstallKey.OpenSubKey(guidStr).GetValue("CreatedDate", System.DateTime.UtcNow.ToString( "s" ) ).ToString();
							// A subkey without CreatedDate gets the current UTC time and so sorts
							// among the newest. Subkey names must parse as Guids and dates as
							// DateTime, or the getter throws.
							sortedList.Add( new InstalledProductData( createdDate, new Guid( guidStr ) ) );
						}
					}
				}
			
				// Sort list on Created Date in Decsending Order.
				sortedList.Sort();

				// Load the sorted List into a GuidCollection
				foreach ( InstalledProductData prodData in sortedList )
					retVal.Add( prodData.ProductGuid );

				// Empty collection when the ProductInstallation key does not exist.
				return retVal;
			}
		}
		/***************************************************************************/
		/***************************************************************************/

		
		
		
		/***************************************************************************/
		/***************************************************************************/
		public static void UninstallProductInstallation( Guid productInstallationGuid )
		{
			// Runs the recorded msiexec uninstall for one installation and waits for it to exit. A
			// missing product subkey or an empty MsiUninstallParam raises BrireRenException. The
			// registry subkey itself is left in place here.
			using( RegistryKey productInstallKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\ProductInstallation") )
			{
                string msiUninstallParam = string.Empty;
                string msiProductCode = string.Empty;

                using (RegistryKey productRegistryKey = productInstallKey.OpenSubKey(productInstallationGuid.ToString("B")))
				{
					if ( productRegistryKey == null )
						throw new BrireRenException(string.Format("Product installation (Guid:{0}) not found in the registry.", productInstallationGuid.ToString("B")));

                    msiProductCode = productRegistryKey.GetValue("MsiProductCode").ToString();
					msiUninstallParam = productRegistryKey.GetValue("MsiUninstallParam").ToString();
				}

				if ( string.IsNullOrEmpty(msiUninstallParam) )
					throw new BrireRenException(string.Format("Product installation (Guid:{0}) 'MsiUninstallParam' not found in the registry.", productInstallationGuid.ToString("B")));

                // msiexec is started only when a product code is recorded and
                // MsiHelper.GetProductVersion returns a version for it; otherwise the method
                // returns without running anything.
                if (!string.IsNullOrEmpty(msiProductCode) && MsiHelper.GetProductVersion(new Guid(msiProductCode)) != null)
                {
                    // Arguments come straight from the registry value, for example '/x {code}
                    // /qb', which asks msiexec to remove the product with a basic user interface.
                    System.Diagnostics.ProcessStartInfo procInfo = new System.Diagnostics.ProcessStartInfo("msiexec.exe", msiUninstallParam);
                    System.Diagnostics.Process readyProc = System.Diagnostics.Process.Start(procInfo);
                    readyProc.WaitForExit();
                }
			}
        }
		/***************************************************************************/
		/***************************************************************************/





		/***************************************************************************/
		/***************************************************************************/
		/*** P R O T E C T E D   M E T H O D S
		/***************************************************************************/
		/***************************************************************************/

		#region Import/Export Methods

		/***************************************************************************/
		/***************************************************************************/
		protected override void OnCreate()
		{
			// Base creation runs first and the product flag is then added on top, so base
			// initialization of ItemAttributes cannot drop it.
			base.OnCreate ();
			
			ItemAttributes |= ItemAttributes.Product;
		}
		/***************************************************************************/
		/***************************************************************************/

	
		/***************************************************************************/
		/***************************************************************************/
		protected override void OnFromXml( XmlNode itemNode )
		{
			// Reads back what OnToXml writes. The MSI code and default installation Guid always
			// end up set through their fallbacks. bool.Parse accepts only true or false text, in
			// any letter case, and throws on anything else, including an empty element.
			base.OnFromXml( itemNode );

			m_msiProductCode = new Guid( XmlUtils.GetXmlNodeText( itemNode, "msiProductCode", Guid.ToString("B") ) );
			m_defaultInsallationProductGuid = new Guid( XmlUtils.GetXmlNodeText( itemNode, "defaultInstallationProductGuid", ProductGuid.ToString("B") ) ); 
			resetConnectionSettingsPerSqlImport = bool.Parse( XmlUtils.GetXmlNodeText( itemNode, "resetConnectionSettingsPerSqlImport", "false") ); 

			// The fragment is kept as raw XML and its rollout-policy guids are parsed now. When
			// the element is absent, the previous string and array stay as they were.
			XmlNode node = itemNode.SelectSingleNode("productInstallation");
			if ( node != null )
			{
				m_strInstallation = node.OuterXml;
				m_aguidOldRolloutPoliciesToKeep = ParseOldRolloutPoliciesToKeepGuids( node.CreateNavigator() );
			}
			
			// Same for the configuration fragment; if it is absent, m_strConfiguration keeps its
			// previous value.
			node = itemNode.SelectSingleNode("productConfiguration");
			if ( node != null )
				m_strConfiguration = node.OuterXml;

			// The dependency table is always replaced, and it is empty when productDependencies is
			// absent.
			m_requiredProductInstallations = RetrieveDependentProduct( itemNode.SelectSingleNode("productDependencies") );		
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		private Hashtable RetrieveDependentProduct( XmlNode productDependNode )
		{
			// Builds the dependency table from productDependency children; for example
			// requiredProductGuid='{A}' productName='Core' adds key '{A}' with value 'Core'.
			// Entries missing either attribute are logged and skipped. An empty name is kept with
			// a warning. A repeated Guid string keeps the first name, because Hashtable.Add throws
			// ArgumentException for a duplicate key.
			Hashtable retTable = new Hashtable();

			if ( productDependNode == null )
			{
				return retTable;
			}
			
			XmlNodeList dependentNodeList = productDependNode.SelectNodes("productDependency");
			foreach( XmlNode tempDependentNode in dependentNodeList)
			{
				XmlAttribute requireProductGuid = tempDependentNode.Attributes["requiredProductGuid"];
				XmlAttribute productName = tempDependentNode.Attributes["productName"];

				if (requireProductGuid == null)
				{
					EventLog.ReportError(string.Format("Failed to import product dependency for Product {0}. Missing 'requiredProductGuid' attribute in the 'productDependency' tag. The following XML is passed in: {1}", Guid.ToString("B"),productDependNode.OuterXml),System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString());
					continue;
				}
								
				if (productName == null)
				{
					EventLog.ReportError(string.Format("Failed to import product dependency for Product {0}. Missing 'productName' attribute in the 'productDependency' tag. The following XML is passed in: {1}", Guid.ToString("B"),productDependNode.OuterXml), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString());
					continue;	
				}
				
	
				if (string.IsNullOrEmpty(productName.Value))
				{
					EventLog.ReportWarning(string.Format("An empty product name is found during importing Product dependency for Product {0}. This is undesirable as it may results in confusion in identifying the dependent during an installation/uninstallation.", this.Guid.ToString("B")), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString());
				}
				
				try
				{
					retTable.Add (requireProductGuid.Value, productName.Value);
					EventLog.ReportVerbose(string.Format("Product dependency was imported successfully for Product {0} with dependency {1}, {2}.", Guid.ToString("B"), productName.Value, requireProductGuid.Value), System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString()); 
				}
				catch (ArgumentException)
				{
					EventLog.ReportError(string.Format("Failed to import product dependency for Product {0}. Dependency with productGuid {1} already exist.", Guid.ToString("B"), requireProductGuid),  System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.ToString());
				}
			}

			return retTable;
		
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			// Writes the elements OnFromXml reads back. The two fragments are written raw,
			// unescaped, and empty strings write nothing.
			base.OnToXml( xmlBuilder );

			xmlBuilder.WriteElementString( "msiProductCode", m_msiProductCode.ToString("B") );

			xmlBuilder.WriteElementString( "defaultInstallationProductGuid", m_defaultInsallationProductGuid.ToString("B") );

			// bool.ToString gives 'True' or 'False', both accepted by bool.Parse in OnFromXml.
			xmlBuilder.WriteElementString( "resetConnectionSettingsPerSqlImport", resetConnectionSettingsPerSqlImport.ToString() );

			xmlBuilder.WriteRaw( m_strInstallation );
			
			xmlBuilder.WriteRaw( m_strConfiguration );

			WriteDependentProductToRaw( ref xmlBuilder );
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		private void WriteDependentProductToRaw( ref XmlTextWriter xmlBuilder )
		{
			// Always writes a productDependencies element, empty when there are no dependencies,
			// with one productDependency per entry using the attribute names
			// RetrieveDependentProduct reads. Hashtable enumeration order is unspecified, so
			// dependency order may change on the round trip.
			xmlBuilder.WriteStartElement("productDependencies");
			
			foreach (string key in m_requiredProductInstallations.Keys)
			{
				xmlBuilder.WriteStartElement("productDependency");
				xmlBuilder.WriteAttributeString("requiredProductGuid", key);
				xmlBuilder.WriteAttributeString("productName", (string)m_requiredProductInstallations[key]);
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		protected override void OnPreImport( XmlNode itemNode )
		{
			BrarezaResourceManager resourceManager = ResMgr;
			base.OnPreImport (itemNode);

			// Captures the two fragments and the rollout-policy guids the same way OnFromXml does,
			// but leaves the MSI code, default Guid, reset flag and dependencies unchanged.
			XmlNode node = itemNode.SelectSingleNode("productInstallation");
			if ( node != null )
			{
				m_strInstallation = node.OuterXml;
				m_aguidOldRolloutPoliciesToKeep = ParseOldRolloutPoliciesToKeepGuids( node.CreateNavigator() );
			}

			node = itemNode.SelectSingleNode("productConfiguration");
			if ( node != null )
				m_strConfiguration = node.OuterXml;
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		
		/***************************************************************************/
		/***************************************************************************/
		protected override void OnImport( XmlNode itemNode )
		{
			base.OnImport (itemNode);
		}
		/***************************************************************************/
		/***************************************************************************/

		
		
		#endregion
		
		#region Save Methods

		/***************************************************************************/
		/***************************************************************************/
		protected override void OnSave( bool bExistingItem )
		{
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		public virtual void InstallProduct()
		{
			// Install pipeline, in this order: log the MSI version, pause messaging and task
			// managers, parse the installation fragment, measure all steps, then in one
			// transaction apply bulk-installer settings, run OnInstallProduct and
			// OnUpgradeProduct, register and commit. After that come the default configuration in
			// its own transaction, hierarchy visibility, the post-upgrade hook and
			// RegisterMsiVersion. The outer finally restores pauses and invalidates caches whether
			// or not the install succeeded.
			bool wasInstallSuccessful = false;
			// StartProfiling may return null, in which case no parameters are attached; the using
			// block accepts a null resource.
			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( "ProductInstallation", "InstallProduct" ) )
			{
				if ( profiler != null )
				{
					CodeProfiler.AttachFunctionParameter( profiler, "itemGuid", Guid );
					CodeProfiler.AttachFunctionParameter( profiler, "productGuid", ProductGuid );
				}
				
				// Stays 'Unknown' when any part of the Windows Installer lookup fails. The value
				// only feeds the start message.
				string version = "Unknown";

				// Grab product version info from MSI
				try
				{
					Type t				= Type.GetTypeFromProgID("WindowsInstaller.Installer");
					object msidb		= Activator.CreateInstance(t);
					version				= (string)t.InvokeMember("ProductInfo", BindingFlags.Public|BindingFlags.GetProperty, null, msidb, new object[] { m_msiProductCode.ToString("B"), "VersionString" } );
				}
				catch
				{
					// Don't worry about it, not a critical failure.
				}

				EventLog.ReportInfo(string.Format("Starting configuration for product {0}, version {1}.", Name, version));

				//pause nsmessaging, to prevent things from happening in the middle of this.
				bool prePauseState = NSMessageQueue.IsNSMessagingPaused;
				// Captures whether messaging was already paused, so the finally block resumes it
				// only when this call did the pausing.
				if( !prePauseState )
				{
					NSMessageQueue.PauseNSMessaging();
				}

				// Same rule for the task managers: they are unpaused at the end only if this call
				// paused them.
				bool prePausedTMs = Configuration.Core.PauseNSTaskManagers;
				if ( !prePausedTMs )
					Configuration.Core.PauseNSTaskManagers = true;

				// create ContextManager
				try
				{
					// A culture context lives for the whole install; the outer finally frees its
					// data.
					CultureContext.CreateContext();

					XmlDocument doc = new XmlDocument();
					// LoadXml throws on an empty or malformed fragment. The call sits inside the
					// try, so the pauses and culture context are still undone.
					doc.LoadXml(m_strInstallation);

					// Reuses a nested progress context supplied by the caller. Only when none
					// exists is a top-level one opened here, and only that one is disposed in the
					// inner finally.
					NestedProgressContext context = NestedProgressContext.CurrentContext;
					bool outerContextCreated = context == null;
					if ( outerContextCreated ) // if false, that means we're running under a non-standard context ( e.g we're a config tool ).
					{
						context = NestedProgressContext.Execute( null, null );
					}
					try
					{
						//spin off the status watcher thread.
						StartProgressWatcherThread();

						//install the actual product.
						using (DatabaseContext databaseContext = DatabaseContext.GetContext(true))
						{
							// Everything from the timeout to Commit shares one database context
							// obtained with GetContext(true). Any exception rolls it back, is
							// logged and is rethrown, which skips the configuration install and
							// the MSI version registration.
							try
							{
								// Commands on this context use the configured database upgrade
								// timeout.
								databaseContext.CommandTimeout = Brareza.NS.Configuration.Core.DbUpgradeTimeout;

								// Measuring runs before any work. Each EstimateWork name has an
								// Execute of the same name in the install methods, so progress
								// weights are known before the steps start.
								OnMeasureInstallProduct(doc.DocumentElement);
								OnMeasureUpgradeProduct(doc.DocumentElement);

								// The configuration is measured here under the
								// InstallDefaultProductConfiguration name that the later Execute
								// uses, so its weight is part of the same progress estimate.
								if ( !string.IsNullOrEmpty(m_strConfiguration) )
								{
									using ( NestedProgressContext measureContext = NestedProgressContext.Measure("InstallDefaultProductConfiguration") )
									{
										// Reparsing replaces any older parsed document, so the
										// measured configuration and the one installed afterwards
										// both come from the current m_strConfiguration.
										m_xmlConfiguration = new XmlDocument();
										m_xmlConfiguration.LoadXml(m_strConfiguration);

										MeasureInstallDefaultProductConfiguration();
									}
								}

								// flag the CoreInstaller for reinitialization on next InstallProduct.
								CoreInstaller.CurrentlyInstallingProductGuid = ProductGuid;
										
								// Configure items to be installed in a non default fashion that is defined within the InstallationPackage.
								LoadBulkInstallerConfiguration(doc.DocumentElement);

								// Base install, then the upgrade hook, on the same parsed element.
								// OnInstallProduct rewrites product Guids on that element in
								// place, so OnUpgradeProduct sees the rewritten XML.
								OnInstallProduct(doc.DocumentElement);
								OnUpgradeProduct(doc.DocumentElement);

								// Writes the registry entry and logs an Install row before the
								// commit.
								RegisterProductInstallation(true);
								databaseContext.Commit();
								// Set only after the commit succeeds. It later decides whether the
								// Configure message is raised.
								wasInstallSuccessful = true;
							}
							catch(Exception eError)
							{
								databaseContext.Rollback();
								EventLog.ReportException( string.Format("Failed to install product. [{0}]", eError.Message), eError );
								
								throw;
							}
						}
                                            
						//Install the default product configuration, outside of the product transaction.
						if ( !string.IsNullOrEmpty(m_strConfiguration) )
						{
							// Runs in its own transaction after the product commit, so a
							// configuration failure leaves the product step committed. The
							// exception still propagates, which skips the post-upgrade hook,
							// RegisterMsiVersion and the Configure message.
							using ( NestedProgressContext.Execute( "InstallDefaultProductConfiguration", "Installing default product configuration" ) )
							{
								InstallDefaultProductConfiguration();
							}

							// Dropped once used; the next install reparses it from the string.
							m_xmlConfiguration = null;
						}

						{
							// if product supports hierarchy, we need to call ItemManagement.ItemHelper.ShowHierarchyVisibleItems(true);
							// to make hierarchy visible item visible
							Product product = Item.GetItem(ProductGuid) as Product;


							// A product item that cannot be loaded is only logged, and the install
							// continues.
							if (product != null)
							{
								if(product.SupportsHierarchy)
								{
									ItemHelper.ShowHierarchyVisibleItems(true);
									EventLog.ReportInfo(" call ItemHelper method ShowHierarchyVisibleItems.");
								}
							}
							else
							{
								EventLog.ReportInfo(string.Format("Product '{0}' do not exist.", ProductGuid));
							}	
						}

						// This is to allow ALL products to handle upgrade data post a platform upgrade while keeping the NONE hierarchical
						// installation paths intact, e.g. the normal install and upgrade products are intact. 
						// If a post product upgrade method is specified we will call this, from here. The product can decide if an upgrade
						// has occurred, based on if it is within a SerializationContext.IsMode(SerializationMode.Upgrade).
						if ( SerializationContext.IsMode( SerializationMode.Upgrade ) )
						{
							// Runs only in upgrade serialization mode, after the default
							// configuration, outside both transactions.
							OnPostUpgradeProduct(doc.DocumentElement);
						}
					}
					finally
					{
						// Disposes only a context this method opened; a context supplied by the
						// caller stays open for the caller.
						if ( outerContextCreated && context != null )
						{
							// Intentionally ensure disposal
							context.Dispose();
						}
					}
				
					//register msi version for this product.
					Brareza.NS.StandardItems.Product.Product.RegisterMsiVersion(m_msiProductCode, ProductGuid);
				}
				finally
				{
					// Runs on success and on failure. It clears the currently installing product,
					// undoes only the pauses made here, frees culture data, invalidates both
					// security caches, expires the licensing product cache and sends the licensing
					// reinit event.
					CoreInstaller.CurrentlyInstallingProductGuid = Guid.Empty;

					//unpause.. ( note, if it was already paused, we don't want to wake it up. NSSetup depends on this.
					if(!prePauseState)
					{
						NSMessageQueue.ResumeNSMessaging();
					}

					if ( !prePausedTMs )
						Configuration.Core.PauseNSTaskManagers = false;

					CultureContext.FreeContextData();

					// We must invalidate the caches since things have changed
					SecurityCache.Invalidate();
					SecurityPermissionsCache.Invalidate();

					Licensing.ProductManager.ExpireCache();
				
					// We must reinitialize licensing policies after the product has been installed
					// since aseccpy runs during the installation process, and we need to get rid of
					// the dependency of aseccpy on the correct licensing policies.
					Brareza.NS.Licensing.LicensingPolicyEventProcessor.Instance.SendReinitEventNow();

					EventLog.ReportInfo(string.Format("Finishing configuration for product {0}.", Name));
				}

				// Reached only when no exception escaped, and raised only after the product step
				// committed. RaiseConfigurationMessage logs its own failures instead of throwing.
				if ( wasInstallSuccessful )
					RaiseConfigurationMessage( ProductConfigurationType.Configure );
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		public virtual void UninstallProduct()
		{
			// Uninstall pipeline. It sends the licensing reinit event and parses the installation
			// fragment. Then it measures, and in one transaction runs OnUninstallProduct and
			// deletes the registry entry before committing. Post-uninstall work runs afterwards,
			// outside that transaction. Messaging and task managers are not paused on this path.
			bool wasSuccessful = false;

			Licensing.LicensingPolicyEventProcessor.Instance.SendReinitEventNow();
			
			XmlDocument doc = new XmlDocument();
			// Needs a non-empty installation fragment; LoadXml throws before any work starts.
			doc.LoadXml(m_strInstallation);

			// Always opens its own named top-level step, whether or not the caller already has a
			// progress context.
			using ( NestedProgressContext context = NestedProgressContext.Execute( "UninstallProduct", null ) )
			{
				//spin off the status watcher thread.
				StartProgressWatcherThread();

				OnMeasureUninstallProduct(doc.DocumentElement);
				OnMeasurePostUninstallProduct(doc.DocumentElement);

				using ( DatabaseContext databaseContext = DatabaseContext.GetContext(true) )
				{
					try
					{
						OnUninstallProduct(doc.DocumentElement);
					
						// Deletes this installation's registry subkey tree and logs an Uninstall
						// row, both before the commit. DeleteSubKeyTree throws when the subkey is
						// absent, and that exception rolls the transaction back.
						RegisterProductInstallation( false );
					
						databaseContext.Commit();
						wasSuccessful = true;
					}
					catch( Exception eError )
					{
						string error = string.Format("Failed to uninstall product. [{0}]", eError.Message);
						databaseContext.Rollback();
						EventLog.ReportException( error, eError );
					
						throw;
					}
				}

				// Post uninstall of product is separated from the uninstall of product
				// so that sql objects can be cleaned up after all uninstall has been completed.
				try
				{
					// Runs after the commit, so it sees the database with the product's objects
					// already removed. Its failures are logged and rethrown, and the licensing
					// product cache is expired either way.
					OnPostUninstallProduct(doc.DocumentElement);
				}
				catch( Exception eError )
				{
					string error = string.Format("Failed during post uninstall of product. [{0}]", eError.Message);
					EventLog.ReportException( error, eError );
				
					throw;
				}
				finally
				{
					Licensing.ProductManager.ExpireCache();
				}

				// Unconfigure is raised only when the transaction committed and post-uninstall did
				// not throw.
				if ( wasSuccessful )
					RaiseConfigurationMessage( ProductConfigurationType.Unconfigure );
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		public virtual void UninstallDefaultProductConfiguration()
		{
			// Needs a non-empty configuration fragment. Measuring and uninstalling run in one
			// transaction under the UninstallDefaultProductConfiguration step. Both base hooks are
			// empty, so any real work comes from subclasses.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(m_strConfiguration);

			using ( NestedProgressContext.Execute( "UninstallDefaultProductConfiguration", null ) )
			{
				using (DatabaseContext databaseContext = DatabaseContext.GetContext(true))
				{
					try
					{
						OnMeasureUninstallDefaultProductConfiguration(doc.DocumentElement);

						OnUninstallDefaultProductConfiguration(doc.DocumentElement);
					
						databaseContext.Commit();
					}
					catch (Exception eError)
					{
						string error = string.Format("Failed to uninstall the default product configuration. [{0}]", eError.Message);
						databaseContext.Rollback();
						EventLog.ReportException( error, eError );
					
						throw;
					}
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/
	
		
		/***************************************************************************/
		/***************************************************************************/
		private void MeasureInstallDefaultProductConfiguration()
		{
			// Does nothing without a configuration fragment. It parses the fragment only when no
			// parsed document exists, runs the install and upgrade measure hooks, and logs then
			// rethrows any failure with the install message.
			if ( !string.IsNullOrEmpty(m_strConfiguration) )
			{
				//prevent m_xmlConfigration being inconsistent with m_strConfiguration.
				if ( m_xmlConfiguration == null )
				{
					m_xmlConfiguration = new XmlDocument();
					m_xmlConfiguration.LoadXml(m_strConfiguration);
				}

				try
				{
					OnMeasureInstallDefaultProductConfiguration( m_xmlConfiguration.DocumentElement );
					OnMeasureUpgradeDefaultProductConfiguration( m_xmlConfiguration.DocumentElement );
				}
				catch ( Exception eError )
				{
					string error = string.Format("Failed to install the default product configuration. [{0}]", eError.Message);
					EventLog.ReportException( error, eError );
									
					throw;
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		public virtual void InstallDefaultProductConfiguration()
		{
			// Also callable on its own. It reuses an existing parsed document or parses
			// m_strConfiguration, then runs the install and upgrade hooks in one transaction with
			// the upgrade timeout, rolling back and rethrowing on failure.
			if ( !string.IsNullOrEmpty(m_strConfiguration) )
			{
				//prevent m_xmlConfigration being inconsistent with m_strConfiguration.
				if ( m_xmlConfiguration == null )
				{
					m_xmlConfiguration = new XmlDocument();
					m_xmlConfiguration.LoadXml(m_strConfiguration);
				}

                using (DatabaseContext databaseContext = DatabaseContext.GetContext(true))
				{
					try
					{
						databaseContext.CommandTimeout = Brareza.NS.Configuration.Core.DbUpgradeTimeout;

						OnInstallDefaultProductConfiguration( m_xmlConfiguration.DocumentElement );
						OnUpgradeDefaultProductConfiguration( m_xmlConfiguration.DocumentElement );
					
						databaseContext.Commit();
					}
					catch (Exception eError)
					{
						string error = string.Format("Failed to install the default product configuration. [{0}]", eError.Message);
						databaseContext.Rollback();
						EventLog.ReportException( error, eError );

						throw;
					}
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/
	

		





		/***************************************************************************/
		/***************************************************************************/
		/*** P U B L I C   A C C E S S O R S   A N D   M E T H O D S
		/***************************************************************************/
		/***************************************************************************/

		#region IProductInstallation Members
		public virtual Guid MsiProductCode
		{
			get { return m_msiProductCode; }
		}
		
		public virtual Guid DefaultInstalltionProductGuid
		{
			get { return m_defaultInsallationProductGuid; } 
		}

		public virtual bool PrimaryInstallation
		{
			// Always true here. GetPrimaryProductInstallation skips any installation whose
			// override returns false.
			get { return true; }
		}

		public virtual string InstallationDirectory
		{
			get 
			{
				// Asks MsiHelper for the directory of the MSI product code and caches it; a null
				// result is asked for again on the next call.
				if ( m_strInstallationDirectory == null )
				{ 
					m_strInstallationDirectory = MsiHelper.GetProductInstallationDirectory( MsiProductCode );
				}	
				return m_strInstallationDirectory;
			}
		}
        #endregion
		
		
		/***************************************************************************/
		/***************************************************************************/
		protected virtual void RegisterProductInstallation( bool bRegister )
		{
			// Registering writes or refreshes this installation's subkey with name, MSI code,
			// uninstall arguments, first-seen CreatedDate and a Depends string. Unregistering
			// deletes the whole subkey tree. The ProductInstallation parent key has to exist.
			// InstallationFilePath and MsiProductGuid are written only by the static overload.
			using (RegistryKey masterRegistryKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\eXpress\\Notification Server\\ProductInstallation", true))
			{
				if (bRegister)
				{
					using (RegistryKey productRegistryKey = masterRegistryKey.CreateSubKey(Guid.ToString("B")))
					{
						productRegistryKey.SetValue("Name", Name);
						productRegistryKey.SetValue("MsiProductCode", m_msiProductCode.ToString("B"));
						productRegistryKey.SetValue("MsiUninstallParam", string.Format("/x {0} /qb", m_msiProductCode.ToString("B")));

                        if (productRegistryKey.GetValue("CreatedDate") == null)
                            productRegistryKey.SetValue("CreatedDate", System.DateTime.UtcNow.ToString("s"));
						
						// Depends is built as name:{key} pairs joined by commas; entries Core/A
						// and Tools/B give 'Core:{A},Tools:{B}'. Trim removes the final comma, and
						// an empty table gives an empty string. Pair order follows the Hashtable.
						string strDepends = string.Empty;

                        using (RegistryKey dependsRegistryKey = productRegistryKey.OpenSubKey("Depends", true))
						{
							foreach (string key in m_requiredProductInstallations.Keys)
							{
								strDepends += (string)m_requiredProductInstallations[key] + ":{" + key + "}";
								strDepends += ",";
							}
							strDepends = strDepends.Trim(',');
							productRegistryKey.SetValue("Depends", strDepends);
						}						
					}
				}
				else
				{
					masterRegistryKey.DeleteSubKeyTree( Guid.ToString("B") );
				}
			}
            // Runs after the registry key is closed, for both register and unregister. A failure
            // creating the Windows Installer object propagates from here.
            LogProductInstallEvent(bRegister);
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
        public virtual GuidCollection RequiredProductInstallationGuids
		{
			get
			{
				// Turns each stored key into a Guid. A key imported from malformed
				// requiredProductGuid text makes new Guid throw here.
				GuidCollection requireProductInstall = new GuidCollection();

				foreach (string key in m_requiredProductInstallations.Keys)
				{
					requireProductInstall.Add( new Guid(key) );
				}

				return requireProductInstall;
			}
		}

		public virtual Hashtable RequiredProductionInstallationNames
		{
			get
			{
				// for privacy, we return a clone of the orginal hashtable
				return (Hashtable)m_requiredProductInstallations.Clone();
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		


		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallProduct(XmlNode installationNode)
		{
			// Estimates follow the install order of OnInstallProduct. Each named estimate matches
			// an Execute of the same name, and sub-steps measure their own XPath counts.
			NestedProgressContext.EstimateWork( "AddDefaultProductGuidToItems", 1 );
			
			MeasureInstallProduct_Database( installationNode );
			MeasureInstallProduct_Crypto( installationNode );
			MeasureInstallProduct_ItemManagement( installationNode );
			MeasureInstallProduct_Strings( installationNode );
			MeasureInstallProduct_AccountManagement( installationNode );
			MeasureInstallProduct_Security( installationNode );
			MeasureReactivateUninstalledItems();
			MeasureInstallProduct_ResourceManagement( installationNode );
			MeasureInstallProduct_Console( installationNode );

			//ItemHelper
			NestedProgressContext.EstimateWork("DeleteItemNodes", 4, installationNode.SelectNodes("//itemsToDelete/itemToDelete[@guid]").Count );
			// The XPath queries here are the ones OnInstallProduct imports from, so the counts
			// match the nodes actually processed.
			NestedProgressContext.EstimateWork("ImportItemNodes", 260, installationNode.SelectNodes("items/item").Count );
		
			XmlNode updatesNode = installationNode.SelectSingleNode("itemUpdates");
			// A missing itemUpdates element counts as zero. Otherwise every child node counts,
			// comments included.
			NestedProgressContext.EstimateWork("ImportItemUpdateNodes", 1, updatesNode == null ? 0 : updatesNode.ChildNodes.Count );
			NestedProgressContext.EstimateWork("ImportPostInstallItemSecurity", 1, installationNode.SelectNodes("postInstallSecurity/items/item").Count );
			NestedProgressContext.EstimateWork("ImportSqlObjectNodes", 200, installationNode.SelectNodes("postInstallSqlObjects/sqlObject").Count );

			//ProductInstallationPackage
			MeasureReactivatePackages();

			//ProductInstallation
			using ( NestedProgressContext.Measure( "OnInstallProductWebs" ) )
			{
				// Wrapped in a Measure scope named like the Execute that later surrounds
				// OnInstallProductWebs.
				OnMeasureInstallProductWebs(installationNode);
			}
		}
		
		
		protected virtual void OnInstallProduct(XmlNode installationNode)
		{
			BrarezaResourceManager resourceManager = ResMgr;
			
			// Both Guid rewrites take the node by ref and run before any import, so every later
			// step, and OnUpgradeProduct after it, reads the rewritten XML.
			ItemHelper.AddDefaultProductGuidToItems( ref installationNode, m_defaultInsallationProductGuid );
			ItemHelper.SubstituteProductGuidForItems( ref installationNode, ProductGuid );

			// Fixed order: database objects and SQL, then crypto, item management, strings,
			// account items, security, reactivation of uninstalled items, resource management and
			// console configuration.
			InstallProduct_Database( installationNode );
			InstallProduct_Crypto( installationNode );
			InstallProduct_ItemManagement( installationNode );
			InstallProduct_Strings( installationNode );
			InstallProduct_AccountManagement( installationNode );
			InstallProduct_Security( installationNode );
			ReactivateUninstalledItems();
			InstallProduct_ResourceManagement( installationNode );
			InstallProduct_Console( installationNode );

			//ItemHelper
			using ( NestedProgressContext.Execute( "DeleteItemNodes", "Delete items" ) )
			{
				// The // path finds itemToDelete nodes with a guid attribute anywhere in the
				// document, not only under the root.
				XmlNodeList itemsToDelete = installationNode.SelectNodes("//itemsToDelete/itemToDelete[@guid]");
				ItemHelper.DeleteItemNodes( itemsToDelete );
			}
		
			using ( NestedProgressContext.Execute( "ImportItemNodes", "Import items" ) )
			{
				XmlNodeList items = installationNode.SelectNodes("items/item");
				CoreInstaller.InstallItemNodes( items );
			}

			using ( NestedProgressContext.Execute( "ImportItemUpdateNodes", "Update items" ) )
			{
				// The cast to XmlElement yields null when itemUpdates is absent, and that null is
				// passed on to ImportItemUpdateNodes.
				XmlElement updatesNode = (XmlElement)installationNode.SelectSingleNode( "itemUpdates" );
				ItemHelper.ImportItemUpdateNodes( updatesNode );
			}

			using ( NestedProgressContext.Execute( "ImportPostInstallItemSecurity", "Import additional item security" ) )
			{
				EventLog.ReportVerbose("Installing merged item security post install.");
				XmlNodeList postInstallItemSecurity = installationNode.SelectNodes("postInstallSecurity/items/item");
				SecurityHelper.ConfigureUpdatedItemSecurity( postInstallItemSecurity );
			}

			// Post-install SQL objects run after all item imports and item security updates.
			using ( NestedProgressContext.Execute( "ImportSqlObjectNodes", "Import additional SQL" ) )
			{
				XmlNodeList postInstallSqlObjects = installationNode.SelectNodes("postInstallSqlObjects/sqlObject");
				CoreInstaller.InstallSqlObjectNodes( postInstallSqlObjects );
			}

			//ProductInstallationPackage
			ReactivatePackages();

			
			//ProductInstallation
			using ( NestedProgressContext.Execute( "OnInstallProductWebs", "Install product websites" ) )
			{
				// Web directories come last, after package reactivation.
				OnInstallProductWebs(installationNode);
			}
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_AccountManagement( XmlNode installationNode )
		{
			// Weight 100 with the number of account management item nodes.
			NestedProgressContext.EstimateWork( "AccountManagementItems", 100, installationNode.SelectNodes( "accountManagementItems/item" ).Count );
		}

		protected void InstallProduct_AccountManagement( XmlNode installationNode )
		{
			// Non-virtual entry that forwards to the virtual hook, so subclasses replace the work
			// while OnInstallProduct keeps its call order.
			OnInstallProduct_AccountManagement( installationNode );
		}

		protected virtual void OnInstallProduct_AccountManagement( XmlNode installationNode )
		{
			// We have to install AccountManagement items.

			using ( NestedProgressContext.Execute( "AccountManagementItems", "Installing account management items" ) )
			{
				XmlNodeList accountManagementItems = installationNode.SelectNodes( "accountManagementItems/item" );
				CoreInstaller.InstallItemNodes( accountManagementItems );
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		private void LoadBulkInstallerConfiguration( XmlNode installationNode )
		{
			// Bulk installation defaults to enabled. Only an enabled attribute that parses as
			// false turns it off; unparsable text falls back to true, because TryParse leaves
			// false on failure.
			bool bulkInstalled = true;
			Set<Guid> excludedClasses = new Set<Guid>();
			Set<string> excludedInstallers = new Set<string>();
			
			if ( installationNode != null )
			{
				XmlNode bulkInstallerNode = installationNode.SelectSingleNode( "bulkInstaller" );
				if ( bulkInstallerNode != null )
				{
					XmlNode enabledAttribute = bulkInstallerNode.Attributes.GetNamedItem( "enabled" );
					if ( enabledAttribute != null )
					{
						if ( bool.TryParse( enabledAttribute.Value, out bulkInstalled ) == false )
						{
							bulkInstalled = true;
						}
					}
					
					// Class Guids without a guid attribute, or parsing to the empty Guid, are
					// skipped. Malformed text makes new Guid throw FormatException, which rolls
					// back the install transaction.
					XmlNodeList excludedClassesNode = bulkInstallerNode.SelectNodes( "excludedClasses/excludedClass" );
					foreach ( XmlNode xmlClass in excludedClassesNode )
					{
						XmlNode xmlClassGuid = xmlClass.Attributes.GetNamedItem( "guid" );
						if ( xmlClassGuid != null )
						{
							Guid classGuid = new Guid ( xmlClassGuid.Value );
							if ( classGuid != Guid.Empty )
							{
								excludedClasses.Add( classGuid );
							}
						}
					}
					
					// Installer type names are kept as given; missing or empty type attributes are
					// skipped.
					XmlNodeList excludedInstallersNode = bulkInstallerNode.SelectNodes( "excludedInstallers/excludedInstaller" );
					foreach ( XmlNode xmlInstallerType in excludedInstallersNode )
					{
						XmlNode xmlInstallerTypeName = xmlInstallerType.Attributes.GetNamedItem( "type" );
						if ( xmlInstallerTypeName != null )
						{
							string installerType = xmlInstallerTypeName.Value;
							if ( string.IsNullOrEmpty( installerType ) == false )
							{
								excludedInstallers.Add( installerType );
							}
						}
					}
				}
			}
			
			// Stored for this ProductGuid on every install, so a package without a bulkInstaller
			// element records enabled with no exclusions.
			CoreInstaller.Configuration.SetProductConfiguration( this.ProductGuid, bulkInstalled, excludedClasses, excludedInstallers );
		}
		

		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureUpgradeProduct(XmlNode installationNode)
		{
		}

		protected virtual void OnUpgradeProduct(XmlNode installationNode)
		{
		}

		/// <summary>
		/// Called by InstallProduct only in upgrade serialization mode, after the default
		/// configuration, outside the product transaction.
		/// </summary>
		protected virtual void OnPostUpgradeProduct(XmlNode installationNode)
		{
		}

		protected static void UpgradeItems( Guid ClassGuid, Guid ProductGuid, bool bApplyToDescendants )
		{
			// Loads and saves every item of a class, and optionally of its descendant classes,
			// filtered by product in the where clause. Guids are collected first and the database
			// context is disposed before any item work. Each item is then evicted from the cache,
			// loaded with UpgradeLoad and saved. Per-item failures are logged and skipped; a query
			// failure logs and returns without rethrowing.
			Hashtable foundItemHashtbl = new Hashtable();

			try
			{
				//for some reason ($$ having to do with query analyzer optimization), we have to do this in two passes.

				using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
				{
					// The where clause either matches every product or filters on i.ProductGuid,
					// depending on the value bound to @ProductGuid.
					using ( SqlCommand rdrCmd = (SqlCommand)databaseContext.CreateCommand( 
						@"select i.Guid from
							dbo.fnGetItemsFromClassGuid( @ClassGuid, @bApplyToDescendants, default ) f 
							inner join dbo.vItem i on f.Guid = i.Guid
							where ( '00000000-0000-0000-0000-000000000000' = @ProductGuid ) or ( i.ProductGuid = @ProductGuid )" ) )
					{
						rdrCmd.CommandType = System.Data.CommandType.Text;
								
						rdrCmd.Parameters.Add( "@ClassGuid", System.Data.SqlDbType.UniqueIdentifier ).Value = ClassGuid;
						rdrCmd.Parameters.Add( "@ProductGuid", System.Data.SqlDbType.UniqueIdentifier ).Value = ProductGuid;
						rdrCmd.Parameters.Add( "@bApplyToDescendants", System.Data.SqlDbType.Bit ).Value = bApplyToDescendants;
	
						using ( SqlDataReader rdr = rdrCmd.ExecuteReader() )
						{
							while(rdr.Read())
							{
								// Used as a set, so a Guid returned more than once is upgraded
								// only once.
								foundItemHashtbl[ rdr.GetGuid( rdr.GetOrdinal("Guid") ) ] = true;
							}
						}
					}
				}

				// Registers the work for the found items before the per-item loop starts.
				NestedProgressContext.EstimateWork( 0, foundItemHashtbl.Count );
				int upgradedCount = 0;
						
				foreach ( Guid ItemGuid in foundItemHashtbl.Keys )
				{
					try
					{
						//call force load method to ensure new Item.OnLoadItem was successfully invoked.
						//note this could have the affect of calling Item.OnLoadItem twice on the same item, but certainly handles cases where the item was in the cache but we don't
						//know whether it was loaded into memory with or without the new implementation.

						ProcessorHelper.SuspendThreadOnProcessorActivity();
						// Each item runs in its own unnamed nested step.
						using ( NestedProgressContext.Execute( null, null ) )
						{
							Item.RemoveFromItemCache( ItemGuid );
							Item.GetItem( ItemGuid, ItemLoadFlags.LoadWithReadOnlyConnection | ItemLoadFlags.UpgradeLoad ).Save();
						
							// Counts only items that loaded and saved without exception. The
							// summary reports this count over the number found, for example 18/20
							// when two failed.
							++upgradedCount;
							EventLog.ReportVerbose( string.Format( 
								"UpgradeItems: Successfully loaded and saved Item:({3}) to ensure new Item functionality is invoked. This method was called with ClassGuid:({0}) ProductGuid:({1}) bApplyToDescendants:({2})",
								ClassGuid, ProductGuid, bApplyToDescendants.ToString(), ItemGuid ) );
						}
					}
					catch ( Exception ex )
					{
						EventLog.ReportException
							( 
							string.Format( "UpgradeItems: Unable to load and save Item:({3}) where ClassGuid:({0}) ProductGuid:({1}) bApplyToDescendants:({2})", 
							ClassGuid, ProductGuid, bApplyToDescendants.ToString(), ItemGuid ), ex );
					}
				}
				
				EventLog.ReportInfo( string.Format( 
					"UpgradeItems: Successfully upgraded {3}/{4} Items to ensure new Item functionality is invoked. This method was called with ClassGuid:({0}) ProductGuid:({1}) bApplyToDescendants:({2})", 
					ClassGuid,
					ProductGuid, 
					bApplyToDescendants.ToString(),
					upgradedCount, foundItemHashtbl.Count ) );
			}
			catch ( Exception ex )
			{
				EventLog.ReportException
					( string.Format( 
					"UpgradeItems: Sql query failed and therefore unable to load and save any Items where ClassGuid:({0}) ProductGuid:({1}) bApplyToDescendants:({2})", 
					ClassGuid, ProductGuid, bApplyToDescendants.ToString() ), ex );
			}
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureUpgradeDefaultProductConfiguration(XmlNode configurationNode)
		{
		}

		/// <summary>
		/// Runs after OnInstallDefaultProductConfiguration in the same transaction.
		/// </summary>
		protected virtual void OnUpgradeDefaultProductConfiguration(XmlNode configurationNode)
		{
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallProductPostDatabase(XmlNode installationNode)
		{
		}

		/// <summary>
		/// Called after the database object and SQL steps, outside their nested steps.
		/// </summary>
		protected virtual void OnInstallProductPostDatabase(XmlNode installationNode)
		{
		}
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallProductWebs(XmlNode installationNode)
		{
			// Weight 1 with the number of web nodes.
			XmlNodeList webs = installationNode.SelectNodes( "webs/web" );
			NestedProgressContext.EstimateWork( 1, webs.Count );
		}

		protected virtual void OnInstallProductWebs(XmlNode installationNode)
		{
			// Creates one IIS virtual directory per webs/web node. A relativeDir is joined to the
			// installation directory with a trailing separator, so 'Web' under X:\Inst gives
			// X:\Inst\Web\; without one the installation directory itself is used. anon defaults
			// to false. Any failure for a node is logged at info level and the loop continues.
			XmlNodeList webs = installationNode.SelectNodes( "webs/web" );
			foreach ( XmlNode webNode in webs )
			{
				try
				{
					string name = XmlUtils.GetXmlNodeText( webNode, "@name" );
					string relativeDir = XmlUtils.GetXmlNodeText( webNode, "@relativeDir" );
					bool anon = Convert.ToBoolean( XmlUtils.GetXmlNodeText( webNode, "@anon", "false" ) );
					
					if ( relativeDir != null && relativeDir.Length > 0 ) 
						relativeDir = Path.Combine(InstallationDirectory, relativeDir) + Path.DirectorySeparatorChar;
					else
						relativeDir = InstallationDirectory;

					DirectoryEntry newVDir = IISUtils.CreateBrarezaWebVirtualDirectory( name, relativeDir, anon );
					
					// The returned entry is closed straight away; the directory was created by the
					// call itself.
					newVDir.Close();
					newVDir = null;
				}
				catch (Exception e)
				{
					EventLog.ReportInfo(string.Format("Invalid ProductInstallation web node : {0}. Exception = {1}", webNode.InnerXml, e.ToString()));
					continue;
				}
			}
		}	
		/***************************************************************************/
		/***************************************************************************/



		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureUnconfigureProductPackages()
		{
			// Fixed weight of 5 for the whole package cleanup.
			NestedProgressContext.EstimateWork( "UnconfigureProductPackages", 5 );
		}

		protected void UnconfigureProductPackages()
		{
			// Finds this product's package items with spProductPackagesGet and a fixed package
			// class Guid, then loads each one and deletes its codebase and location data. Guids
			// are collected before any package work, so the database context is disposed first.
			// Any failure, including one partway through the list, is logged and ends the step
			// without rethrowing.
			using( NestedProgressContext.Execute( "UnconfigureProductPackages", "Unconfiguring product packages" ) )
			{
				try
				{
                    GuidCollection foundPackageGuids = new GuidCollection();

					Guid packageClassGuid			= new Guid( "B2F903E5-D5CC-4642-AE6B-0217CA86E600" );

                    using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
					{
						IDbCommand rdrCmd						= databaseContext.CreateCommand( "spProductPackagesGet" );
						rdrCmd.CommandType						= CommandType.StoredProcedure;
			
						databaseContext.AddParameter( rdrCmd, "@PackageClassGuid", DbType.Guid ).Value = packageClassGuid;
						databaseContext.AddParameter( rdrCmd, "@ProductGuid", DbType.Guid ).Value = ProductGuid;

						using ( IDataReader rdr = rdrCmd.ExecuteReader() )
						{
							while(rdr.Read())
								foundPackageGuids.Add( rdr.GetGuid( 0 ) );
						}
					}

					foreach ( Guid packageGuid in foundPackageGuids )
					{
						ProcessorHelper.SuspendThreadOnProcessorActivity();
						PackageItem package = (PackageItem)Item.CreateInstance( packageClassGuid );
						package.Load( packageGuid );
						package.CleanPackageData( PackageCleanupFlag.DeleteCodebase | PackageCleanupFlag.DeleteLocation );
					}
				}
				catch ( Exception ex )
				{
					EventLog.ReportException( string.Format( "Failed to clean packages for product {0}", ProductGuid.ToString("b") ), ex );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void UninstallItems()
		{
            // Removal of the items owned by ProductGuid is handed to DbConfiguration, with Name
            // passed along.
            Brareza.NS.Installation.DbConfiguration.UninstallItemsForProduct(ProductGuid, Name);
      
        }
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureUninstallProduct(XmlNode installationNode)
		{
			// Counts use the same XPath paths as OnUninstallProduct.
			NestedProgressContext.EstimateWork( "UnconfigurePrivilegeDisplayGroups", 1, installationNode.SelectNodes("security/displayGroups/privilegeDisplayGroups/privilegeDisplayGroup").Count );
			NestedProgressContext.EstimateWork( "UnconfigurePermissionDisplayGroups", 1, installationNode.SelectNodes("security/displayGroups/permissionDisplayGroups/permissionDisplayGroup").Count );
			NestedProgressContext.EstimateWork( "UnconfigurePrivileges", 1, installationNode.SelectNodes("security/privileges/privilege").Count );
			NestedProgressContext.EstimateWork( "UnconfigurePermissions", 1, installationNode.SelectNodes("security/permissions/permission").Count );
			NestedProgressContext.EstimateWork( "UnconfigureConsoles", 1, installationNode.SelectNodes("consoles/console").Count );
			NestedProgressContext.EstimateWork( "UnconfigureConsoleTabMapping", 1, installationNode.SelectNodes("consoleTabs/consoleTab").Count );
			NestedProgressContext.EstimateWork( "UnconfigureTabTreeMapping", 1, installationNode.SelectNodes("tabTrees/tabTree").Count );
			// Console toolbar button mappings are read from two paths:
			// consoleToolbarButton/consoleToolbarButton here and
			// consoleToolbarButtons/consoleToolbarButton inside UnconfigureToolbars, as in the two
			// calls in OnUninstallProduct.
			NestedProgressContext.EstimateWork( "UnconfigureConsoleToolbarButtonMapping", 1, installationNode.SelectNodes("consoleToolbarButton/consoleToolbarButton").Count );
			NestedProgressContext.EstimateWork( "UnconfigureQuickStartConsoles", 1, installationNode.SelectNodes("quickStartConsoles/quickStartConsole").Count );
			NestedProgressContext.EstimateWork( "UnconfigureTabs", 1, installationNode.SelectNodes("tabs/tab").Count );
			NestedProgressContext.EstimateWork( "UnconfigureManagementTabs", 1, installationNode.SelectNodes("tabs/managementTab").Count );
			NestedProgressContext.EstimateWork( "UnconfigureResourceTabs", 1, installationNode.SelectNodes("tabs/resourceTab").Count );
			NestedProgressContext.EstimateWork( "UnconfigureComputerResourceTabs", 1, installationNode.SelectNodes("tabs/computerResourceTab").Count );

			using ( NestedProgressContext.Measure("UnconfigureToolbars") )
			{
				NestedProgressContext.EstimateWork( "UnconfigureToolbarButtons", 1, installationNode.SelectNodes("toolbarButtons/toolbarButton").Count );
				NestedProgressContext.EstimateWork( "UnconfigureConsoleToolbarButtonMapping", 1, installationNode.SelectNodes("consoleToolbarButtons/consoleToolbarButton").Count );
			}
			
			using ( NestedProgressContext.Measure("OnUninstallProductWebs") )
			{
				OnMeasureUninstallProductWebs(installationNode);
			}
		}

		protected virtual void OnUninstallProduct(XmlNode installationNode)
		{
			// Undoes install work using the same installation XML, in this order: item mapping,
			// security display groups, privileges and permissions, console UI, resource-manager
			// menus, toolbars, creatable classes, policy actions, agent and discovery UI tabs,
			// messaging bindings, data-changed registrations and client filters. The product's
			// items follow, then web directories. Everything runs inside UninstallProduct's
			// transaction.
			ItemMappingManager.DeleteItemMapping(ProductGuid);

			// Get Security Nodes
			XmlNodeList roleNodeList = installationNode.SelectNodes("security/roles/role");
			XmlNodeList privilegeDisplayGroupNodeList = installationNode.SelectNodes("security/displayGroups/privilegeDisplayGroups/privilegeDisplayGroup");
			SecurityHelper.UnconfigurePrivilegeDisplayGroups( ProductGuid, privilegeDisplayGroupNodeList );
			XmlNodeList permissionDisplayGroupNodeList = installationNode.SelectNodes("security/displayGroups/permissionDisplayGroups/permissionDisplayGroup");
			SecurityHelper.UnconfigurePermissionDisplayGroups( ProductGuid, permissionDisplayGroupNodeList );
			XmlNodeList privilegeNodeList = installationNode.SelectNodes("security/privileges/privilege");
			SecurityHelper.UnconfigurePrivileges( ProductGuid, privilegeNodeList );
			XmlNodeList permissionNodeList = installationNode.SelectNodes("security/permissions/permission");
			SecurityHelper.UnconfigurePermissions( ProductGuid, permissionNodeList );

			// Get UI Nodes
			XmlNodeList consoleNodeList = installationNode.SelectNodes("consoles/console");
			XmlNodeList consoleTabNodeList = installationNode.SelectNodes("consoleTabs/consoleTab");
			XmlNodeList tabTreeNodeList = installationNode.SelectNodes("tabTrees/tabTree");
			XmlNodeList consoleToolbarButtonNodeList = installationNode.SelectNodes("consoleToolbarButton/consoleToolbarButton");
			XmlNodeList tabNodeList = installationNode.SelectNodes("tabs/tab");
			XmlNodeList agentDirectedManagementTabNodeList = installationNode.SelectNodes("tabs/managementTab");
			XmlNodeList resourceTabNodeList = installationNode.SelectNodes("tabs/resourceTab");
			XmlNodeList computerResourceTabNodeList = installationNode.SelectNodes("tabs/computerResourceTab");

			UIHelper.UnconfigureConsoles( consoleNodeList );
			UIHelper.UnconfigureConsoleTabMapping( consoleTabNodeList );
			UIHelper.UnconfigureTabTreeMapping( tabTreeNodeList );
			UIHelper.UnconfigureConsoleToolbarButtonMapping( consoleToolbarButtonNodeList );
			UIHelper.UnconfigureTabs( tabNodeList );
			UIHelper.UnconfigureManagementTabs( agentDirectedManagementTabNodeList );
			UIHelper.UnconfigureResourceTabs( resourceTabNodeList );
			UIHelper.UnconfigureComputerResourceTabs( computerResourceTabNodeList );

			// Get Description Nodes
			XmlNodeList descriptionProcNodeList = installationNode.SelectNodes("RMDescriptionProcs/RMDescriptionProc");
			UIHelper.UnconfigureRMDescriptionProcs( ProductGuid, descriptionProcNodeList );
			XmlNodeList descriptionIgnoreFieldNodeList = installationNode.SelectNodes("RMDescriptionIgnoreFields/RMDescriptionIgnoreField");
			UIHelper.UnconfigureRMDescriptionIgnoreFields( ProductGuid, descriptionIgnoreFieldNodeList );
			XmlNodeList taskNodeList = installationNode.SelectNodes("RMResourceTypeTasks/RMResourceTypeTask");
			UIHelper.UnconfigureRMResourceTypeTasks( ProductGuid, taskNodeList );
			XmlNodeList summaryMenuNodeList = installationNode.SelectNodes("RMResourceTypeSummaryMenus/RMResourceTypeSummaryMenu");
			UIHelper.UnconfigureRMResourceTypeSummaryMenus( ProductGuid, summaryMenuNodeList );
			XmlNodeList associationNodeList = installationNode.SelectNodes("RMResourceTypeAssociations/RMResourceTypeAssociation");
			UIHelper.UnconfigureRMResourceTypeAssociations( ProductGuid, associationNodeList );
			XmlNodeList resourceTypeViewMenuList = installationNode.SelectNodes("RMResourceTypeViewMenus/RMResourceTypeViewMenu");
			UIHelper.UnconfigureRMResourceTypeViewMenus( ProductGuid, resourceTypeViewMenuList );
			XmlNodeList resourceTypeHomeMenuList = installationNode.SelectNodes("RMResourceTypeHomeMenus/RMResourceTypeHomeMenu");
			UIHelper.UnconfigureRMResourceTypeHomeMenus( ProductGuid, resourceTypeHomeMenuList );
			XmlNodeList resourceTypeWebPartList = installationNode.SelectNodes("RMResourceTypeWebParts/RMResourceTypeWebPart");
			UIHelper.UnconfigureRMResourceTypeWebParts( ProductGuid, resourceTypeWebPartList );

			// Get configuration for toolsbar button with individual nodes
			using ( NestedProgressContext.Execute("UnconfigureToolbars", "Toolbars") )
			{
				XmlNodeList toolbarButtonNodeList = installationNode.SelectNodes("toolbarButtons/toolbarButton");
				XmlNodeList consoleToolbarButtonMappingNodeList = installationNode.SelectNodes("consoleToolbarButtons/consoleToolbarButton");
				UIHelper.UnconfigureToolbarButtons( toolbarButtonNodeList );
				UIHelper.UnconfigureConsoleToolbarButtonMapping( consoleToolbarButtonMappingNodeList );
			}

			// Needs only ProductGuid; no XML nodes are read for creatable item classes.
			PresentationFolder.UnconfigureCreatableItemClasses( ProductGuid );

			XmlNodeList policyActionNodeList = installationNode.SelectNodes( "policyActions/policyAction" );
			PolicyActionHelper.UninstallPolicyActions( policyActionNodeList );

			// Remove the agent settings policy UI from the agenttab
			XmlNodeList agentSettingsTabList = installationNode.SelectNodes( "agentSettingsUI/agentSettingsUITab" );
			Installation.AgentSettingsPolicyHelper.UnconfigureUITabs( ProductGuid, agentSettingsTabList );

			// Remove the discovery UI from the Discovery and Inventory
			DiscoveryInstallUIHelper.UnconfigureUITabs(ProductGuid);		

			// Uninstall NSMessaging Filters, Subscribers and Bindings
			XmlNodeList nsMessageFilterSubscriberBindingInternalNodeList = 
				installationNode.SelectNodes( "nsMessageFilterSubscriberBindings/nsMessageFilterSubscriberBinding" );
			Brareza.NS.Messaging.NSMessaging.DeleteNSMessageFilterSubscriberBindingsInternal( nsMessageFilterSubscriberBindingInternalNodeList );
		
			// DataChanged Message Registrations

			ResourceDataChangedMessageMgr.Instance.RemoveDataChangedMessageRegistration( this.ProductGuid );


			// Remove this product from the list of products that will be copied for all agents
			ClientMessageFilter.DeleteClientMessageFilter( this.ProductGuid );

			// Items are removed after the UI, security and messaging configuration above.
			UninstallItems();

			// Handle uninstallation of product websites.
			using(NestedProgressContext nestedContext = NestedProgressContext.Execute("OnUninstallProductWebs", "Uninstalling product webs"))
			{
				OnUninstallProductWebs(installationNode);
			}
		}

		protected virtual void OnMeasurePostUninstallProduct(XmlNode installationNode)
		{
			// Measures the package cleanup that OnPostUninstallProduct performs.
			MeasureUnconfigureProductPackages();
		}

		protected virtual void OnPostUninstallProduct(XmlNode installationNode)
		{
			// UninstallProduct calls this hook after the uninstall transaction has committed, so
			// package cleanup runs outside it.
			UnconfigureProductPackages();
		}

		protected virtual void OnMeasureUninstallProductWebs(XmlNode installationNode)
		{
			XmlNodeList webs = installationNode.SelectNodes( "webs/web" );
			NestedProgressContext.EstimateWork( 1, webs.Count );
		}

		protected virtual void OnUninstallProductWebs(XmlNode installationNode)
		{
			// Deletes the virtual directory named by each web node. A null result is allowed, and
			// per-node failures are logged at info level and skipped.
			XmlNodeList webs = installationNode.SelectNodes( "webs/web" );
			foreach ( XmlNode webNode in webs )
			{
				try
				{
					string name = XmlUtils.GetXmlNodeText( webNode, "@name" );
					
					DirectoryEntry removeObj = IISUtils.DeleteBrarezaWebVirtualDirectory( name );
					if ( removeObj != null )
					{
						removeObj.Close();
						removeObj = null;
					}
				}
				catch (Exception e)
				{
					EventLog.ReportInfo(string.Format("Invalid ProductInstallation web node : {0}. Exception = {1}", webNode.InnerXml, e.ToString()));
					continue;
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallDefaultProductConfiguration(XmlNode configurationNode)
		{
			// Estimates follow the order of OnInstallDefaultProductConfiguration.
			NestedProgressContext.EstimateWork( "AddDefaultProductGuidToItems", 1 );
			NestedProgressContext.EstimateWork( "ConfigureKeyTypes", 15, configurationNode.SelectNodes( "metaData/metaObjectKeyType" ).Count );
			NestedProgressContext.EstimateWork( "ConfigureCategories", 15, configurationNode.SelectNodes( "metaData/metaObjectCategory" ).Count );
			NestedProgressContext.EstimateWork( "ConfigureObjects", 80, configurationNode.SelectNodes( "metaData/metaObject" ).Count );
			NestedProgressContext.EstimateWork( "DeleteItemNodes", 1, configurationNode.SelectNodes("//itemsToDelete/itemToDelete[@guid]").Count );
			NestedProgressContext.EstimateWork( "ImportItemNodes", 300, configurationNode.SelectNodes("items/item").Count );

			XmlNode solutionNode = configurationNode.SelectSingleNode( "Solution" );
			if ( solutionNode != null )
			{
				// The Solution step is estimated only when a Solution element exists, matching the
				// conditional import.
				NestedProgressContext.EstimateWork( "ImportItem(Solution)", 1, configurationNode.SelectNodes("items/item").Count );
			}
		}

		protected virtual void OnInstallDefaultProductConfiguration(XmlNode configurationNode)
		{
			BrarezaResourceManager resourceManager = ResMgr;
			
			// Guid rewriting runs first and in place on the configuration node that every later
			// step reads.
			using ( NestedProgressContext.Execute( "AddDefaultProductGuidToItems", null ) )
			{
				ItemHelper.AddDefaultProductGuidToItems( ref configurationNode, DefaultInstalltionProductGuid );
				ItemHelper.SubstituteProductGuidForItems( ref configurationNode, ProductGuid );
			}
			// Metadata key types, then categories, then objects, all before item deletes and
			// imports.
			using ( NestedProgressContext.Execute( "ConfigureKeyTypes", "Configure metadata key types" ) )
			{
				XmlNodeList metaObjectKeyTypes = configurationNode.SelectNodes("metaData/metaObjectKeyType");
				MetadataHelper.ConfigureKeyTypes( metaObjectKeyTypes );
			}
			using ( NestedProgressContext.Execute( "ConfigureCategories", "Configuring metadata categories" ) )
			{
				XmlNodeList metaObjectCategories = configurationNode.SelectNodes("metaData/metaObjectCategory");
				MetadataHelper.ConfigureCategories( metaObjectCategories );
			}
			using ( NestedProgressContext.Execute( "ConfigureObjects", "Configuring metadata objects" ) )
			{
				XmlNodeList metaObjects = configurationNode.SelectNodes("metaData/metaObject");
				MetadataHelper.ConfigureObjects( metaObjects );
			}
			using ( NestedProgressContext.Execute( "DeleteItemNodes", "Removing items" ) )
			{
				XmlNodeList itemsToDelete = configurationNode.SelectNodes("//itemsToDelete/itemToDelete[@guid]");
				ItemHelper.DeleteItemNodes( itemsToDelete );
			}
			
			using ( NestedProgressContext.Execute( "ImportItemNodes", "Importing items" ) )
			{
				XmlNodeList items = configurationNode.SelectNodes("items/item");
				CoreInstaller.InstallItemNodes( items );
			}

			// A Solution element, if present, is imported last as a single item.
			XmlNode solutionNode = configurationNode.SelectSingleNode( "Solution" );
			if ( solutionNode != null )
			{
				using ( NestedProgressContext.Execute( "ImportItem(Solution)", "Importing solution items" ) )
				{
					Item.ImportItem( solutionNode );
				}
			}
		}


		protected virtual void OnMeasureUninstallDefaultProductConfiguration(XmlNode configurationNode)
		{
		}

		protected virtual void OnUninstallDefaultProductConfiguration(XmlNode configurationNode)
		{
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallProductPreFolderImport(XmlNode installationNode)
		{
		}
		
		/// <summary>
		/// Called at the start of the InstallProduct_ResourceManagement step, before folders are
		/// installed.
		/// </summary>
		protected virtual void OnInstallProductPreFolderImport(XmlNode installationNode)
		{
		}
		/***************************************************************************/
		/***************************************************************************/
		
		
		/***************************************************************************/
		/***************************************************************************/
		protected virtual void OnMeasureInstallProductPostSecurity(XmlNode installationNode)
		{
		}

		/// <summary>
		/// Called at the end of the InstallProduct_Security step, after all security nodes are
		/// configured.
		/// </summary>
		protected virtual void OnInstallProductPostSecurity(XmlNode installationNode)
		{
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_Database( XmlNode installationNode )
		{
			// Weight 1 for each SQL object and each SQL batch; the post-database hook adds its own
			// estimate.
			NestedProgressContext.EstimateWork( "InstallProduct_Database_Objects", 1, installationNode.SelectNodes("sqlObjects/sqlObject").Count );
			NestedProgressContext.EstimateWork( "InstallProduct_Database_Queries", 1, installationNode.SelectNodes("database/sql").Count );
			OnMeasureInstallProductPostDatabase( installationNode );
		}
		
		protected void InstallProduct_Database( XmlNode installationNode )
		{
			SerializationContext context;
			// When resetConnectionSettingsPerSqlImport is set, the
			// SqlObjectResetConnectionSettings parameter is set to true in the current
			// serialization context while the SQL object and SQL batch imports run, and is removed
			// after them. Without a serialization context nothing is set.
			if ( resetConnectionSettingsPerSqlImport ) 
			{
				context = SerializationContext.GetContext();
				if ( context != null )
					context.Parameters["SqlObjectResetConnectionSettings"] = true;
			}
				

			using ( NestedProgressContext.Execute( "InstallProduct_Database_Objects", "Installing Database Objects" ) )
			{
				XmlNodeList sqlObjects = installationNode.SelectNodes("sqlObjects/sqlObject");
				CoreInstaller.InstallSqlObjectNodes( sqlObjects );
			}

			using ( NestedProgressContext.Execute( "InstallProduct_Database_Queries", "Running Database Queries" ) )
			{
				XmlNodeList sqlNodes = installationNode.SelectNodes("database/sql");
				CoreInstaller.InstallSqlNodes( sqlNodes );
			}

			if ( resetConnectionSettingsPerSqlImport ) 
			{
				context = SerializationContext.GetContext();
				if ( context != null )
					context.Parameters.Remove("SqlObjectResetConnectionSettings");
			}
				
			
			// Runs after the SQL parameter has been removed.
			OnInstallProductPostDatabase( installationNode );
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_ItemManagement( XmlNode installationNode )
		{
			using ( NestedProgressContext.Measure("InstallProduct_ItemManagement") )
			{
				NestedProgressContext.EstimateWork( "ImportClassNodes", 15, installationNode.SelectNodes("classes/class").Count );
				NestedProgressContext.EstimateWork( "ImportItemMapping", 500, installationNode.SelectNodes( "itemMapping").Count );
				NestedProgressContext.EstimateWork( "ImportItemTemplateConversionNodes", 1, installationNode.SelectNodes("itemTemplateConversions/itemTemplateConversion").Count );
				NestedProgressContext.EstimateWork( "ImportItemTypeConversionNodes", 5, installationNode.SelectNodes("itemTypeConversions/itemTypeConversion").Count );
				NestedProgressContext.EstimateWork( "ImportItemInstanceConversionNodes", 1, installationNode.SelectNodes("itemInstanceConversions/itemInstanceConversion").Count );
			}
		}

		protected void InstallProduct_ItemManagement( XmlNode installationNode )
		{
			using ( NestedProgressContext.Execute( "InstallProduct_ItemManagement", "Installing Item Management" ) )
			{
				// Classes are imported with the default installation product Guid, item mapping
				// only when an itemMapping element exists, then template, type and instance
				// conversions in that order.
				using ( NestedProgressContext.Execute( "ImportClassNodes", "Import Classes" ) )
				{
					XmlNodeList classNodes = installationNode.SelectNodes("classes/class");
					CoreInstaller.InstallClassNodes( classNodes, DefaultInstalltionProductGuid );
				}
				
				using ( NestedProgressContext.Execute( "ImportItemMapping", "Import Item Mapping" ) )
				{
					XmlNode itemMapping = installationNode.SelectSingleNode( "itemMapping" );
					if ( itemMapping != null) 
						ItemMappingManager.ImportItemMapping( ProductGuid, itemMapping );
				}

				using ( NestedProgressContext.Execute( "ImportItemTemplateConversionNodes", "Import item template conversions" ) )
				{
					XmlNodeList itemTemplateConversions = installationNode.SelectNodes("itemTemplateConversions/itemTemplateConversion");
					ItemHelper.ImportItemTemplateConversionNodes( itemTemplateConversions );
				}

				using ( NestedProgressContext.Execute( "ImportItemTypeConversionNodes", "Import item type conversions" ) )
				{
					XmlNodeList itemTypeConversions = installationNode.SelectNodes("itemTypeConversions/itemTypeConversion");
					ItemHelper.ImportItemTypeConversionNodes( itemTypeConversions );
				}

				using ( NestedProgressContext.Execute( "ImportItemInstanceConversionNodes", "Import item instance conversions" ) )
				{
					XmlNodeList itemInstanceConversions = installationNode.SelectNodes("itemInstanceConversions/itemInstanceConversion");
					ItemHelper.ImportItemInstanceConversionNodes( itemInstanceConversions );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_Strings( XmlNode installationNode )
		{
			// Weight 0.4 with the string count, for regular and for static strings alike.
			NestedProgressContext.EstimateWork( "InstallProduct_Strings", 0.4, installationNode.SelectNodes("strings/string").Count );
			NestedProgressContext.EstimateWork( "InstallProduct_Strings_Static", 0.4, installationNode.SelectNodes("staticStrings/string").Count );
		}
		
		protected void InstallProduct_Strings( XmlNode installationNode )
		{
			using ( NestedProgressContext.Execute( "InstallProduct_Strings", "Installing strings" ) )
			{
				XmlNodeList stringNodes = installationNode.SelectNodes("strings/string");
				CoreInstaller.InstallStringNodes( stringNodes );
			}

			using ( NestedProgressContext.Execute( "InstallProduct_Strings_Static", "Installing static strings" ) )
			{
				XmlNodeList staticStringNodes = installationNode.SelectNodes("staticStrings/string");
				// Static strings are installed only when at least one node exists.
				if ( staticStringNodes != null && staticStringNodes.Count > 0 )
				{
					CoreInstaller.InstallStaticStringNodes( staticStringNodes );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_Crypto( XmlNode installationNode )
		{
			using ( NestedProgressContext.Measure("InstallProduct_Crypto") )
			{
				NestedProgressContext.EstimateWork( "CA.ConfigureRootCAs", 30, installationNode.SelectNodes("security/certificateAuthorities/certificateAuthority").Count );
				NestedProgressContext.EstimateWork( "KMS.ConfigureTemplates", 30, installationNode.SelectNodes("security/symmetricKeyTemplates/symmetricKeyTemplate").Count );
				NestedProgressContext.EstimateWork( "KMS.ConfigurePredefinedKeys", 20, installationNode.SelectNodes("security/predefinedSymmetricKeys/predefinedSymmetricKey").Count );
			}
		}
		
		protected void InstallProduct_Crypto( XmlNode installationNode )
		{
			using ( NestedProgressContext.Execute( "InstallProduct_Crypto", "Installing Crypto" ) )
			{
				EventLog.ReportInfo( "Crypto installation begins." );

				// Certificate authorities, then symmetric key templates, then predefined keys,
				// each in its own nested step.
				using ( NestedProgressContext.Execute( "CA.ConfigureRootCAs", "Installing certificate authorities" ) )
				{
					EventLog.ReportVerbose( "Installing certificate authorities." );
					XmlNodeList rootCertificateNodeList = installationNode.SelectNodes( "security/certificateAuthorities/certificateAuthority" );
					CertificateManager.ConfigureCAs( rootCertificateNodeList );
				}
			
				using ( NestedProgressContext.Execute( "KMS.ConfigureTemplates", "Installing key templates" ) )
				{
					EventLog.ReportVerbose( "Installing symmetric key templates." );
					XmlNodeList symmetricKeyTemplateNodeList = installationNode.SelectNodes( "security/symmetricKeyTemplates/symmetricKeyTemplate" );
					SymmetricKeyTemplate.ConfigureTemplates( symmetricKeyTemplateNodeList );
				}
			
				using ( NestedProgressContext.Execute( "KMS.ConfigurePredefinedKeys", "Installing keys" ) )
				{
					EventLog.ReportVerbose( "Installing predefined symmetric keys." );
					XmlNodeList predefinedSymmetricKeyNodeList = installationNode.SelectNodes( "security/predefinedSymmetricKeys/predefinedSymmetricKey" );
					SymmetricKeyManager.ConfigurePredefinedKeys( predefinedSymmetricKeyNodeList );
				}
		
				EventLog.ReportInfo( "Crypto installation complete." );
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_Security( XmlNode installationNode )
		{
			using ( NestedProgressContext.Measure("InstallProduct_Security") )
			{
				// Six security estimates, then the post-security hook's estimate, all inside the
				// InstallProduct_Security scope.
				NestedProgressContext.EstimateWork( "ConfigureRoles", 1, installationNode.SelectNodes( "security/roles/role" ).Count );
				NestedProgressContext.EstimateWork( "ConfigurePrivilegeDisplayGroups", 1, installationNode.SelectNodes( "security/displayGroups/privilegeDisplayGroups/privilegeDisplayGroup" ).Count );
				NestedProgressContext.EstimateWork( "ConfigurePermissionDisplayGroups", 1, installationNode.SelectNodes( "security/displayGroups/permissionDisplayGroups/permissionDisplayGroup" ).Count );
				NestedProgressContext.EstimateWork( "ConfigurePrivileges", 1, installationNode.SelectNodes( "security/privileges/privilege" ).Count );
				NestedProgressContext.EstimateWork( "ConfigurePermissions", 1, installationNode.SelectNodes( "security/permissions/permission" ).Count );
				NestedProgressContext.EstimateWork( "ConfigureUpdatedItemSecurity", 1, installationNode.SelectNodes( "security/items/item" ).Count );

				OnMeasureInstallProductPostSecurity(installationNode);
			}
		}

		protected void InstallProduct_Security( XmlNode installationNode )
		{
			// Roles, privilege and permission display groups, privileges, permissions and merged
			// item security, in that order. OnInstallProductPostSecurity runs last inside the same
			// step.
			using ( NestedProgressContext.Execute( "InstallProduct_Security", "Installing Security" ) )
			{
				EventLog.ReportInfo( "Security installation begins." );

				using ( NestedProgressContext.Execute( "ConfigureRoles", "Installing roles" ) )
				{
					EventLog.ReportVerbose( "Installing roles." );
					XmlNodeList roleNodeList = installationNode.SelectNodes( "security/roles/role" );
					SecurityHelper.ConfigureRoles( ProductGuid, roleNodeList );
				}

				using ( NestedProgressContext.Execute( "ConfigurePrivilegeDisplayGroups", "Installing privilege display groups" ) )
				{
					EventLog.ReportVerbose( "Installing privilege display groups." );
					XmlNodeList privilegeDisplayGroupNodeList = installationNode.SelectNodes( "security/displayGroups/privilegeDisplayGroups/privilegeDisplayGroup" );
					SecurityHelper.ConfigurePrivilegeDisplayGroups( ProductGuid, privilegeDisplayGroupNodeList );
				}

				using ( NestedProgressContext.Execute( "ConfigurePermissionDisplayGroups", "Installing permission display groups" ) )
				{
					EventLog.ReportVerbose( "Installing permission display groups." );
					XmlNodeList permissionDisplayGroupNodeList = installationNode.SelectNodes( "security/displayGroups/permissionDisplayGroups/permissionDisplayGroup" );
					SecurityHelper.ConfigurePermissionDisplayGroups( ProductGuid, permissionDisplayGroupNodeList );
				}

				using ( NestedProgressContext.Execute( "ConfigurePrivileges", "Installing privileges" ) )
				{
					EventLog.ReportVerbose( "Installing privileges." );
					XmlNodeList privilegeNodeList = installationNode.SelectNodes( "security/privileges/privilege" );
					SecurityHelper.ConfigurePrivileges( ProductGuid, privilegeNodeList );
				}
				
				using ( NestedProgressContext.Execute( "ConfigurePermissions", "Installing permissions" ) )
				{
					EventLog.ReportVerbose( "Installing permissions." );
					XmlNodeList permissionNodeList = installationNode.SelectNodes( "security/permissions/permission" );
					SecurityHelper.ConfigurePermissions( ProductGuid, permissionNodeList );
				}
				
				using ( NestedProgressContext.Execute( "ConfigureUpdatedItemSecurity", "Installing merged item security" ) )
				{
					EventLog.ReportVerbose( "Installing merged item security." );
					XmlNodeList upgradeSecurityCollection = installationNode.SelectNodes( "security/items/item" );
					SecurityHelper.ConfigureUpdatedItemSecurity( upgradeSecurityCollection );
				}

				EventLog.ReportInfo( "Security installation complete." );
				
				OnInstallProductPostSecurity(installationNode);
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureReactivatePackages()
		{
			NestedProgressContext.EstimateWork( "ReactivatePackages", 1 );
		}
		
		protected void ReactivatePackages()
		{
			using ( NestedProgressContext.Execute( "ReactivatePackages", "Reactivate Packages" ) )
			{
				try
				{
					GuidCollection foundPackageGuids = new GuidCollection();

					using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
					{
                        // Selects this product's packages whose PackageId has no row marked
                        // _Latest=1 in SWDPackage, then loads each with UpgradeLoad and saves it.
                        // Failures reading a row, saving a package or running the query are logged
                        // as errors and not rethrown, so the install continues.
                        string selectString = @"select * from vSWDPackage vPkg
						where vPkg.[ProductGuid]=@ProductGuid
						and vPkg.Guid in 
						(select PackageId from SWDPackage where PackageId not in (select PackageId from SWDPackage where _Latest=1))";

						IDbCommand rdrCmd						= databaseContext.CreateCommand( selectString );
						databaseContext.AddParameter( rdrCmd, "@ProductGuid", DbType.Guid ).Value = ProductGuid;
						using ( IDataReader rdr = rdrCmd.ExecuteReader() )
						{
							while(rdr.Read())
							{
								try
								{
									foundPackageGuids.Add( rdr.GetGuid( 0 ) );
								}
								catch ( Exception ex )
								{
									string error = string.Format("Failed to get package guid from product '{0}'. [{1}]", ProductGuid, ex.ToString());
									EventLog.ReportError( error );
								}
							}
						}
					
						foreach ( Guid packageGuid in foundPackageGuids )
						{
							try
							{
								ProcessorHelper.SuspendThreadOnProcessorActivity();
	                            // Package loading uses a read-only connection; a null result is
	                            // skipped.
	                            PackageItem package = Item.GetItem<PackageItem>(packageGuid, ItemLoadFlags.LoadWithReadOnlyConnection | ItemLoadFlags.UpgradeLoad);
	                            if (package != null)
	                                package.Save();
							}
							catch ( Exception ex )
							{
								string error = string.Format("Failed to save package '{0}' from product '{1}'. [{2}]", packageGuid, ProductGuid, ex.ToString());
								EventLog.ReportError( error );
							}
						}
					}
				}
				catch (Exception eError)
				{
					string error = string.Format("Failed to save packages for product '{0}'. [{1}]", ProductGuid, eError.ToString());
					EventLog.ReportError( error );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/
		
		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureReactivateUninstalledItems()
		{
			NestedProgressContext.EstimateWork( "ReactivateUninstalledItems", 1 );
		}
		
		protected void ReactivateUninstalledItems()
		{
			using ( NestedProgressContext.Execute( "ReactivateUninstalledItems", "Reactivate Uninstalled Items" ) )
			{
				// Calls spSetProductUninstalled for ProductGuid with 0 through the data access
				// layer singleton.
				DataAccessLayer<ProductInstallationDAL>.Instance.spSetProductUninstalled( ProductGuid, 0 );
			}
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_ResourceManagement( XmlNode installationNode )
		{
			using ( NestedProgressContext.Measure("InstallProduct_ResourceManagement") )
			{
				OnMeasureInstallProductPreFolderImport(installationNode);
				// Weights: 300 each for folders, data classes and inventory classes, 500 for
				// resource types, 20 for post-data-class SQL, each with its node count.
				NestedProgressContext.EstimateWork( "folders", 300, installationNode.SelectNodes("folders/item").Count );
				NestedProgressContext.EstimateWork( "dataClasses", 300, installationNode.SelectNodes("dataClasses/item").Count );
				NestedProgressContext.EstimateWork( "inventoryClasses", 300, installationNode.SelectNodes("inventoryClasses/item").Count );
				NestedProgressContext.EstimateWork( "resourceTypes", 500, installationNode.SelectNodes("resourceTypes/item").Count );
				NestedProgressContext.EstimateWork( "databasePostDataClasses", 20, installationNode.SelectNodes("databasePostDataClasses/sql").Count);
			}
		}

		protected void InstallProduct_ResourceManagement( XmlNode installationNode )
		{
			using ( NestedProgressContext.Execute( "InstallProduct_ResourceManagement", "Installing Resource Management" ) )
			{
				// Pre-folder hook first, then folders, data classes, inventory classes and
				// resource types as item imports, and last the SQL batches under
				// databasePostDataClasses.
				OnInstallProductPreFolderImport(installationNode);

				using ( NestedProgressContext.Execute( "folders", "Installing folders" ) )
				{
					XmlNodeList folderNodes = installationNode.SelectNodes("folders/item");
					CoreInstaller.InstallItemNodes( folderNodes );
				}

				using ( NestedProgressContext.Execute( "dataClasses", "Installing data classes" ) )
				{
					CoreInstaller.InstallItemNodes( installationNode.SelectNodes("dataClasses/item") );
				}

				using ( NestedProgressContext.Execute( "inventoryClasses", "Installing inventory classes" ) )
				{
					CoreInstaller.InstallItemNodes( installationNode.SelectNodes("inventoryClasses/item") );
				}

				using ( NestedProgressContext.Execute( "resourceTypes", "Installing resource types" ) )
				{
					CoreInstaller.InstallItemNodes( installationNode.SelectNodes("resourceTypes/item") );
				}

				using ( NestedProgressContext.Execute( "databasePostDataClasses", "Running data class SQL" ) )
				{
					XmlNodeList postDataClassSQLBatches = installationNode.SelectNodes("databasePostDataClasses/sql");
					CoreInstaller.InstallSqlNodes( postDataClassSQLBatches );
				}
			}
		}
		/***************************************************************************/
		/***************************************************************************/


		/***************************************************************************/
		/***************************************************************************/
		protected void MeasureInstallProduct_Console( XmlNode installationNode )
		{
			using ( NestedProgressContext.Measure("InstallProduct_Console") )
			{
				NestedProgressContext.EstimateWork( "ConfigureConsoles", 5, installationNode.SelectNodes("consoles/console").Count );
				NestedProgressContext.EstimateWork( "ConfigureConsoleTabMapping", 1, installationNode.SelectNodes("consoleTabs/consoleTab").Count );
				NestedProgressContext.EstimateWork( "ConfigureTabTreeMapping", 2, installationNode.SelectNodes("tabTrees/tabTree").Count );
				NestedProgressContext.EstimateWork( "ConfigureResourceTools", 1, installationNode.SelectNodes("resourceTools/resourceTool").Count );
				NestedProgressContext.EstimateWork( "ConfigureTreeOverrides", 1, installationNode.SelectNodes("treeOverrides/treeOverride").Count );
				NestedProgressContext.EstimateWork( "ConfigureTabs", 2, installationNode.SelectNodes("tabs/tab").Count );
				NestedProgressContext.EstimateWork( "ConfigureManagementTabs", 2, installationNode.SelectNodes("tabs/managementTab").Count );
				NestedProgressContext.EstimateWork( "ConfigureResourceTabs", 2, installationNode.SelectNodes("tabs/resourceTab").Count );
				NestedProgressContext.EstimateWork( "ConfigureComputerResourceTabs", 2, installationNode.SelectNodes("tabs/computerResourceTab").Count );
				NestedProgressContext.EstimateWork( "ConfigureTreeNodes", 200, installationNode.SelectNodes("treeNodes/treeNode").Count );
				NestedProgressContext.EstimateWork( "ConfigureDashboards", 200, installationNode.SelectNodes("dashboards/dashboard").Count );
				NestedProgressContext.EstimateWork( "ConfigureToolbarButtons", 2, installationNode.SelectNodes("toolbarButtons/toolbarButton").Count );
				NestedProgressContext.EstimateWork( "ConfigureConsoleToolbarButtonMapping", 2, installationNode.SelectNodes("consoleToolbarButtons/consoleToolbarButton").Count );
				
				// Weight 0.01 with the quick-start console count.
				NestedProgressContext.EstimateWork( "ConfigureQuickStartConsoles", 0.01, installationNode.SelectNodes("quickStartConsoles/quickStartConsole").Count );
			}
		}

		protected void InstallProduct_Console( XmlNode installationNode )
		{
			// Configures consoles, tree items, tab mappings, resource tools, tree overrides, tabs,
			// tree nodes, dashboards, toolbars, creatable classes, policy actions, agent and
			// discovery UI tabs, agent locales, messaging bindings, data-changed registrations,
			// client message filters and resource-manager menus, in that order. Only tree nodes
			// get their own nested step.
			using ( NestedProgressContext.Execute( "InstallProduct_Console", "Installing Console" ) )
			{
				UIHelper.ConfigureConsoles( installationNode.SelectNodes("consoles/console") );
				CoreInstaller.InstallItemNodes( installationNode.SelectNodes("trees/item") );
				UIHelper.ConfigureConsoleTabMapping( installationNode.SelectNodes("consoleTabs/consoleTab") );
				UIHelper.ConfigureTabTreeMapping( installationNode.SelectNodes("tabTrees/tabTree") );
				UIHelper.ConfigureResourceTools( ProductGuid, installationNode.SelectNodes("resourceTools/resourceTool") );
				UIHelper.ConfigureConsoleToolbarButtonMapping( installationNode.SelectNodes("consoleToolbarButton/consoleToolbarButton") );
				UIHelper.ConfigureTreeOverrides( installationNode.SelectNodes("treeOverrides/treeOverride") );
				UIHelper.ConfigureTabs( installationNode.SelectNodes("tabs/tab") );
				UIHelper.ConfigureManagementTabs( ProductGuid, installationNode.SelectNodes("tabs/managementTab") );
				UIHelper.ConfigureResourceTabs( installationNode.SelectNodes("tabs/resourceTab") );
				UIHelper.ConfigureComputerResourceTabs( installationNode.SelectNodes("tabs/computerResourceTab") );

				using ( NestedProgressContext.Execute( "ConfigureTreeNodes", "Configuring tree nodes" ) )
				{
					XmlNodeList treeNodes = installationNode.SelectNodes("treeNodes/treeNode");
					UIHelper.ConfigureTreeNodes( ProductGuid, treeNodes );
				}
				XmlNodeList dashboards = installationNode.SelectNodes("dashboards/dashboard");
				UIHelper.ConfigureDashboards( ProductGuid, dashboards );
				UIHelper.ConfigureToolbarButtons( installationNode.SelectNodes("toolbarButtons/toolbarButton") );
				// Mappings under consoleToolbarButtons are configured after the toolbar buttons;
				// those under consoleToolbarButton were configured earlier.
				UIHelper.ConfigureConsoleToolbarButtonMapping( installationNode.SelectNodes("consoleToolbarButtons/consoleToolbarButton") );
				PresentationFolder.ConfigureCreatableItemClasses( ProductGuid, installationNode.SelectNodes("userCreatableItemClasses/userCreatableItemClass") );

				XmlNodeList policyActionNodeList = installationNode.SelectNodes( "policyActions/policyAction" );
				PolicyActionHelper.ImportPolicyActions( policyActionNodeList, ProductGuid );

				XmlNodeList agentSettingsTabList = installationNode.SelectNodes( "agentSettingsUI/agentSettingsUITab" );
				Installation.AgentSettingsPolicyHelper.ConfigureUITabs( ProductGuid, agentSettingsTabList );

				XmlNodeList agentInstallationTabList = installationNode.SelectNodes( "agentInstallationUI/agentInstallationUITab" );
				AgentInstallUIHelper.ConfigureUITabs( ProductGuid, agentInstallationTabList );

				XmlNodeList discoveryUITabList = installationNode.SelectNodes( "discoveryUI/discoveryUITab" );
				DiscoveryInstallUIHelper.ConfigureUITabs( ProductGuid, discoveryUITabList );

				XmlNodeList nsAgentLocaleNodeList = installationNode.SelectNodes( "nsAgentLocales/nsAgentLocale" );
				AgentInstallUIHelper.ConfigureNSAgentLocales( ProductGuid, nsAgentLocaleNodeList);

				XmlNodeList nsMessageFilterSubscriberBindingInternalNodeList = 
					installationNode.SelectNodes( "nsMessageFilterSubscriberBindings/nsMessageFilterSubscriberBinding" );
				Brareza.NS.Messaging.NSMessaging.ImportNSMessageFilterSubscriberBindingsInternal( nsMessageFilterSubscriberBindingInternalNodeList );
			
				// DataChanged Message Registrations

				XmlNodeList dataChangedMessageRegNodeList = installationNode.SelectNodes( "resourceDataChangedMessageRegistrations/resourceDataChangedMessageRegistration" );
				ResourceDataChangedMessageMgr.AddDataChangedMessageRegistration( this.ProductGuid, dataChangedMessageRegNodeList );

				XmlNodeList clientMessageFilterNodeList = installationNode.SelectNodes( "clientMessageFilters/clientMessageFilter" );
				ClientMessageFilter.ImportClientMessageFilter( this.ProductGuid, clientMessageFilterNodeList );

				// Add description proc nodes
				XmlNodeList descriptionProcNodeList = installationNode.SelectNodes("RMDescriptionProcs/RMDescriptionProc");
				UIHelper.ConfigureRMDescriptionProcs( ProductGuid, descriptionProcNodeList );
				XmlNodeList descriptionIgnoreFieldNodeList = installationNode.SelectNodes("RMDescriptionIgnoreFields/RMDescriptionIgnoreField");
				UIHelper.ConfigureRMDescriptionIgnoreFields( ProductGuid, descriptionIgnoreFieldNodeList );
				XmlNodeList taskNodeList = installationNode.SelectNodes("RMResourceTypeTasks/RMResourceTypeTask");
				UIHelper.ConfigureRMResourceTypeTasks( ProductGuid, taskNodeList );
				XmlNodeList summaryMenuNodeList = installationNode.SelectNodes("RMResourceTypeSummaryMenus/RMResourceTypeSummaryMenu");
				UIHelper.ConfigureRMResourceTypeSummaryMenus( ProductGuid, summaryMenuNodeList );
				XmlNodeList associationNodeList = installationNode.SelectNodes("RMResourceTypeAssociations/RMResourceTypeAssociation");
				UIHelper.ConfigureRMResourceTypeAssociations( ProductGuid, associationNodeList );
				XmlNodeList resourceTypeViewMenuList = installationNode.SelectNodes("RMResourceTypeViewMenus/RMResourceTypeViewMenu");
				UIHelper.ConfigureRMResourceTypeViewMenus( ProductGuid, resourceTypeViewMenuList );
				XmlNodeList resourceTypeHomeMenuList = installationNode.SelectNodes("RMResourceTypeHomeMenus/RMResourceTypeHomeMenu");
				UIHelper.ConfigureRMResourceTypeHomeMenus( ProductGuid, resourceTypeHomeMenuList );
				XmlNodeList resourceTypeWebPartList = installationNode.SelectNodes("RMResourceTypeWebParts/RMResourceTypeWebPart");
				UIHelper.ConfigureRMResourceTypeWebParts( ProductGuid, resourceTypeWebPartList );
			}
		}
		/***************************************************************************/
		/***************************************************************************/
			
			

		#endregion

		#region Policy Import Methods 

		public Guid[]	OldRolloutPoliciesToKeepGuids
		{
			// Returns a copy when there are entries, so callers cannot change the stored array;
			// the empty array is returned as is.
			get { return m_aguidOldRolloutPoliciesToKeep.Length > 0 ? (Guid[]) m_aguidOldRolloutPoliciesToKeep.Clone() : m_aguidOldRolloutPoliciesToKeep; }
		}

		#endregion

		#region Product Helper Methods 

		/// <returns>The primary ProductInstallation for the Product specified.</returns>
		public static IProductInstallation GetPrimaryProductInstallation(Guid ProductGuid)
		{
			// Loads each installation item of the product, in the order the query returns them,
			// and returns the first whose PrimaryInstallation is true. Returns null when none
			// qualify or none load as IProductInstallation.
			GuidCollection ProductInstallationGuidCollection				= ProductInstallation.GetProductInstallationGuids(ProductGuid);
			
			foreach(Guid ProductInstallationGuid in ProductInstallationGuidCollection)
			{
				IProductInstallation productInstallation = Item.GetItem( ProductInstallationGuid ) as IProductInstallation;
				if ( productInstallation != null && productInstallation.PrimaryInstallation )
				{
					return productInstallation;
				}
			}
			
			return null;
		}

		/// <returns>Returns a GuidCollection of the ProductInstallation nodes under the specific Product Guid.</returns>
		public static GuidCollection GetProductInstallationGuids( Guid ProductGuid )
		{
			// Reads Guids from vProductInstallation for the product. The query has no order by, so
			// callers get database order.
			GuidCollection retVal										= new GuidCollection();

			using ( DatabaseContext databaseContext = DatabaseContext.GetContext() )
			{
				string query = 
				@"
					select [Guid] from [vProductInstallation] where [ProductGuid]=@ProductGuid
				";

				IDbCommand rdrCmd											= databaseContext.CreateCommand( query );

				databaseContext.AddParameter( rdrCmd, "@ProductGuid", DbType.Guid ).Value = ProductGuid;
				
				using ( IDataReader rdr = rdrCmd.ExecuteReader() )
				{
					while(rdr.Read())
					{
						retVal.Add( rdr.GetGuid( 0 ) );
					}
				}
			}
			 
			return retVal;
		}
		#endregion

		#region Private Helper Methods 

			
		/***************************************************************************/
		/***************************************************************************/
		//struct containing relevant product installation values.
		private struct InstalledProductData : System.IComparable
		{
			Guid m_productGuid;
			DateTime m_installedDate;
		
			public InstalledProductData(string installedTime, Guid productGuid)
			{
				// Convert.ToDateTime throws FormatException on text it cannot parse, which makes
				// the ProductInstallationGuids getter fail.
				m_installedDate = Convert.ToDateTime(installedTime);
				m_productGuid = productGuid;
			}

			public Guid ProductGuid
			{
				get
				{ 
					return m_productGuid;
				}

				set
				{
					m_productGuid = value;
				}
			}

			public DateTime InstalledDate
			{
				get
				{ 
					return m_installedDate; 
				}
				set
				{ 
					m_installedDate = value; 
				}
			}

			/// <summary>
			/// Reverses the date comparison so sorting puts later dates first: for T2 after T1, T2
			/// compared with T1 returns -1 and sorts ahead. An object of another type compares as
			/// equal.
			/// </summary>
			public int CompareTo(Object obj)
			{
				if(obj is InstalledProductData)
				{
					int iRetVal = m_installedDate.CompareTo(((InstalledProductData)obj).m_installedDate);
					if(iRetVal > 0)
					   return -1;
					else if(iRetVal < 0)
					   return 1;
					else
					   return 0;
				}
				return 0;								  
			}
		}
		/***************************************************************************/
		/***************************************************************************/

		/***************************************************************************/
		/***************************************************************************/
		private void RaiseConfigurationMessage( ProductConfigurationType configType )
        {        

            try
			{
                // Raises a message carrying ProductGuid and the action. Failures are logged and
                // not rethrown, so the caller's install or uninstall still returns normally.
                ProductConfigurationMessage message = new ProductConfigurationMessage()
                {                    
                    ProductGuid = this.ProductGuid,
                    ProductConfigurationType = configType
                };
                message.Raise();
			}
			catch ( Exception ex )
			{
				EventLog.ReportException( string.Format( 
					"Failed to raise 'product configuration' message: ProductGuid={0}, Action={1}", 
					this.Guid, configType ), ex );
			}
		}
		/***************************************************************************/
		/***************************************************************************/

		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Creates the manager once, under a lock on this instance. ReflectedType of this
				// getter is ProductInstallation, so subclasses get the same resource source.
				lock(this)
				{
					if ( m_resMgr == null )
					{
						m_resMgr = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
					}
				}
				
				return m_resMgr;
			}
		}

		private static Guid[] ParseOldRolloutPoliciesToKeepGuids( XPathNavigator navProductInstallation )
		{
			// Keeps each guid text that TryParseGuid accepts, in document order. Invalid text is
			// logged and skipped, and no matches give an empty array.
			List<Guid>	alistGuids = new List<Guid>();
			Guid parsedGuid;

			foreach( XPathNavigator nav in navProductInstallation.Select ( XE_OLD_ROLLOUT_POLICIES_TOKEEP ) )
			{
				if ( Brareza.Common.Utils.TryParseGuid( nav.Value, out parsedGuid ) )
					alistGuids.Add( parsedGuid );
				else
					EventLog.ReportError( string.Format( "invalid guid >{0}< specified in productInstallation/oldRolloutPoliciesToKeep", nav.Value ));
			}
			return alistGuids.ToArray();
		}

		#endregion

    }
    
}
