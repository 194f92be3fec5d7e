/*
 * Builds an XML policy string for an agent upgrade utility from a stored domain discovery item.
 * Its boolean settings become "1"/"0" attributes on one UISettings element inside a Policy root,
 * and its path, server and extra parameter values are written as text. The security context is set
 * before the item is looked up and freed in a finally block, so it is released whether the XML is
 * returned or an exception escapes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Discovery;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.TaskManagement;
using ProReg = Brareza.NS;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.AgentSettings
{
	/// <summary>
	/// Deriving from MarshalByRefObject means callers in another application domain get a proxy to
	/// this object rather than a copy.
	/// </summary>
	[ComVisible(false)]
	public class AgentSettingsManager : MarshalByRefObject
	{
		public AgentSettingsManager()
		{
		}

	
		/// <summary>
		/// Return a pull xml file for the agent upgrade utility.
		/// agentUpgradeUtility.exe -g {AgentSettingsGuid} -t serverPath
		/// </summary>
		public string GetPullXmlString( Guid itemGuid ) 
		{
			try 
			{
				// This runs before the item lookup so that the lookup and fetch happen with the
				// context set; the finally block frees it even when the lookup throws.
				SecurityContextManager.SetContextData();
				DomainDiscoveryItem item;

				StringWriter sw = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter( sw );
				xmlWriter.Formatting = Formatting.Indented;

				// A guid with no item throws rather than returning empty XML, and an existing item
				// of another type fails at the cast with InvalidCastException.
				if ( Item.ItemExists( itemGuid ) )
					item = (DomainDiscoveryItem)Item.GetItem(itemGuid);
				else
					throw new BrireRenException(String.Format("Could not find a Pull item Guid={0}", itemGuid.ToString("B")));

				xmlWriter.WriteStartElement( "Policy" );

				xmlWriter.WriteStartElement( "UISettings" );

				xmlWriter.WriteAttributeString( "chkShowOnStartMenu", ( item.ShowOnStartMenu == true ) ? "1" : "0" );
				xmlWriter.WriteAttributeString( "chkShowTrayIcon", ( item.ShowTrayIcon == true ) ? "1" : "0" );

				xmlWriter.WriteAttributeString( "chkUsePreconfig", ( item.UsePreconfig == true ) ? "1" : "0" );
				xmlWriter.WriteAttributeString( "chkUsePath", ( item.UsePath == true ) ? "1" : "0" );
				xmlWriter.WriteAttributeString( "txtPath", item.InstallPath );

				xmlWriter.WriteAttributeString( "cbAltNotServer", ( item.UseAltrnativeServer == true ) ? "1" : "0" );
				xmlWriter.WriteAttributeString( "tbAltNotServer", item.AltrnativeServer );
				xmlWriter.WriteAttributeString( "chkAddRemove", ( item.ShowAddRemove == true ) ? "1" : "0" );
				// When 32-bit install is not forced, the attribute is left out entirely rather
				// than written with another value.
				if (item.Force32bitInstall)
				{
					xmlWriter.WriteAttributeString("TargetInstallPlatform", "/platform=x86");
				}

				// build AdditionalParams
				string additionalParams;
				CoreAgentInstallParameters installParams = new CoreAgentInstallParameters();
				string accUserName = installParams.AccUserName;
				string accUserPassword = installParams.AccUserPassword;

				// The account name and the password, encrypted with the "NS.AgentSettings" key, are written into the returned XML.
				string acuParams = string.Format("-accUserName {0} -accUserPassword {1}", accUserName, accUserPassword);
				// With AdditionalParams "/q" this yields "-accUserName <name> -accUserPassword
				// <password> -e /q". An empty value still leaves a trailing "-e ".
				additionalParams = string.Format("{0} -e {1}", acuParams, item.AdditionalParams);

				xmlWriter.WriteAttributeString("tbAdditionalParams", additionalParams);

				xmlWriter.WriteEndElement(); // /UISettings
				xmlWriter.WriteEndElement(); // /Policy

				// UISettings holds only attributes, so the writer emits it as a self-closing tag
				// inside Policy.
				return sw.ToString();
			}
			finally
			{
				SecurityContextManager.FreeContextData();
			}
		}


		
	}
}
