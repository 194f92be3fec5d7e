using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Resources;
using System.Net;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;

namespace Brareza.Resource
{
	#region ResourceManagerSummary class
	/// <summary>
	/// Provides resource focused information support.
	/// </summary>

	[Guid("c12c2975-251c-4eda-ac5a-f833d888f832")]
	public class ResourceManagerSummary : MarshalByRefObject
	{
		#region instance members

		/// <summary>
		/// HTML non-breaking spaces, used to indent sub-entries under a device label in the
		/// rendered page.
		/// </summary>
		private const string indent = "&nbsp;&nbsp;&nbsp;";

		[NonSerialized]
		private BrarezaResourceManager m_resMgr = null;
		#endregion

		#region class constructors

		/// <summary>
		/// Empty contructor for remoting.
		/// </summary>
		public ResourceManagerSummary()
		{
		}

		#endregion

		#region instance properties

		private BrarezaResourceManager ResourceMgr
		{
			get
			{
				// The lock makes lazy creation happen at most once per instance under concurrent
				// calls.
				lock (this) // avoid multithreaded race conditions.
				{
					if (m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(GetType());
					}
				}

				return m_resMgr;
			}
		}

		#endregion

		#region instance methods

		/// <summary>
		/// Get localized page name, i.e., display name.
		/// </summary>
		/// <param name="pageName">Page name or file name relative to /Brareza/Resource/ directory</param>
		/// <returns>Localized page name for display</returns>

		public string GetPageDisplayName(string pageName)
		{
			BrarezaResourceManager rm = ResourceMgr;

			// Page names are matched without regard to case after trimming, and only "basic" and
			// "full" are accepted.
			if ( String.Compare(pageName.Trim(), "basic", true) == 0 )
				return rm.GetString("BasicPageDisplayName");
			else if ( String.Compare(pageName.Trim(), "full", true) == 0 )
				return rm.GetString("FullPageDisplayName");
			else
				throw new ArgumentException("Unknown page", "pageName");
		}

		/// <summary>
		/// Over-load to provide a default behaviour of not returning
		/// sections with no entries with data.
		/// </summary>
		/// <param name="pageName">Name of page to generate</param>
		/// <param name="resourceGuid">Guid of resource to generate a page for</param>
		/// <returns></returns>
		public ResourceManagerSection[] GetPage( string pageName, Guid resourceGuid )
		{
			// The defaults leave out empty sections and log section failures rather than throwing.
			return GetPage(pageName, resourceGuid, false, true);
		}
		/// <summary>
		///	Returns a page consisting of sections and each section contains page elements, i.e., page entries
		/// </summary>
		/// <param name="pageName">Page name or file name relative to /Brareza/Resource/ directory</param>
		/// <param name="resourceGuid">Platform resource guid</param>
		/// <param name="includeEmptySections">flag to include sections with no entries with data.</param>
		/// <returns>Array of page sections, i.e., ResourceManagerSection[]</returns>
		public ResourceManagerSection[] GetPage(string pageName, Guid resourceGuid, bool includeEmptySections, bool logExceptionsOnly)
		{
			// An empty page name throws ArgumentNullException, while a name that is only
			// whitespace reaches the compare and is rejected as unknown.
			if (string.IsNullOrEmpty(pageName)) {
				throw new ArgumentNullException("pageName");
			}

			BrarezaResourceManager rm;

			using (var context = DatabaseContext.GetContext())
			{
				rm = ResourceMgr;

				Section[] sections;

				// build array of sections for the requested page
				if ( String.Compare(pageName.Trim(), "basic", true) == 0 )
				{
					sections = new Section[] 
						{ 
							new Section(GetBasicPageGeneralSection),
							new Section(GetBrarezaAgentDetailsSection),
							new Section(GetBasicPageNetworkSection),
						};
				}
				else if ( String.Compare(pageName.Trim(), "full", true) == 0 )
				{
					sections = new Section[] 
						{ 
							new Section(GetBasicPageGeneralSection),
							new Section(GetFullPageIdentificationSection),
							new Section(GetBrarezaAgentDetailsSection),
							new Section(GetFullPageHardwareSection),
							new Section(GetBasicPageNetworkSection),
							new Section(GetFullPageDrivesSection),
							new Section(GetFullPageMemoryModulesSection),
							new Section(GetFullPageMicrosoftHotfixesSection),
							new Section(GetFullPageLicencedProgramsSection),
						};
				}
				else
					throw new ArgumentException("Invalid or unknown page");

				ArrayList list = new ArrayList();

				// now build the list of sections to send in the event of -success-
				foreach (Section section in sections)
				{
					try
					{
						// Each section runs inside its own try block so that one failing section,
						// for example when an inventory solution is missing, does not stop the
						// others when only logging is requested.
						ResourceManagerSection sectionDetails = section(resourceGuid, rm);

						if (sectionDetails == null) {
							throw new Exception(String.Format("Section '{0}' returned null section", section.Method.Name));
						}

						// For each page object in the section, check that the section has values
						bool hasContent = false;
						// A section counts as having content when at least one entry has a value
						// that is not only spaces. Labels alone do not count.
						foreach(SectionEntry pageObject in sectionDetails.SectionEntries)
						{
							string pageObjectValue = string.Empty;
							if (!String.IsNullOrEmpty(pageObject.Value))
								pageObjectValue = pageObject.Value.TrimStart(new char[]{' '});
							if(pageObjectValue.Length > 0)
							{
								hasContent = true;
								break;
							}
						}

						// Assuming there is content in at least one page object, include it
						// Or, 
						// If explicitly configured to include sections with no values, then include
						if(includeEmptySections || hasContent)
						{
							list.Add(sectionDetails);
						}
					}
					catch (Exception exp)
					{
						if (logExceptionsOnly) {
							EventLog.ReportException(EventLog.SEVERITY_WARNING, String.Format("Section '{0}' construction failed. This is expected if Inventory and other solutions are not installed.", section.Method.Name), exp);
						} else {
							// When not just logging, the first failing section aborts the whole
							// page and the inner exception is kept.
							throw new Exception(String.Format("Section '{0}' construction failed: {1}", section.Method.Name, exp.Message), exp);
						}
					}
				}

				return (ResourceManagerSection[])list.ToArray(typeof(ResourceManagerSection));
			}
		}

		/// <summary>
		/// Get a display friendly resource name for a resource guid
		/// </summary>
		/// <param name="resourceGuid">The resource guid to look up</param>
		/// <returns>Symmetrical resource name (no imitation culture)</returns>
		public string GetResourceName (Guid resourceGuid) 
		{
			string ret;
			using (var context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand) context.CreateCommand();

				// The view name comes from the database and is run through dynamic SQL. Any "]" is
				// doubled so that the bracketed identifier stays closed, and the guid is passed as
				// a parameter. If no row matches, null is converted to an empty string.
				cmd.CommandText = @"  DECLARE @ViewName nvarchar(250);
                    DECLARE @SQLString nvarchar(500);
                    DECLARE @ParmDefinition nvarchar(500);

                    SET @ViewName = (SELECT TOP 1 ResourceItemViewName FROM ResourceType WHERE Guid IN (SELECT ResourceTypeGuid FROM ItemResourceType WHERE Guid = @Guid));
                    SET @SQLString =
                         N'SELECT TOP 1 Name FROM dbo.[' + replace(@ViewName,']',']]') + N'] WHERE Guid = @id';
                    SET @ParmDefinition = N'@id uniqueIdentifier';
                    EXECUTE sp_executesql @SQLString, @ParmDefinition, @id = @Guid;";
				cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
				ret = Convert.ToString(cmd.ExecuteScalar());
			}
			return ret;
		}

