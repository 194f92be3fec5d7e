/*
 * Imports a language pack item in three stages after the base import. First, each locale node's
 * string nodes are installed. Second, any static string nodes are installed. Third, a SQL
 * statement copies role name strings into 'item.name' rows. Each stage, and each locale inside the
 * first, catches and logs its own exceptions, so one failure does not stop the later stages.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.NS.StandardItems.Product
{
	[Serializable]
	[Guid("E304BC5C-7FAF-441d-A287-3B0C527CBDF3")]
	public class LanguagePack : Product
	{
		public LanguagePack() {}
		
		protected override void OnImport(System.Xml.XmlNode itemNode)
		{
			base.OnImport (itemNode);

			//---
			foreach( XmlNode locale in itemNode.SelectNodes("locales/locale") )
			{
				// Called once per locale, before that locale's strings are read or installed.
				Brareza.NS.Performance.ProcessorHelper.SuspendThreadOnProcessorActivity();

				// get the locale
				string s_locale = string.Empty;
				try
				{
					// A missing localeid attribute makes SelectSingleNode return null, so
					// InnerText throws; the catch below logs it and skips that locale's strings.
					s_locale = locale.SelectSingleNode("@localeid").InnerText;
					Brareza.NS.Logging.EventLog.ReportVerbose(string.Format("{0} - Importing strings for locale {1}",this.Name,s_locale));
				}
				catch (Exception Ex)
				{
					Brareza.NS.Logging.EventLog.ReportException(string.Format("{0} - Invalid locale specified for language locale",this.Name), Ex);
					continue;
				}

				// install the strings
				try
				{
					XmlNodeList strings = locale.SelectNodes("strings/string");
					// A failure here is logged and the loop carries on with the next locale.
					Brareza.NS.Installation.Bulk.Installers.Core.CoreInstaller.InstallStringNodes(strings);
				}
				catch (Exception Ex)
				{
					Brareza.NS.Logging.EventLog.ReportException(string.Format("{0} - Exception encountered importing locales strings for {1}.", this.Name, s_locale), Ex);
				}
			}


			//---
			try
			{
				XmlNodeList staticStrings = itemNode.SelectNodes("staticStrings/string");
				// The installer is only called when at least one static string node exists.
				if( staticStrings != null && staticStrings.Count > 0 )
				{
					Brareza.NS.Installation.Bulk.Installers.Core.CoreInstaller.InstallStaticStringNodes(staticStrings);
				}

			}
			catch (Exception Ex)
			{
				Brareza.NS.Logging.EventLog.ReportException(string.Format("{0} - Exception encountered importing static strings.", this.Name), Ex);
			}
			
			//---
			try
			{
				UpdateLegacyRoleStrings();
			}
			catch (Exception Ex)
			{
				Brareza.NS.Logging.EventLog.ReportException(string.Format("{0} - Exception encountered importing static strings.", this.Name), Ex);
			}
		}

		/// <summary>
		/// Sets back the role names for all the legacy roles
		/// </summary>
		protected virtual void UpdateLegacyRoleStrings()
		{
			// The context is disposed when the using block ends, after the insert has run.
			using( Brareza.NS.ContextManagement.DatabaseContext ctx = Brareza.NS.ContextManagement.DatabaseContext.GetContext() )
			{
				Brareza.NS.Logging.EventLog.ReportVerbose(string.Format("{0} - Updating Role names",this.Name));
				// For each string on a security role whose StringRef equals the role name
				// (ignoring case), a copy is inserted with a new Guid and StringRef 'item.name',
				// keeping the culture, text and dates. Only StringRefs that also have a
				// culture-empty row whose StringRef equals its lowercased text qualify. For
				// example, role "Admin" with row ('admin', '', "Admin") qualifies. The LEFT JOIN /
				// IS NULL test skips cultures that already have an 'item.name' row, so a rerun
				// adds no duplicates.
				System.Data.IDbCommand cmd = ctx.CreateCommand(@"
                INSERT INTO String
                SELECT [Guid] = NEWID(), s.BaseGuid, StringRef = 'item.name', s.Culture, s.String, s.CreatedDate, s.ModifiedDate
                FROM String s
                JOIN SecurityRole r ON s.BaseGuid = r.Guid AND LOWER( s.StringRef ) = LOWER( r.Name )
                LEFT JOIN String s2 ON s.BaseGuid = s2.BaseGuid AND s.Culture = s2.Culture AND s2.StringRef = 'item.name'
                WHERE s.StringRef IN
                (
                	SELECT StringRef
                	FROM String s
                	JOIN SecurityRole r ON s.BaseGuid = r.Guid
                	WHERE s.Culture = ''
                	AND s.StringRef = LOWER( s.String )
                )
                AND s2.BaseGuid IS NULL");
			
				cmd.ExecuteNonQuery();
			}
		}
	}
}
