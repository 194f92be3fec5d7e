/*
 * Runs the base subscriber handling, then logs an informational event naming the message's type
 * and source. A null message still reaches the base call but is not logged.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;

namespace Brareza.NS.Configuration
{
    [ Guid( "85AE4D2E-8F8F-4094-9314-A7E9DD1EB674" ) ]
    public class NSConfigChangedMsgSubscriber : NSMessageSubscriber
    {
        #region INSMessageSubscriber Members

        /// <summary>
        /// Makes a class a message subscriber
        /// </summary>
        /// <param name="message"></param>

        public override void OnNSMessage( INSMessage message )
        {
            base.OnNSMessage( message );

            if (message != null)
            {
                // GetType().FullName gives the concrete class, for example
                // Brareza.NS.Configuration.DBConfigChangedMessage, not the interface.
                EventLog.ReportInfo( string.Format( "Received NS message (Type: {0}) (Source: {1}).",
                                                   message.GetType().FullName, message.Source ) );
            }
        }
        #endregion
    }
}