		#endregion

		#region page sections delegate declaration

		/// <summary>
		/// Delegate for functions returning page sections given resource guid.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <param name="rm">Resource manager provided by caller with correct culture context</param>
		/// <returns>Page section</returns>
		protected delegate ResourceManagerSection Section(Guid resourceGuid, ResourceManager rm);

		#endregion

		#region indirect page section construction methods

		/// <summary>
		/// Construct drives section. Process:
		/// 1. Add each drive under Local Disk label.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Drives page section</returns>
		protected ResourceManagerSection GetFullPageDrivesSection(Guid resourceGuid, ResourceManager rm)
		{
			if (rm == null) {
				throw new ArgumentNullException("rm");
			}

			ResourceManagerSection rs = null;
			ArrayList elements = null;
			string driveDesc;
			string capacity = string.Empty;

			try
			{
				// A dirty read is used for this read-only display query, so values may reflect
				// uncommitted inventory.
				using (DatabaseContext context = DatabaseContext.GetContext(false, System.Data.IsolationLevel.ReadUncommitted))
				using (IDbCommand cmd = (SqlCommand) context.CreateCommand())
				{
					elements = new ArrayList();

					cmd.CommandText =
						@"select count(*)
						from INFORMATION_SCHEMA.VIEWS
						where TABLE_NAME = 'vHWLogicalDisk'";

					// The view only exists when logical disk inventory is installed, so its
					// absence yields an empty drives section rather than a query error.
					bool drivesInventoried = ((int)cmd.ExecuteScalar() == 1);

					if (drivesInventoried)
					{
						context.AddParameter(cmd, "@ResourceGuid",
							SqlDbType.UniqueIdentifier).Value = resourceGuid;

						cmd.CommandText =
							@"select 
								[Name],
								[Description],
								[Size (Bytes)],
								[Free Space (Bytes)],
								[File System]
							from vHWLogicalDisk
							where _ResourceGuid=@ResourceGuid";


						using (IDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								driveDesc = Convert.ToString(reader["Description"]).Trim();

								// we don't show network drives
								if (String.Compare(driveDesc, "Network Connection", true) != 0)
								{
									// insert a line break between drives
									if (elements.Count > 0)
										elements.Add(new SectionEntry("&nbsp;", "&nbsp;"));

									elements.Add(new SectionEntry(rm.GetString("LocalDiskLabel"), Convert.ToString(reader["Name"])));

									if (reader["Size (Bytes)"] != DBNull.Value)
									{
										// display size in megabytes.  1048576 = (1024 ^ 2) = bytes per MB
										double size = Math.Round((Convert.ToDouble(reader["Size (Bytes)"]) / 1048576), 2);
										capacity = Convert.ToString(size);
									}
                    
									// Capacity stays empty when the size is null, and then the
									// drive description is shown in its place; free space is added
									// only when a size exists.
									if (String.IsNullOrEmpty(capacity))
									{
										capacity = "(" + driveDesc + ")";
									}
									else
									{
										if (reader["Free Space (Bytes)"] != DBNull.Value)
										{
											// as above for displaying capacity
											double freeSize = Math.Round((Convert.ToDouble(reader["Free Space (Bytes)"]) / 1048576), 2);
											capacity += " ("+freeSize.ToString()+rm.GetString("FreeSuffix")+")";
										}
									}

									elements.Add(new SectionEntry(indent+rm.GetString("CapacityLabel"), capacity));

									elements.Add(new SectionEntry(
										indent+rm.GetString("FileSystemLabel"), Convert.ToString(reader["File System"])));

									// reset our variables for each drive
									driveDesc = string.Empty;
									// Capacity must be cleared for each drive, or a drive with a
									// null size would show the previous drive's capacity.
									capacity = string.Empty;
								}
							}
						}
					}
				}

				rs = new ResourceManagerSection(
					rm.GetString("DrivesSectionHeading"),
					(SectionEntry[])elements.ToArray(typeof(SectionEntry)),
					"/Brareza/Images/rm_HDD.gif");
			}
			catch (Exception exp)
			{
				EventLog.ReportException("An error occurred populating the drives section", exp);
				throw;
			}

