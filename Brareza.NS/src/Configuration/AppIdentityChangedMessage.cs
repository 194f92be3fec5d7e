/*
 * A configuration-change message that carries an identity type with an account name and password.
 * The account name and password are stored only as Base64 strings encrypted with the "NS.Identity"
 * symmetric key. Each setter encrypts at once and each getter decrypts on every read. The static
 * helpers build a message, set both values and call Raise, logging any exception as a warning
 * instead of throwing. OnToXml and OnFromXml write and read the stored ciphertext unchanged after
 * the base fields, so plaintext is never serialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;

namespace Brareza.NS.Configuration
{
    /// <summary>
    /// ItemReactivator picks its message type through typeof(...).GUID, so these fixed GUIDs are
    /// how messages are matched.
    /// </summary>
    [ Guid( "F03722B6-5F0E-4034-A2E1-9B2D1EA7422A" ) ]
    public class AppIdentityChangedMessage : NSConfigurationChangedMessage
    {
        /// <summary>
        /// Starting empty means a message whose values were never set serializes empty elements
        /// rather than nulls.
        /// </summary>
        private string _encryptedName = string.Empty;
        private string _encryptedPassword = string.Empty;
        /// <summary>
        /// Stays kApplicationIdentity (enum value 0) when the parameterless constructor is used,
        /// until OnFromXml assigns it.
        /// </summary>
        private IdentityType _messageIdentityType;

        public AppIdentityChangedMessage()
        {
        }

        public AppIdentityChangedMessage( IdentityType type )
        {
            _messageIdentityType = type;
        }

        public IdentityType ChangedIdentityType
        {
            get { return _messageIdentityType; }
        }

        public string AccountName
        {
            get
            {
                // A key is fetched and disposed on each read, and no plaintext is cached.
                using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "NS.Identity" ))
                {
                    return BasicCrypto.DecryptStringFromBase64String( _encryptedName, key );
                }
            }
            set
            {
                // Unlike the getter, the setter passes SymmetricKeyTemplate.Default to GetKey.
                using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "NS.Identity",
                                                                          SymmetricKeyTemplate.Default ))
                {
                    _encryptedName = BasicCrypto.EncryptToBase64String( value, key );
                }
            }
        }

        public string Password
        {
            get
            {
                using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "NS.Identity" ))
                {
                    return BasicCrypto.DecryptStringFromBase64String( _encryptedPassword, key );
                }
            }
            set
            {
                using (SymmetricKeyInfo key = SymmetricKeyManager.GetKey( "NS.Identity",
                                                                          SymmetricKeyTemplate.Default ))
                {
                    _encryptedPassword = BasicCrypto.EncryptToBase64String( value, key );
                }
            }
        }

        /// <summary>
        /// Any exception from encryption or Raise is caught and only logged, so the caller cannot
        /// tell the message failed.
        /// </summary>
        public static void RaiseIdentityChangeNotification( IdentityType type, string sUserName, string sPassword )
        {
            try
            {
                var changedMsg = new AppIdentityChangedMessage( type );
                changedMsg.AccountName = sUserName;
                changedMsg.Password = sPassword;
                changedMsg.Raise();
            }
            catch (Exception ex)
            {
                // {0} is the exception and {1} the type, so the type is printed before the error
                // text.
                EventLog.ReportWarning( string.Format( "Failed to raise identity {1} change message. Error {0}", ex,
                                                       type ) );
            }
        }

        /// <summary>
        /// Same steps as RaiseIdentityChangeNotification with kApplicationIdentity, but the warning
        /// omits the type.
        /// </summary>
        public static void RaiseAppIdentityChangeNotification( string sUserName, string sPassword )
        {
            try
            {
                var changedMsg = new AppIdentityChangedMessage( IdentityType.kApplicationIdentity );
                changedMsg.AccountName = sUserName;
                changedMsg.Password = sPassword;
                changedMsg.Raise();
            }
            catch (Exception ex)
            {
                EventLog.ReportWarning( string.Format( "Failed to raise identity change message. Error {0}", ex ) );
            }
        }

        /// <summary>
        /// The base fields come first, then the element names that OnFromXml reads back.
        /// </summary>
        protected override void OnToXml( XmlTextWriter xmlBuilder )
        {
            base.OnToXml( xmlBuilder );
            // Writes the enum name, such as "kDatabaseIdentity", which Enum.TryParse turns back
            // into the value.
            xmlBuilder.WriteElementString( "type",
                                           ChangedIdentityType.ToString() );
            xmlBuilder.WriteElementString( "accountName", _encryptedName );
            xmlBuilder.WriteElementString( "password", _encryptedPassword );
        }

        protected override void OnFromXml( XmlElement msgNode )
        {
            base.OnFromXml( msgNode );
            IdentityType parsedType;
            // Missing or unknown text such as "kOther" falls back to kApplicationIdentity, while
            // numeric text such as "1" parses to kDatabaseIdentity.
            _messageIdentityType =
                Enum.TryParse(
                    XmlUtils.GetXmlNodeText( msgNode, "type" ),
                    out parsedType )
                    ? parsedType
                    : IdentityType.kApplicationIdentity;
            // Kept encrypted here and decrypted only when AccountName or Password is read.
            _encryptedName = XmlUtils.GetXmlNodeText( msgNode, "accountName" );
            _encryptedPassword = XmlUtils.GetXmlNodeText( msgNode, "password" );
        }

        public enum IdentityType
        {
            kApplicationIdentity,
            kDatabaseIdentity,
            kDatabaseToAppIdentity
        }
    }
}
