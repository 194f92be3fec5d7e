/*
 * Serves XML callbacks that fetch, test, create and edit SQL tokens, dispatching on which query
 * key is present. Create and edit build a base token name from TokenBase or TokenName and check it
 * against a character pattern. They then confirm it is unique through BaseToken.FindToken, save a
 * SimpleToken and clear the token cache. Test, create and edit all report through the private
 * WriteResponse overload, which turns an ECallbackStatus into a queryResult or error element
 * holding a localized message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

using Brareza.Diagnostics.Logging;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.Tokens;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    [Guid( "a9a0100c-f15a-4f0d-a1c0-f8e7b34732a4" )]
    internal class TokenViewCallbackHandler : BaseXmlXmlHttpCallback
    {
        /// <summary>
        /// Used by MakeBaseTokenName to delete every run of whitespace, not just collapse it.
        /// </summary>
        private static readonly Regex WhitespaceRegex = new Regex( @"\s+", RegexOptions.Compiled );
        /// <summary>
        /// Requires at least one character, all of them word characters, digits, whitespace or
        /// braces, so "DEVICE{0}" passes and "DEVICE-NAME" fails.
        /// </summary>
        private static readonly Regex ValidTokenBaseNameRegex = new Regex( @"^([\w\d\s\{\}])+$", RegexOptions.Compiled );

        /// <summary>
        /// The numeric value is written as the error element's code attribute, so NotUniqueBaseName
        /// appears as code="2". Succeeded never gets a code.
        /// </summary>
        private enum ECallbackStatus
        {
            Succeeded = 0,
            InvalidBaseName = 1,
            NotUniqueBaseName = 2,
            Failed = -1
        }

        /// <summary>
        /// Each accessor returns null when its query key is absent.
        /// </summary>
        private string TokenName
        {
            get { return Request.QueryString["TokenName"]; }
        }

        private string TokenBase
        {
            get { return Request.QueryString["TokenBase"]; }
        }

        private string TokenDesc
        {
            get { return Request.QueryString["TokenDesc"]; }
        }

        private string TokenText
        {
            get { return Request.QueryString["Text"]; }
        }

        private string TokenGuid
        {
            get { return Request.QueryString["TokenGuid"]; }
        }

        protected override void WriteResponse( XmlTextWriter wr )
        {
            // Keys are checked in this order and only the first match runs. A request with both
            // Get and Edit only fetches, and a request with none of the keys writes nothing.
            if( Request.QueryString["Get"] != null )
                GetToken( wr );

            else if( Request.QueryString["TokenTest"] != null )
                Test( wr );

            else if( Request.QueryString["New"] != null )
                CreateNewToken( wr );

            else if( Request.QueryString["Edit"] != null )
                EditToken( wr );
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC01", Justification = "Consult etrack #3081453" )]
        protected void Test( XmlTextWriter wr )
        {
            var status = ECallbackStatus.Succeeded;
            string message = null;
            try
            {
                // Strips "set fmtonly off" followed by a semicolon or whitespace, in any letter
                // case, before the text is run. A null Text becomes an empty statement.
                string sql = Regex.Replace( TokenText ?? string.Empty, @"\bset\b\s+\bfmtonly\b\s+\boff\b\s*[;\s+]", "", RegexOptions.IgnoreCase );

                if( sql.IndexOf( '{' ) >= 0 )
                {
                    // Replaces placeholders {0} through {9} with query values v0 through v9. For
                    // example, "where id = {0}" with v0=5 becomes "where id = 5". Placeholders
                    // without a value stay as written, and {10} is never touched.
                    for( int i = 0; i < 10; ++i )
                    {
                        string val = Request.QueryString["v" + i];
                        if( val != null )
                            sql = sql.Replace( "{" + i + "}", val );
                    }
                }

                EventLog.ReportInfo( "Trying token SQL:\n" + sql );
                // Any exception from running the statement is caught below and reported as Failed,
                // with the exception message attached.
                DatabaseAbilities.ExecuteSchemaTable( sql );
            }
            catch( Exception ex )
            {
                EventLog.ReportException( "Failed to edit token.", ex );
                status = ECallbackStatus.Failed;
                message = ex.Message;
            }
            // A null creatingNew selects the syntax-test message resources instead of the create
            // or edit ones.
            WriteResponse( null, wr, status, message );
        }

        /// <summary>
        /// Trims both names, lets StringOps.Choose pick one, upper-cases the result and removes all
        /// whitespace, so a chosen " my token " becomes "MYTOKEN". A null argument makes Trim
        /// throw, and the callers catch that as Failed.
        /// </summary>
        private static string MakeBaseTokenName( string a, string b )
        {
            string s =
                Diagnostics.Utility.StringOps.Choose( new[] { a.Trim(), b.Trim() } ).ToUpper
                    ();
            return WhitespaceRegex.Replace( s, string.Empty );
        }

        protected void CreateNewToken( XmlTextWriter wr )
        {
            var status = ECallbackStatus.Succeeded;
            string message = null;
            try
            {
                string baseTokenName = MakeBaseTokenName( TokenBase, TokenName );

                // An invalid name stops here before any lookup. FindToken returning null means the
                // base name is free.
                if( !IsValidName( baseTokenName ) )
                {
                    status = ECallbackStatus.InvalidBaseName;
                }
                else if( BaseToken.FindToken( baseTokenName ) == null )
                {
                    var item = new SimpleToken();
                    item.Create( Constants.Guids.Product );

                    item.Name = TokenName;
                    item.Description = TokenDesc ?? string.Empty;
                    item.BaseTokenName = baseTokenName;
                    item.SqlStatement = TokenText;
                    item.Save();
                    // Clearing the cache after Save keeps later token lookups from using the set
                    // of tokens as it was before the save.
                    BaseToken.ClearTokenCache();
                }
                else
                {
                    status = ECallbackStatus.NotUniqueBaseName;
                }
            }
            catch( Exception ex )
            {
                EventLog.ReportException( "Failed to create token.", ex );
                status = ECallbackStatus.Failed;
                message = ex.Message;
            }
            WriteResponse( true, wr, status, message );
        }

        protected void EditToken( XmlTextWriter wr )
        {
            var status = ECallbackStatus.Succeeded;
            string message = null;
            try
            {
                string baseTokenName = MakeBaseTokenName( TokenBase, TokenName );

                if( IsValidName( baseTokenName ) )
                {
                    // Need to do security check first, load is for edit.
                    var item = (SimpleToken)Item.GetItem(
                        new Guid( TokenGuid ), ItemLoadFlags.Writeable );

                    // Only check for name conflicts if the token name is to be altered.
                    if( baseTokenName != item.BaseTokenName && BaseToken.FindToken( baseTokenName ) != null )
                    {
                        status = ECallbackStatus.NotUniqueBaseName;
                    }
                    else
                    {
                        item.Name = TokenName;
                        item.Description = TokenDesc;
                        item.BaseTokenName = baseTokenName;
                        item.SqlStatement = TokenText;
                        item.Save();
                        BaseToken.ClearTokenCache();
                    }
                }
                else
                {
                    status = ECallbackStatus.InvalidBaseName;
                }
            }
            catch( Exception ex )
            {
                EventLog.ReportException( "Failed to edit token.", ex );
                status = ECallbackStatus.Failed;
                message = ex.Message;
            }
            // false selects the edit wording for the success and failure messages.
            WriteResponse( false, wr, status, message );
        }

        private void WriteResponse( bool? creatingNew, XmlWriter wr, ECallbackStatus status, string message = null)
        {
            // Only Succeeded produces a queryResult element. Every other status produces error
            // with its numeric code.
            wr.WriteStartElement(status == ECallbackStatus.Succeeded ? "queryResult" : "error");
            if ( status != ECallbackStatus.Succeeded )
                wr.WriteAttributeString("code", ((int)status).ToString());

            string msgid;

            switch( status )
            {
                case ECallbackStatus.Succeeded:
                    msgid = creatingNew.HasValue
                                ? ( creatingNew.Value ? "newTokenSuccess" : "editTokenSuccess" )
                                : "tokenSyntaxSuccess";
                    // The success resource string is formatted with TokenName as its first
                    // argument.
                    message = string.Format( Resources.GetString( msgid ), TokenName );
                    break;
                case ECallbackStatus.InvalidBaseName:
                    message = Resources.GetString( "invalidTokenName" );
                    break;
                case ECallbackStatus.NotUniqueBaseName:
                    message = Resources.GetString( "tokenNameNotUnique" );
                    break;
                case ECallbackStatus.Failed:
                default:
                    msgid = creatingNew.HasValue
                                ? ( creatingNew.Value ? "unableToCreateToken" : "unableToEditToken" )
                                : "failedText";
                    // On failure the exception message is appended after a space when one exists.
                    // Otherwise only the resource text is written.
                    message = Resources.GetString( msgid ) + ( message != null ? " " + message : null );
                    break;
            }

            wr.WriteString(message);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Writes the token's SQL in a sql element. A missing, malformed or unknown TokenGuid makes
        /// the lookup throw, and the handler writes an error element with that exception's message
        /// instead.
        /// </summary>
        protected void GetToken( XmlTextWriter wr )
        {
            try
            {
                var token = Item.GetItem<SimpleToken>( new Guid( TokenGuid ) );
                string sql = token.SqlStatement;
                wr.WriteStartElement( "sql" );
                wr.WriteString(sql);
                wr.WriteEndElement();
            }
            catch( Exception ex )
            {
                EventLog.ReportException( "Failed to retrieve token.", ex );
                wr.WriteStartElement("error");
                wr.WriteString(ex.Message);
                wr.WriteEndElement();
            }
        }

        public bool IsValidName( string tokenName )
        {
            // Null or empty names are rejected before the pattern is applied.
            return !string.IsNullOrEmpty(tokenName) && ValidTokenBaseNameRegex.IsMatch(tokenName);
        }
    }
}