			return rs;

		}

		protected ResourceManagerSection GetBasicPageGeneralSection(Guid resourceGuid, ResourceManager rm)
		{
			// User resources get a different set of fields, so the computer queries below apply
			// only to non-user resources.
			if ( IsUserResource(resourceGuid) ) return GetBasicPageGeneralSectionUser(resourceGuid, rm);

			SqlCommand cmd;
			string[] inventoryClassNames = new string[] 
				{
					"BrireRen AC TCPIP", 
					"BrireRen AC Identification", 
					"BrireRen AC Primary User",
                    "OS Timezone"
				};
			SqlDataReader reader = null;
			SectionEntry[] sectionElements = null;
			string[] tableNames;
			string[] pageEntryLabels = new string[]
				{
					"ResourceNameLabel", 
					"DomainLabel",
					"SiteLabel",
					"FullyQualifiedNameLabel",
					"PrimaryUserLabel",
					"LoggedOnUserLabel",
					"OSLabel",
					"OSLanguageLabel",
                    "TimeZoneLabel"
				};
			DateTime clientDate = DateTime.MinValue;
			string fqn;
			string creationMonthName;
			string clientDateStr;
            string timeZone;
			int sectionElemIndex;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
			
				sectionElements = new SectionEntry[pageEntryLabels.Length];

				// setup the page entries
				for(sectionElemIndex=0;sectionElemIndex < pageEntryLabels.Length;sectionElemIndex++)
				{
					sectionElements[sectionElemIndex] = 
						new SectionEntry(rm.GetString(pageEntryLabels[sectionElemIndex]), "");
				}

				tableNames = LookupTableNames(inventoryClassNames);

				// Get our "general" section entries from the DB
				cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
				cmd.Parameters.Add("@CultureCode", SqlDbType.NVarChar, 16).Value = System.Globalization.CultureInfo.CurrentUICulture.Name;
				cmd.CommandText =
					@"
                        select TOP 1 [Resource name] = isnull( os.[Name], item.[Name]),
						[Domain]        = isnull( os.[Domain],  N''),
						[Site]          = isnull( s.[Name],   N''), 
						[Last Logged On User] = isnull( [Last Logon Domain] + N'\', N'' ) + isnull( [Last Logon User], N'' ),
						CASE when ( [OS Revision] IS NOT NULL AND [OS Revision] <> N'' ) THEN
							isnull( [OS Name], N'' ) + N' ' + isnull( [OS Version] , N'' ) + N' ' + isnull( [OS Type], N'' ) + N' (' + [OS Revision] + N')'
						ELSE 
							isnull( [OS Name], N'' ) + N' ' + isnull( [OS Version] , N'' ) + N' ' + isnull( [OS Type], N'' )					
						END as [Operating System]
						from vRM_Network_Resource r 
							JOIN [vRM_Network_Resource_Item] item on item.[Guid] = r.[Guid]
							LEFT OUTER JOIN Inv_BrireRen_AC_Identification os on os.[_ResourceGuid] = r.[Guid] 
							LEFT OUTER JOIN [vSource] s on item.[OwnerNSGuid]=s.[Guid]
                        where r.Guid = @ResourceGuid
                        ";

				using (reader = cmd.ExecuteReader())
				{
					// A computer that has no network resource row makes the whole section fail;
					// GetPage then logs this or rethrows, depending on logExceptionsOnly.
					if (!reader.Read()) {
						throw new ArgumentException("No record found for resource", "resourceGuid");
					}

					string loggedOnUser = Convert.ToString(reader[3]).Trim();
					// The SQL adds a backslash after the domain, so when the domain is null the
					// value begins with "\" and this strips it. Example: "\jdoe" becomes "jdoe".
					if(loggedOnUser.IndexOf("\\")==0)
						loggedOnUser=loggedOnUser.Substring(1);

					// The indexes follow pageEntryLabels. Index 4 (primary user), 7 (language) and
					// 8 (time zone) are filled by the later queries and stay empty when their
					// tables are missing.
					sectionElements[0].Value = Convert.ToString(reader[0]);
					sectionElements[1].Value = Convert.ToString(reader[1]);
					sectionElements[2].Value = Convert.ToString(reader[2]);
				    sectionElements[5].Value = loggedOnUser;
				    sectionElements[6].Value = Convert.ToString(reader[4]);
				}

				// Get the FQN - this combines data from vRM_Network_Resource, Inv_BrireRen_AC_TCPIP
				if (tableNames[0] != null)
				{
					cmd.CommandText =
						@"
                            select TOP 1 [Fully qualified name] = isnull( [Host Name] + N'.' , N'' ) + isnull( [Primary DNS Suffix] , N'' )
							  from vRM_Network_Resource r 
							  LEFT OUTER JOIN " + tableNames[0] + @" a ON a._ResourceGuid = r.Guid  
							  LEFT OUTER JOIN Inv_BrireRen_AC_Identification i on i._ResourceGuid = r.Guid
							  where r.Guid = @ResourceGuid
                            ";

					fqn = Convert.ToString(cmd.ExecuteScalar()).Trim();

					// When the DNS suffix is null the SQL still appends ".", so "host." has the
					// trailing dot trimmed to "host".
					if ((fqn.Length > 0) && fqn[fqn.Length-1] == '.')
					{
						fqn = fqn.Remove(fqn.Length-1, 1);
					}

					sectionElements[3].Value = fqn;
				}

				if (tableNames[1] != null)
				{
					cmd.CommandText =
						@"
                        select TOP 1 [OS Language] = c.LocalizedName, [Client Date]
						from vRM_Network_Resource r 
							LEFT OUTER JOIN Inv_BrireRen_AC_Identification i	
								on r.Guid = i._ResourceGuid
							left join vCultureLocalizedName c
								on c.PrimaryLanguageId=i.[Install Primary Language] and c.SubLanguageId=i.[Install Sub Language]
									and c.LocalizingCulture = @CultureCode
						where r.Guid = @ResourceGuid
                        ";

					using (reader = cmd.ExecuteReader())
					{
						// The language and the client date are set only when both are non-null, so
						// a null date leaves clientDate at MinValue and the primary user lookup is
						// skipped.
						if (reader.Read() && !(reader[0] is DBNull) && !(reader[1] is DBNull))
						{
							sectionElements[7].Value = (string) reader[0];
							clientDate = Convert.ToDateTime(reader[1]);
						}
					}

					if (tableNames[2] != null)
					{
						// we need to determine the month of creation for the ussd agent
						if (clientDate != DateTime.MinValue)
						{
							// The month is given as an English name because the primary user table
							// is filtered by a Month column in that form. The default branch
							// cannot be reached, since Month is always 1 to 12.
							switch (clientDate.Month.ToString())
							{
								case "1":
									creationMonthName = "January";
									break;
								case "2":
									creationMonthName = "February";
									break;
								case "3":
									creationMonthName = "March";
									break;
								case "4":
									creationMonthName = "April";
									break;
								case "5":
									creationMonthName = "May";
									break;
								case "6":
									creationMonthName = "June";
									break;
								case "7":
									creationMonthName = "July";
									break;
								case "8":
									creationMonthName = "August";
									break;
								case "9":
									creationMonthName = "September";
									break;
								case "10":
									creationMonthName = "October";
									break;
								case "11":
									creationMonthName = "November";
									break;
								case "12":
									creationMonthName = "December";
									break;
								default:
									creationMonthName = null;
									break;
							}

							if (creationMonthName != null)
							{
								// This parameter is added to the shared command, which is safe
								// because each query on the command is built fresh.
								cmd.Parameters.Add("@Month", SqlDbType.VarChar).Value = creationMonthName;

								cmd.CommandText =
									@"
                                        select TOP 1 [Primary User] = isnull( [a].[Domain] + N'\' , N'' ) + isnull( [User] , N'' )
											from vRM_Network_Resource r 
											LEFT OUTER JOIN " + tableNames[2] + @" a ON a._ResourceGuid = r.Guid  
											LEFT OUTER JOIN Inv_BrireRen_AC_Identification i on r.Guid = i._ResourceGuid
											where r.Guid = @ResourceGuid and a.Month = @Month
                                        ";

								clientDateStr = Convert.ToString(cmd.ExecuteScalar()).Trim();
								if(clientDateStr.IndexOf("\\") == 0)
									sectionElements[4].Value = clientDateStr.Substring(1); 
								else 
									sectionElements[4].Value = clientDateStr;
							}
						}
					}
				}

				if (tableNames[3] != null)
				{
					cmd.CommandText =
						@"
                        select TOP 1 isnull( [Standard Name] , N'' )
						from vRM_Network_Resource r 
						  LEFT OUTER JOIN " + tableNames[3] + @" a ON a._ResourceGuid = r.Guid  
						  LEFT OUTER JOIN Inv_BrireRen_AC_Identification i on r.Guid = i._ResourceGuid
						where r.Guid = @ResourceGuid
                        ";

					timeZone = Convert.ToString(cmd.ExecuteScalar());
					
					sectionElements[8].Value = timeZone;
				}
			}

			return new ResourceManagerSection(
				rm.GetString("GeneralSectionHeading"), sectionElements, "/Brareza/Images/rm_G5_SideOpen.gif");
		}

		/// <summary>
		/// Section method for a "General" section for a User resource type
		/// </summary>
		/// <param name="resourceGuid">The guid</param>
		/// <param name="rm">a resource manager</param>
		/// <returns>"General" Resource Manager Section</returns>
		protected ResourceManagerSection GetBasicPageGeneralSectionUser(Guid resourceGuid, ResourceManager rm) 
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
			
				SectionEntry[] sectionElements = null;
				
				string[] pageEntryLabels = new string[]
				{
					"ResourceNameLabel", 
					"OfficeLocationLabel",
					"EmailLabel",
					"JobTitleLabel",
					"DepartmentLabel"
				};
	
				// setup the page entries
				sectionElements = new SectionEntry[pageEntryLabels.Length];

				for(int sectionElemIndex=0;sectionElemIndex < pageEntryLabels.Length;sectionElemIndex++)
				{
					sectionElements[sectionElemIndex] = 
						new SectionEntry(rm.GetString(pageEntryLabels[sectionElemIndex]), string.Empty);
				}

				// Create command for data access

				SqlCommand cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
				cmd.CommandText =@"
					select u.[Display Name], u.[Office Location], u.[Email], u.[Job Title], u.[Department]
					from vUser u
					where u.Guid = @ResourceGuid
				";

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						// The five ordinals match the five selected columns and the five labels in
						// order. If no user row is found, all values are left empty.
						for(int sectionElemIndex=0;sectionElemIndex < 5;sectionElemIndex++)
						{
							sectionElements[sectionElemIndex].Value = reader.IsDBNull(sectionElemIndex) ?
								string.Empty : reader.GetString(sectionElemIndex);
						}
					}
				}

				return new ResourceManagerSection(
					rm.GetString("GeneralSectionHeading"), sectionElements, 
					"/Brareza/Images/rm_user.gif");
			}
		}

		/// <summary>
		/// Construct hardware section. Process:
		/// 1. Add manufacturer and model under Computer label.
		/// 2. Add processor count and processor manufacturer, clock speed under Processor label.
		/// 3. Add megabytes under RAM label.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Hardware page section</returns>
		protected ResourceManagerSection GetFullPageHardwareSection(Guid resourceGuid, ResourceManager rm)
		{
			if(rm == null)
			{
				throw new ArgumentNullException("rm");
			}

			ResourceManagerSection rs = null;
			SectionEntry[] sectionEntries = null;
            string[] pageEntryLabels = new string[]{"ComputerManufacturerLabel","ModelLabel","ProcessorCountLabel","ProcessorLabel","RAMLabel"};
			
			try
			{
				string model;
				string type;
				double speed;
				string speedunit;
				double ram;
				string ramunit;
				bool hwInventoryExists;
				using (DatabaseContext context = DatabaseContext.GetContext(false, System.Data.IsolationLevel.ReadUncommitted))
				{
					// setup the page entries
					sectionEntries = new SectionEntry[pageEntryLabels.Length];
					for(int sectionElemIndex=0;sectionElemIndex < pageEntryLabels.Length;sectionElemIndex++)
					{
						sectionEntries[sectionElemIndex] = 
							new SectionEntry(rm.GetString(pageEntryLabels[sectionElemIndex]), string.Empty);
					}

					using (IDbCommand cmd = (SqlCommand) context.CreateCommand())
					{
						cmd.CommandText =
							@"SELECT COUNT(*) FROM 
		                        (SELECT 1 FROM INFORMATION_SCHEMA.VIEWS 
		                         WHERE TABLE_NAME='vHWProcessor' 
			                        OR TABLE_NAME='vHWComputerSystem' 
			                        OR TABLE_NAME='vHWPhysicalMemory'
		                         UNION ALL SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Inv_HW_Computer_System') a(a)";

						// The count is 4 only when all three views and the table exist. Each name
						// appears at most once in those schema views, so any missing object leaves
						// the count below 4 and the section stays empty.
						hwInventoryExists = ((int)cmd.ExecuteScalar() == 4);

						if (hwInventoryExists)
						{
							context.AddParameter(cmd, "@ResourceGuid",
								SqlDbType.UniqueIdentifier).Value = resourceGuid;

							// Get our "Hardware" section entries from the DB

							cmd.CommandText =
                                @"select isnull(p1.[Model], '') as [Type], 
									p1.[Max Clock Speed (Mega-hertz)] as [Speed], 
									cs.[Number Of Processors] as [Number],
									cs.[Manufacturer],
									cs.[Model],
									cs.[Device ID],
									cs.[Number Of Processors] [Processor count],
									ihcs.[Total Physical Memory (Bytes)] as [RAM]
								from vHWProcessor p1
                                inner join Inv_HW_Computer_System ihcs on
									p1._ResourceGuid = ihcs._ResourceGuid
								inner join vHWComputerSystem cs on
									p1._ResourceGuid = cs._ResourceGuid
									and cs._ResourceGuid = @ResourceGuid";

							using (IDataReader reader = cmd.ExecuteReader())
							{
								if (reader.Read())
								{
									// Model
									model = string.Empty;

									type = Convert.ToString(reader["Model"]).Trim();
									if (String.Compare(type, "Data not accessible", true) != 0 &&
										String.Compare(type, "Not Found", true) != 0)
									{
										model = type;
									}

									// ManuFacturer
									sectionEntries[0].Value = Convert.ToString(reader["Manufacturer"]);

									// Model
									sectionEntries[1].Value = model;

									// Processor count
									sectionEntries[2].Value = Convert.ToString(reader["Number"]);

									// Processor speed
									speed = Convert.ToDouble(reader["Speed"]);
									speedunit = " MHz";
									// Speeds of 1000 MHz and above are shown in GHz to two
									// decimals. Example: 2394 MHz becomes 2.39 GHz.
									if (speed >= 1000)
									{
										speed = Math.Round((speed / 1000), 2);
										speedunit = " GHz";
									}

									sectionEntries[3].Value = 
										Convert.ToString(reader["Type"]).Trim() + " " +
										speed + speedunit;

									// RAM
									if (reader["RAM"] != DBNull.Value)
									{
										ram = ConvertBytesToMB(Convert.ToDouble(reader["RAM"]));
										ramunit = " MB";
										sectionEntries[4].Value = ram.ToString() + ramunit;
									}
								}
							}
						}
					}
				}

				rs = new ResourceManagerSection(rm.GetString("HardwareSectionHeading"),
												sectionEntries,
												"/Brareza/Images/rm_hardware.gif");
			}
			catch (Exception exc)
			{
				EventLog.ReportException("An error occurred populating the hardware section", exc);
				throw;
			}

			return rs;
		}

        /// <summary>
        /// Divides by 1024 twice, so the result is in binary megabytes. Example: 8589934592 bytes
        /// gives 8192.
        /// </summary>
        private double ConvertBytesToMB(Double bytes)
        {
			  // 6.1 ASDK says base multiple off 1024 and use binary units.  So if this ever needs to change, change here
            return bytes / 1024 / 1024;
        }

		/// <summary>
		/// Construct identification section. Process:
		/// 1) Display the device serial number, guid  -- process change - guid is now the "resource guid" and not the device guid
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Identification page section</returns>
		protected ResourceManagerSection GetFullPageIdentificationSection(Guid resourceGuid, ResourceManager rm)
		{
			if ( IsUserResource(resourceGuid) ) return GetBasicPageIdentificationSectionUser(resourceGuid, rm);

			SqlCommand cmd;
			SqlDataReader reader = null;
			ResourceManagerSection rs = null;
			SectionEntry[] sectionEntries = null;
			string[] pageEntryLabels = new string[] 
				{"SerialNumberLabel", 
					"DeviceIDLabel",
					"GUIDLabel"};

			bool hwInventoryExists;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				cmd = (SqlCommand) context.CreateCommand();

				// Determine if hardware inventory exists
				cmd.CommandText =
					@"select count(*)
					from INFORMATION_SCHEMA.VIEWS
					where TABLE_NAME = 'vHWComputerSystem'";

				hwInventoryExists = ((int)cmd.ExecuteScalar() == 1);

				if (hwInventoryExists)
				{
					// setup the page entries
					sectionEntries = new SectionEntry[pageEntryLabels.Length];
					for(int sectionElemIndex=0;sectionElemIndex < pageEntryLabels.Length;sectionElemIndex++)
					{
						sectionEntries[sectionElemIndex] = 
							new SectionEntry(rm.GetString(pageEntryLabels[sectionElemIndex]), string.Empty);
					}

					cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;

					// Get our "Identification" section entries from the DB
					cmd.CommandText =
						@"select isnull( a.[Identifying Number], N'') as [Identifying Number], 
							isnull( a.[Device ID], N'' ) as [Device ID]
						from vHWComputerSystem a 
						where a._ResourceGuid = @ResourceGuid";

					using (reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							// serial number
							sectionEntries[0].Value = Convert.ToString(reader[0]);

							// device id
							sectionEntries[1].Value = Convert.ToString(reader[1]);
							// The "B" format wraps the guid in braces.
							sectionEntries[2].Value = resourceGuid.ToString("B");
						}
					}
		
					rs = new ResourceManagerSection(rm.GetString("IdentificationSectionHeading"), sectionEntries,
						"/Brareza/Images/rm_DogTag.gif");
				}
				else
				{
					// With no hardware inventory the section has no entries, so it is dropped
					// unless empty sections are requested.
					rs = new ResourceManagerSection(
						rm.GetString("IdentificationSectionHeading"), new SectionEntry[0],
						"/Brareza/Images/rm_DogTag.gif");
				}
			}

			return rs;
		}

		/// <summary>
		/// Construct identification section for user resource. Process:
		/// 1) Display the device serial number or guid
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Identification page section</returns>
		protected ResourceManagerSection GetBasicPageIdentificationSectionUser(Guid resourceGuid, ResourceManager rm)
		{

			SectionEntry[] sectionEntries = new SectionEntry[1];
			// A user has no hardware record, so only the resource guid is shown.
			sectionEntries[0]=new SectionEntry(rm.GetString("ResourceGUIDLabel"), resourceGuid.ToString());

			ResourceManagerSection rs = new ResourceManagerSection(rm.GetString("IdentificationSectionHeading"), sectionEntries,
				"/Brareza/Images/rm_DogTag.gif");

			return rs;
		}

		/// <summary>
		/// Construct network section. Process:
		/// 1) Get all network cards (Division is by device)
		/// 1a) Append (DHCP) or (Static) to IP address value for IPv4 only.
		/// 2) Filter and compose info associated with each network card. Info include: MAC, IP Address, Subnet Mask and Default Gateway.
		/// 3) Repeat info before moving onto another network card.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Network page section</returns>
		protected ResourceManagerSection GetBasicPageNetworkSection(Guid resourceGuid, ResourceManager rm)
		{
			SqlCommand cmd;
			string[] inventoryClassNames = new string[2] { "BrireRen AC TCPIP", "BrireRen AC TCPIPv6" };
			SqlDataReader reader = null;
			ResourceManagerSection rs;
			ArrayList elements = null;
			string[] tableNames;
           bool? dhcpEnabled = null;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				elements = new ArrayList();

				tableNames = LookupTableNames(inventoryClassNames);

				// what we're fetching in this query
				// Device - this is the network card name - i.e Intel Pro 100
				// Mac Address
				// IP Address
				// Subnet mask
				// Subnet
				// Gateway
				// DNS servers
				// WINS
				// Set up the command
				cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
				if (!string.IsNullOrEmpty(tableNames[0]))
				{
					string sql =
						@"select [Device], [MAC Address], [IP Address], [DHCPEnabled], [Subnet Mask], 
[Subnet], [Default Gateway], [DNS Server 1], [DNS Server 2], [DNS Server 3],
[Primary WINS Server], [Secondary WINS Server]
from vRM_Network_Resource r
LEFT OUTER JOIN " + tableNames[0] + @" a ON a._ResourceGuid = r.Guid  
LEFT OUTER JOIN Inv_BrireRen_AC_Identification i on r.Guid = i._ResourceGuid
where r.Guid = @ResourceGuid";

					if (!string.IsNullOrEmpty(tableNames[1]))
					{
						// UNION removes duplicate rows, and the IPv6 branch fills the IPv4-only
						// columns with constants so that both branches have matching columns.
						sql += @"
union
select 
[Device], [MAC Address], [IP Address], [DHCPEnabled] = 0, [Subnet Mask] = '', 
[Subnet] = '', [Default Gateway] = '', [DNS Server 1], [DNS Server 2], [DNS Server 3],
[Primary WINS Server] = '', [Secondary WINS Server] = ''
from vRM_Network_Resource r
RIGHT OUTER JOIN " + tableNames[1] + @" ipv6 ON ipv6._ResourceGuid = r.Guid
LEFT OUTER JOIN Inv_BrireRen_AC_Identification i on r.Guid = i._ResourceGuid
where r.Guid = @ResourceGuid";
					}

					cmd.CommandText = sql;

					using (reader = cmd.ExecuteReader())
					{
						string ipAddress;
						bool ipv4;
						IPAddress ipaddr;
						
						while (reader.Read())
						{
							// separate by two line breaks, we want a one line break after each network card in the section
							if (elements.Count > 0)
								elements.Add(new SectionEntry("&nbsp;", "&nbsp;"));

							elements.Add(new SectionEntry(
								rm.GetString("NetworkCardLabel"), Convert.ToString((reader[0] is DBNull) ? string.Empty : reader[0])));

							elements.Add(new SectionEntry(indent+rm.GetString("MACAddressLabel"),
								Convert.ToString((reader[1] is DBNull) ? string.Empty : reader[1])));

                            dhcpEnabled = (reader[3] is DBNull) ? (bool?)null : Convert.ToBoolean(reader[3]);

                            ipAddress = reader[2] is DBNull ? string.Empty : reader[2].ToString();
                            ipv4 = true;
                            // Addresses that do not parse produce no IP entry and keep ipv4 set to
                            // true, so the subnet, gateway and WINS entries are still shown.
                            if (IPAddress.TryParse(ipAddress, out ipaddr))
                            {
                                ipv4 = ipaddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
                                // The DHCP or static suffix is added only to IPv4 addresses, and
                                // only when the flag is not null.
                                if(ipv4 && dhcpEnabled.HasValue) ipAddress = ipAddress + (dhcpEnabled.Value ? rm.GetString("UsingDHCPSuffix") : rm.GetString("StaticSuffix"));
                                elements.Add(new SectionEntry(indent + rm.GetString(ipv4 ? "IPv4AddressLabel" : "IPv6AddressLabel"), ipAddress));
                            }

							if(ipv4)
							{
                                elements.Add(new SectionEntry(indent + rm.GetString("SubnetMaskLabel"),
                                    reader[4] is DBNull ? string.Empty : reader[4].ToString()));

								elements.Add(new SectionEntry(indent+rm.GetString("DefaultGatewayLabel"), 
									reader["Default Gateway"] is DBNull ? string.Empty : reader["Default Gateway"].ToString()));
							}

							string dns = string.Empty;
							string addrprefix = "DNS Server ";
							string dnsAddress;

							// Columns "DNS Server 1" to "DNS Server 3" are joined with commas, and
							// empty ones are skipped.
							for(int i=1;i<4;i++)
							{
								dnsAddress = Convert.ToString( (reader[addrprefix+i.ToString()] is DBNull)?string.Empty:reader[addrprefix+i.ToString()]);

								if (dnsAddress.Length > 0)
								{
									if (dns.Length > 0)
										dns+=", ";
									dns+=dnsAddress;
								}
							}

							elements.Add(new SectionEntry(indent+rm.GetString("DNSLabel"), dns));

							if(ipv4)
							{
								// only add WINS if we're not a blank ipv6 card...
								string wins = string.Empty;
								string winsAddress;

								// Ordinals 10 and 11 are the primary and secondary WINS columns in
								// the select list, so reordering those columns breaks this loop.
								for(int i=10;i<12;i++)
								{
									winsAddress = Convert.ToString( (reader[i] is DBNull)?string.Empty:reader[i]);

									if (winsAddress.Length > 0)
									{
										if (wins.Length > 0)
											wins+=", ";
										wins+=winsAddress;
									}
								}
								elements.Add(new SectionEntry(indent+rm.GetString("WINSLabel"), wins));
							}
						}
					}
				}
			}

			rs = new ResourceManagerSection(rm.GetString("NetworkSectionHeading"),
											(SectionEntry[])elements.ToArray(typeof(SectionEntry)),
											"/Brareza/Images/rm_LAN.gif");

			return rs;
		}
		
		/// <summary>
		/// Construct licenced programs section. Process:
		/// 1) List each software component name and version in section.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Licenced programs page section</returns>
		protected ResourceManagerSection GetFullPageLicencedProgramsSection(Guid resourceGuid, ResourceManager rm)
		{
			SqlCommand cmd;
			string[] inventoryClassNames = new string[2] {"AddRemoveProgram", "Software Component"};
			SqlDataReader reader = null;
			ResourceManagerSection rs;
			ArrayList elements = null;
			string[] tableNames;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				elements = new ArrayList();

				tableNames = LookupTableNames(inventoryClassNames);

				// Set up the command
				cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;

				// Both class tables are needed for the join; if either is missing, the section is
				// empty.
				if (tableNames[0] != null && tableNames[1] != null)
				{
					cmd.CommandText =
						@"select isnull(a.[DisplayName], '') as [Display Name], ('v' + isnull(b.[Version], '')) as [Version]
						from " + tableNames[0] + @" a 
						inner join vInstalledItem i
							on a._ResourceGuid = i.Guid
							and a._ResourceGuid = @ResourceGuid
							and a.Hidden = 0
						left join " + tableNames[1] + @" b
							on a._SoftwareComponentGuid = b._ResourceGuid
						order by [Display Name]";

					using (reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							elements.Add(new SectionEntry(Convert.ToString(reader[0]), Convert.ToString(reader[1])));
						}
					}
				}

				rs = new ResourceManagerSection(rm.GetString("LicencedProgramsSectionHeading"),
					(SectionEntry[])elements.ToArray(typeof(SectionEntry)),
					"/Brareza/Images/rm_licensed.gif");
			}

			return rs;
		}

		/// <summary>
		/// Construct generic section for Brareza Agent details
		/// </summary>
		/// <param name="resourceGuid">Guid for the resource</param>
		/// <param name="rm">A Resource Manager obtained by calling code</param>
		/// <returns>Generic section for Brareza Agent details</returns>
		protected ResourceManagerSection GetBrarezaAgentDetailsSection(Guid resourceGuid, ResourceManager rm)
		{
			SqlCommand cmd;
			ArrayList elements = null;
			SqlDataReader reader = null;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				elements = new ArrayList();

				// setup command
				cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier).Value = resourceGuid;

				// First query the date the resource was first discovered by hitting vRM_Network_Resource_Item.CreatedDate
				// The way this works is if you query "generic" by say an IP, it creates a new Network_Resource record.
				// vRM_Network_Resource_Item.CreatedDate gives you an indication of when a Network_Resource was created
				cmd.CommandText =
					@"
                    SELECT TOP 1 vi.CreatedDate
                        FROM vRM_Network_Resource vr INNER JOIN vRM_Network_Resource_Item vi ON vi.Guid = vr.Guid
                        WHERE vr.Guid=@Guid
                    ";

				using (reader = cmd.ExecuteReader())
				{
					if(reader.Read())
					{
						// A resource with no network resource row adds no entry here. The MAX
						// queries below always return one row, so their entries appear even when
						// the value is null and shows as empty.
						elements.Add(new SectionEntry(
							rm.GetString("FirstDiscovered"), reader.GetValue(reader.GetOrdinal("CreatedDate")).ToString()));
					}
				}

				// Query the last time the client configuration request occurred
				cmd.CommandText =
					@"
                    SELECT MAX(StartTime) as MaxRequestTime FROM Evt_NS_Client_Config_Request
                        WHERE ResourceGuid = @Guid
                     ";

				using (reader = cmd.ExecuteReader())
				{
					if(reader.Read())
					{
						elements.Add( new SectionEntry(
							rm.GetString("LastConfigurationRequest"), reader.GetValue(reader.GetOrdinal("MaxRequestTime")).ToString()));
					}
				}

				// Query the last time inventory was recieved by hitting ResourceUpdateSummary
				cmd.CommandText =
					@"
                    SELECT MAX(w.ModifiedDate) as MaxModifiedDate
                        FROM ResourceUpdateSummary w INNER JOIN vRM_Network_Resource r ON w.ResourceGuid = r.Guid
                        WHERE r.Guid=@Guid
                     ";

				using (reader = cmd.ExecuteReader())
				{
					if(reader.Read())
					{
						elements.Add(new SectionEntry(
							rm.GetString("LastInventoryReceived"), reader.GetValue(reader.GetOrdinal("MaxModifiedDate")).ToString()));
					}
				}

				// Query the last event time recieved by hitting Evt_NS_Event_History
				cmd.CommandText =
					@"
                    SELECT MAX(StartTime) as MaxStartTime
					    FROM Evt_NS_Event_History
					    WHERE ResourceGuid=@Guid
                     ";

				using (reader = cmd.ExecuteReader())
				{
					if(reader.Read())
					{
						elements.Add(new SectionEntry(
							rm.GetString("LastEventReceived"), reader.GetValue(reader.GetOrdinal("MaxStartTime")).ToString()));
					}
				}
				
				// Query the connectivity reported by Inv_BrireRen_AC_Client_Connectivity
				cmd.CommandText =
					@"
                    SELECT TOP 1 *
                        FROM Inv_BrireRen_AC_Client_Connectivity
					    WHERE _ResourceGuid=@Guid
                    ";

				using (reader = cmd.ExecuteReader())
				{
					if(reader.Read())
					{
						// The format string takes the LAN, WAN and None column values in that
						// order.
						elements.Add(new SectionEntry(
							rm.GetString("Connectivity"), 
							string.Format(rm.GetString("ConnectivityValue"),
								reader.GetValue(reader.GetOrdinal("LAN")).ToString(),
								reader.GetValue(reader.GetOrdinal("WAN")).ToString(),
								reader.GetValue(reader.GetOrdinal("None")).ToString())));
					}
				}

				// Finally, query the client agent inventory data - name and version info - first we'll fill a data table
				// Then we have a quick check on it because we might need to drop one of the records if this is an NS BrireRen60 client
				cmd.CommandText =
					@"
                    SELECT ca.[Agent Name], ca.[Product Version] 
                        FROM Inv_BrireRen_AC_Client_Agent ca 
                        JOIN vRM_Network_Resource r ON ca._ResourceGuid = r.Guid
					    WHERE r.Guid = @Guid 
					";
				DataTable clientAgentInventoryTable = new DataTable();
				SqlDataAdapter dataAdapter = (SqlDataAdapter)context.CreateDataAdapter(cmd);
				dataAdapter.Fill(clientAgentInventoryTable);

				// If we have both "Brareza Agent" and "Brareza eXpress NS Client" , then theres no doubt this is a 6.0 agent - in which case we 
				// suppress the 6.5 client data and use the 6.0 data
				bool suppressNSClient = false;
				// The agent list is read into a table first because deciding whether to drop a row
				// needs both agent names to be known before any row is output. The count equals 2
				// only when exactly two rows match, so two copies of one name would also set the
				// flag.
				if ( clientAgentInventoryTable.Select("[Agent Name] = 'Brareza Agent' OR [Agent Name] = 'Brareza eXpress NS Client'").Length == 2)
				{
					suppressNSClient = true;
				}

				// The same command runs a second time to stream the rows; the filled table above
				// is used only for the count.
				using (reader = cmd.ExecuteReader())
				{
					string clientAgentLabel = rm.GetString("ClientAgentLabel");
					string clientAgentFormat = rm.GetString("ClientAgentFormat");

					while(reader.Read())
					{
						string agentName = reader.GetValue(reader.GetOrdinal("Agent Name")).ToString();
						if(suppressNSClient && agentName == "Brareza eXpress NS Client")
						{
							continue;
						}

						elements.Add( new SectionEntry(clientAgentLabel, 
							string.Format(clientAgentFormat, agentName,reader.GetValue(reader.GetOrdinal("Product Version")).ToString())));
						
						// Blank out the label now that its not the first run through the loop
						clientAgentLabel = string.Empty;
					}
				}
			}
			return new ResourceManagerSection(rm.GetString("BrarezaAgentDetailsSectionHeading"),
				(SectionEntry[])elements.ToArray(typeof(SectionEntry)), "/Brareza/Images/rm_BrarezaAgent.gif");
		}

		/// <summary>
		/// Construct microsoft hotfixes section.
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Microsoft hotfixes page section</returns>
		protected ResourceManagerSection GetFullPageMicrosoftHotfixesSection(Guid resourceGuid, ResourceManager rm)
		{
			SqlCommand cmd;
			string[] classNames = new string[] {"SW Patch Windows"};
			SqlDataReader reader = null;
			ResourceManagerSection rs;
			ArrayList elements = null;
			string[] tableName;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				elements = new ArrayList();

				tableName = LookupTableNames(classNames);

				// Setup the command
				cmd = (SqlCommand) context.CreateCommand();
				cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
				cmd.CommandText = string.Empty;

				if (tableName[0] != null)
				{
					cmd.CommandText += 
						@"SELECT ISNULL( a.[Description], N''), a.[Patch ID]
							FROM vRM_Network_Resource r
							JOIN " + tableName[0] + @" a ON a._ResourceGuid = r.Guid
							WHERE r.Guid = @ResourceGuid AND 
                                  r.Deleted = 0
                            ORDER BY a.Description, a.[Patch ID]";
				}

				// With no patch table the command text stays empty and no query runs.
				if (cmd.CommandText.Length > 0)
				{
					using (reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							elements.Add(new SectionEntry(Convert.ToString(reader[0]), Convert.ToString(reader[1])));
						}
					}
				}

				rs = new ResourceManagerSection(rm.GetString("MicrosoftHotfixesSectionHeading"),
					(SectionEntry[])elements.ToArray(typeof(SectionEntry)),
					"/Brareza/Images/rm_hotfix.gif");
			}

			return rs;
		}

		/// <summary>
		/// Construct the memory modules section
		/// </summary>
		/// <param name="resourceGuid">Resource guid</param>
		/// <returns>Memory modules page section</returns>
		protected ResourceManagerSection GetFullPageMemoryModulesSection(Guid resourceGuid, ResourceManager rm)
		{
			IDataReader reader = null; 
			ResourceManagerSection rs = null;
			ArrayList elements = null;

			try
			{
				string socket;
				bool hwInventoryExists;
				using (DatabaseContext context = DatabaseContext.GetContext())
				using (IDbCommand cmd = context.CreateCommand())
				{
					elements = new ArrayList();

					cmd.CommandText =
						@"select count(*)
							from INFORMATION_SCHEMA.[TABLES]
							where TABLE_NAME = 'vHWComputerSystem'
							or TABLE_NAME = 'vHWPhysicalMemoryArray'
							or TABLE_NAME = 'vHWPhysicalMemory'
							or TABLE_NAME = 'Inv_HW_Physical_Memory_Location'";

					// The section is filled only when all four named objects are found; if any one
					// is missing, the section is returned with no entries.
					hwInventoryExists = ((int)cmd.ExecuteScalar() == 4);

					if (hwInventoryExists)
					{
						// get the total memory size first
						// then iterate through each memory module: insert a Socket label with size + type
              
						context.AddParameter(cmd, "@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
						context.AddParameter(cmd, "@Culture", SqlDbType.NVarChar).Value = 
							System.Globalization.CultureInfo.CurrentUICulture.Name;
              
						// Build total memory
						cmd.CommandText =
							@"SELECT IsNull([Total Physical Memory (Bytes)], 0) as [RAM]
						                        FROM Inv_HW_Computer_System 
                                                WHERE Inv_HW_Computer_System._ResourceGuid = @ResourceGuid";


						using (reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								elements.Add(new SectionEntry(
                                    rm.GetString("TotalRAMLabel"), 
									Convert.ToString(ConvertBytesToMB(Convert.ToDouble(reader["RAM"])))));
                    
							}
						}
              

						cmd.CommandText =
							@"select ml.[Location within container] as [Socket],
								cast(m.[Capacity (Bytes)] as nvarchar(50)) as [Size],
								dbo.fnLocalizeString ('listitem.physicalmemory.memorytype.' + cast(m.[Memory Type] AS nvarchar(2)), 
									'77B56FF3-33E5-4BB0-BCA6-DE0E6DBB3CBA', @Culture) as [Type]
							from dbo.vHWPhysicalMemoryArray ma
							   inner join Inv_HW_Physical_Memory_Location ml on
								  ma._ResourceGuid = ml._ResourceGuid
								  and ma.[Tag] = ml.[Group Component]
								  and ma._ResourceGuid = @ResourceGuid
							   inner join vHWPhysicalMemory m on
								  ml._ResourceGuid = m._ResourceGuid
								  and ml.[Part Component] = m.[Device ID]";

						using (reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								socket = Convert.ToString(reader["Socket"]).Trim();

								// Placeholder socket names are replaced with the localized generic
								// label.
								if (String.Compare(socket, "Not Found", true) == 0 ||
									String.Compare(socket, "Unknown", true) == 0)
								{
									socket = rm.GetString("Socket");
								}
                        
								// Null capacities are skipped, so modules with an unknown size are
								// not listed.
								if (reader["Size"] != DBNull.Value)
								{
									var ramunit = "MB";
									var ram = ConvertBytesToMB(Convert.ToDouble(reader["Size"]));
									elements.Add(new SectionEntry(
										socket,
										string.Format("{0} {1} {2}", ram, ramunit, Convert.ToString(reader["Type"]))));
								}
							}   
						}
					}
				}

				rs = new ResourceManagerSection(rm.GetString("MemoryModulesSectionHeading"),
					(SectionEntry[])elements.ToArray(typeof(SectionEntry)), "/Brareza/Images/rm_memory.gif");
			}
			catch (Exception exc)
			{
				EventLog.ReportException("An error occurred populating the memory modules section", exc);
				throw;
			}

			return rs;
		}

		#endregion

		#region implementation

        /// <summary>
        /// Discerns if the resource type is a "User" resource or not
        /// </summary>
        /// <param name="resourceGuid">the guid of the resource to check</param>
        /// <returns>true if the resource is a "User" resource</returns>
        protected bool IsUserResource(Guid resourceGuid)
        {
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                SqlCommand cmd = (SqlCommand) context.CreateCommand();
                cmd.Parameters.Add("@ResourceGuid", SqlDbType.UniqueIdentifier).Value = resourceGuid;
                cmd.CommandText = @"
                    IF EXISTS(SELECT TOP 1 Guid FROM vRM_User_Item WHERE Guid = @ResourceGuid)
                    SELECT 1
                    ELSE
                    SELECT 0
				";

                // ExecuteScalar returns a boxed int here, so Equals(1) compares int to int and a
                // returned 0 gives false.
                return cmd.ExecuteScalar().Equals(1);
            }
        }

		/// <summary>
		/// Given an array of inventory class names, this function will return an array
		/// containing the table name for each.
		/// </summary>
		/// <param name="inventoryClassNames">The class names to look up</param>
		/// <returns>An array of table names - correlates to the class names (position in array)</returns>
		protected string[] LookupTableNames(string[] inventoryClassNames)
		{
			string[] tableNames = new string[inventoryClassNames.Length];
			SqlCommand cmd;
			SqlDataAdapter dataAdapter;
			DataSet batchTableNameResults;
			string parameterName;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				cmd = (SqlCommand) context.CreateCommand();
				for(int x=0;x < inventoryClassNames.Length;x++)
				{
					parameterName = "@TableName" + x.ToString();
					// Each class name becomes its own SELECT in one batch, so the DataSet gets one
					// result table per name in the same order as the input.
					cmd.CommandText += "select [DataTableName] from [DataClass] where [Name] = " + parameterName + "\n";
					cmd.Parameters.Add(parameterName, SqlDbType.VarChar).Value = inventoryClassNames[x];
				}

				dataAdapter = new SqlDataAdapter(cmd);

				batchTableNameResults = new DataSet();
				dataAdapter.Fill(batchTableNameResults);
			}

			for(int x=0;x < inventoryClassNames.Length;x++)
			{
				// A class with no DataClass row gives a null entry, and callers test for null to
				// skip queries on inventory that is not installed.
				if(batchTableNameResults.Tables[x].Rows.Count > 0)
				{
					tableNames[x]=Convert.ToString(batchTableNameResults.Tables[x].Rows[0][0]);
				}
				else
				{
					tableNames[x]=null;
				}
			}
			
			return tableNames;
		}

		#endregion

		#region utility members

		/// <summary>
		/// Static utility method to convert a number to Kilo-base units.
		/// </summary>
		/// <param name="number">Number</param>
		/// <param name="unitSuffix">Unit suffix, i.e., B, Hz.</param>
		/// <param name="oneThousand">One Thousand for base unit, i.e. 1000M HZ = 1G HZ</param>
		/// <param name="newNumber">The new number after conversion</param>
		/// <param name="unit">Appropriate unit based on number</param>
		public static void RealizeUnit(double number, string unitSuffix, double oneThousand, out double newNumber, out string unit)
		{
			if (string.IsNullOrEmpty(unitSuffix)) {
				throw new ArgumentNullException("unitSuffix");
			}

			// The index into this array is the number of divisions made, so the first entry is
			// empty and raw values below the base carry no prefix.
			string[] suffixes = new string[] {string.Empty, "K", "M", "G", "T", "P", "E", "Z", "Y"};

			newNumber = number;

			int i = 0;

			// Each pass divides by the base and moves one suffix up, stopping at the last suffix
			// so the index stays in range. Example: 1536000 with base 1024 and suffix "B" gives
			// 1500 after one pass and 1.46484375 after the second, so the result is 1 "MB" once
			// floored.
			while (newNumber >= oneThousand && i < suffixes.Length-1)
			{
				newNumber = newNumber / oneThousand;
				i++;
			}

			unit = suffixes[i] + unitSuffix;
			// The value is floored and not rounded, so 1.99 GB is reported as 1 GB.
			newNumber = Math.Floor(newNumber);
		}


		#endregion
	}
	#endregion
}
