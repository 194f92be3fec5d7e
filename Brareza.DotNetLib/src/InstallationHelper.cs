/*
 * Rewrites installation configuration in three ways. One method edits an already loaded Web.config
 * document so that its identity element impersonates, using credentials given as registry
 * references. Another loads a WCF config file, runs the client and service behavior updates on the
 * same XmlDocument and saves it back. Two registry methods add or delete a per-service key under a
 * fixed HKLM base path. The XML methods create any missing element along the way before handing
 * attribute values to XmlNodeHelper, so they also work on configs that lack those elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Microsoft.Win32;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// Utility functions for package installation routines.
	/// </summary>
	internal static class InstallationHelper
	{
		// Sets a few attributes in Web.config to ensure the TDDataLink website runs off the app identity account.
		internal static void UpdateWebCfgEnableNsAppIdentityImpersonation( XmlDocument xmlDoc )
		{
			#region Sample Web.Config

			/*
				<?xml version="1.0"?> 
				<configuration>
				  <system.web>
					<customErrors mode="On"/> 
					<authentication mode="Windows"/> 
						<!-- IDENTITY The following line makes this site run under the Notification Server AppIdentity credentials. -->
					<identity impersonate="true" userName="registry:HKLM\Software\Brareza\eXpress\Notification Server\AppIdentity,user" password="registry:HKLM\Software\Brareza\eXpress\Notification Server\AppIdentity,pwd" />
					...
				</system.web>
				</configuration>
			 */

			#endregion

			if ( xmlDoc == null )
				throw new ArgumentNullException( "xmlDoc" );

			// The XPath lookups are relative. From the document node this finds the system.web
			// child of the root configuration element. If that section is absent the method throws
			// rather than building it.
			XmlNode xmlAspNetNode = xmlDoc.SelectSingleNode( "configuration/system.web" );
			if ( xmlAspNetNode == null )
				throw new XmlException( "Unable find the node 'configuration/system.web'." );

			XmlNode xmlIdentityNode = xmlAspNetNode.SelectSingleNode( "identity" );
			// Only the first identity child is edited. When there is none, a comment node and then
			// a new identity element are appended at the end of system.web, so a second run finds
			// and reuses that element instead of adding another.
			if ( xmlIdentityNode == null )
			{
				xmlIdentityNode = xmlDoc.CreateElement( "identity" );
				XmlComment xmlComment = xmlDoc.CreateComment( "IDENTITY The following line makes this site run under the NS service account credentials." );

				xmlAspNetNode.AppendChild( xmlComment );
				xmlAspNetNode.AppendChild( xmlIdentityNode );
			}

			// The userName and password values are registry references, not literal credentials.
			// All three attributes are passed on whether the element was found or just created.
			XmlNodeHelper.UpdateXmlNodeAttribute( xmlDoc, xmlIdentityNode, "impersonate", "true" );
			XmlNodeHelper.UpdateXmlNodeAttribute( xmlDoc, xmlIdentityNode, "userName", @"registry:HKLM\Software\Brareza\eXpress\Notification Server\AppIdentity,user" );
			XmlNodeHelper.UpdateXmlNodeAttribute( xmlDoc, xmlIdentityNode, "password", @"registry:HKLM\Software\Brareza\eXpress\Notification Server\AppIdentity,pwd" );
		}

		// UpdateCfgEnableImpersonationWcf is used to update a .NET WCF service .cfg
		// to enable the impersonation of the callers credentials/Windows identity
		internal static void UpdateCfgEnableImpersonationWcf( string path )
		{
			#region Sample Code.cfg

			/*
			<?xml version="1.0"?> 
			<configuration> 
				<system.serviceModel> 
				
					...

					<behaviors> 
						<serviceBehaviors>
							<behavior name="Brareza.DotNetLib.ImpExp.Services.SecurityProfileServiceBehavior">
								<serviceAuthorization principalPermissionMode="UseWindowsGroups" 
									   impersonateCallerForAllOperations="false" /> 
							</behavior>
						</serviceBehaviors>
						<endpointBehaviors>
							<behavior name="Brareza.DotNetLib.ImpExp.Service.ClientCredentialDelegatation">
								<clientCredentials>
									<windows allowedImpersonationLevel="Identification" />
								</clientCredentials>
							</behavior>
						</endpointBehaviors>
					</behaviors> 

					...

				</system.serviceModel>
			</configuration>

			*/

			#endregion

			if ( path == null )
				throw new ArgumentNullException( "path" );

			// Both updates work on this one in-memory document, and the file is written only after
			// both return. An exception in either leaves the file on disk unchanged. For the
			// sample above, allowedImpersonationLevel goes from Identification to Impersonation
			// and impersonateCallerForAllOperations from false to true.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( path );

			UpdateCfgEnableImpersonationWcfClients( xmlDoc );
			UpdateCfgEnableImpersonationWcfServices( xmlDoc );

			xmlDoc.Save( path );
		}

		internal static void UpdateCfgEnableImpersonationWcfClients( XmlDocument xmlDoc )
		{
			if ( xmlDoc == null )
				throw new ArgumentNullException( "xmlDoc" );

			// Add all the endpointBehaviors.
			XmlNodeList endpointBehaviorNodes = xmlDoc.SelectNodes( "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior" );
			
			// A config with no endpoint behaviors is left as it is; no behaviors element is
			// created.
			if ( endpointBehaviorNodes == null || endpointBehaviorNodes.Count <= 0 )
				return;

			foreach ( XmlNode xmlBehavior in endpointBehaviorNodes )
			{
				// For each behavior, missing clientCredentials and windows children are created in
				// that order, so the attribute always has a node to go on.
				XmlNode xmlClientCredential = xmlBehavior.SelectSingleNode( "clientCredentials" );

				if ( xmlClientCredential == null )
				{
					xmlClientCredential = xmlDoc.CreateElement( "clientCredentials" );
					xmlBehavior.AppendChild( xmlClientCredential );
				}

				XmlNode xmlWindows = xmlClientCredential.SelectSingleNode( "windows" );

				if ( xmlWindows == null )
				{
					xmlWindows = xmlDoc.CreateElement( "windows" );
					xmlClientCredential.AppendChild( xmlWindows );
				}

				XmlNodeHelper.UpdateXmlNodeAttribute( xmlDoc, xmlWindows, "allowedImpersonationLevel", "Impersonation" );
			}
		}

		internal static void UpdateCfgEnableImpersonationWcfServices( XmlDocument xmlDoc )
		{
			if ( xmlDoc == null )
				throw new ArgumentNullException( "xmlDoc" );

			// Add all the serviceBehaviors.
			XmlNodeList serviceBehaviorNodes = xmlDoc.SelectNodes( "configuration/system.serviceModel/behaviors/serviceBehaviors/behavior" );
			
			// With no service behaviors the document is left unchanged, just as for clients.
			if ( serviceBehaviorNodes == null || serviceBehaviorNodes.Count <= 0 )
				return;
			
			foreach ( XmlNode xmlBehavior in serviceBehaviorNodes )
			{
				XmlNode xmlServiceAuthorization = xmlBehavior.SelectSingleNode( "serviceAuthorization" );

				if ( xmlServiceAuthorization == null )
				{
					xmlServiceAuthorization = xmlDoc.CreateElement( "serviceAuthorization" );
					xmlBehavior.AppendChild( xmlServiceAuthorization );
				}

				// The pair list is built anew for each behavior and handed over as one batch for
				// that behavior's serviceAuthorization node.
				Collection< KeyValuePair< string, string > > attributes = new Collection< KeyValuePair< string, string > >() {
					new KeyValuePair<string, string>( "principalPermissionMode", "UseWindowsGroups" ),
					new KeyValuePair<string, string>( "impersonateCallerForAllOperations", "true" )
				};

				XmlNodeHelper.UpdateXmlNodeAttributes( xmlDoc, xmlServiceAuthorization, attributes );
			}
		}

		internal static void UnregisterSmpServiceMetadata( string serviceName )
		{
			// Removes the service's key together with all its subkeys. The false argument makes a
			// missing key a no-op instead of an exception.
			Registry.LocalMachine.DeleteSubKeyTree( StrSmpServicesKey + serviceName, false );
		}

		internal static void RegisterSmpServiceMetadata( string serviceName, bool bRunUnderSMPAppIdentity, bool bEnabled )
		{
			// serviceName is appended to a base path that already ends in a backslash, so a name
			// of MySvc becomes a direct subkey named MySvc. CreateSubKey also opens an existing
			// key, so registering again overwrites the three values.
			using ( RegistryKey key = Registry.LocalMachine.CreateSubKey( StrSmpServicesKey + serviceName ) )
			{
				// if key==null, assume admin privileges required and return.
				if ( key != null )
				{
					key.SetValue( "ProductGuid", StrProductGuid );
					// The flags are stored as the integers 1 or 0, which SetValue writes as DWORD
					// values.
					key.SetValue( "AppIdentity", ( bRunUnderSMPAppIdentity ) ? 1 : 0 );
					key.SetValue( "Enabled", ( bEnabled ) ? 1 : 0 );
				}
			}
		}

		/// <summary>
		/// Base path for per-service entries. Its trailing backslash is what separates it from the
		/// service name.
		/// </summary>
		private static string StrSmpServicesKey = @"Software\Brareza\eXpress\Notification Server\Services\";
		private static string StrProductGuid = "9f9a80fc-2d71-4b08-a1ad-fb146b4af2c6";
	}
}
