using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Configuration.DataAccessLayer;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Configuration
{
	[Guid( "4aa2edd8-b807-4dcf-82f6-dfeb6754f949" )]
	public class ItemReactivator : Item, INSMessageSubscriber, INSMessageFilter
	{
		public ItemReactivator()
		{
		}

        #region INSMessageFilter Members
        /// <summary>
        /// Determines if this should particular NSMessage will be routed to this Subscriber
        /// </summary>
        /// <param name="message">Message being routed</param>
        /// <returns>True if the Subscriber should process this message, otherwise false</returns>
        public bool EvaluateNSMessage(INSMessage message)
        {
            // Every message whose type matches NSMessageTypeGuid is accepted, with no further
            // filtering.
            return true;
        }

        /// <summary>
        /// Gets the source of the message
        /// </summary>
        public string NSMessageSource
        {
            // An empty string, not null, is stored lower-cased in the filter row rather than as
            // DBNull.
            get { return ""; }
        }

        /// <summary>
        /// Gets the type of message
        /// </summary>
        public Guid NSMessageTypeGuid
        {
            // This restricts the filter to database configuration change messages.
            get { return typeof( DBConfigChangedMessage ).GUID; }
        }
        #endregion

        #region INSMessageSubscriber Members

        /// <summary>
        /// Makes a class a message subscriber
        /// </summary>
        /// <param name="message"></param>
        public void OnNSMessage( INSMessage message )
        {
        }

        #endregion

        /// <summary>
        /// Save subscriber record to database
        /// </summary>
        /// <param name="bExistingItem">Whether the item already exists</param>
        protected override void OnSave( bool bExistingItem )
		{
			// The base item is saved before its filter row, so the item exists even if the SQL
			// below fails.
			base.OnSave( bExistingItem );

			using ( AdminDatabaseContext context = AdminDatabaseContext.GetContext() )
			{
				// This is an upsert keyed on the item's Guid, so saving repeatedly updates a
				// single row instead of inserting duplicates.
				string sSqlCmd = 
					@"if exists ( select 1 from [NSMessageFilter] where [FilterGuid] = @FilterGuid )
									update [NSMessageFilter] set [NSMessageTypeGuid] = @NSMessageTypeGuid, [NSMessageSource] = @NSMessageSource, [ModifiedDate] = getdate()
									where [FilterGuid] = @FilterGuid
								else
									insert into [NSMessageFilter] ( [FilterGuid], [NSMessageTypeGuid], [NSMessageSource], [CreatedDate], [ModifiedDate] )
									values ( @FilterGuid, @NSMessageTypeGuid, @NSMessageSource, getdate(), getdate() ) ";
				SqlCommand cmd = (SqlCommand) context.CreateCommand( sSqlCmd );
				cmd.Parameters.AddWithValue( "@FilterGuid", Guid );
				cmd.Parameters.AddWithValue( "@NSMessageTypeGuid", NSMessageTypeGuid );
				// The source is stored lower-cased, which makes matching against NSMessageSource
				// case-insensitive only if readers lower-case their input too.
				cmd.Parameters.AddWithValue( "@NSMessageSource", (NSMessageSource == null) ? (object)DBNull.Value : NSMessageSource.ToLower());
				cmd.ExecuteNonQuery();
			}
		}

		[Obsolete("This appears to be unused.")]
		public static int spNSMessageFilterInsUpd3( Guid FilterGuid, Guid NSMessageTypeGuid, string NSMessageSource )
		{
			return ConfigurationDataAccessLayer.Instance.spNSMessageFilterInsUpd3( FilterGuid, NSMessageTypeGuid,
			                                                                       NSMessageSource );
		}

		protected override void OnDelete()
		{
			// The item is deleted first, and the registrations keyed by the same Guid are removed
			// afterwards.
			base.OnDelete();

			// do side effects of deletion
			NSMessaging.UnregisterNSMessageFilterSubscriberBinding( Guid, Guid );
			// The binding is removed before the filter and the subscriber it links.
			NSMessaging.UnRegisterNSMessageFilter( Guid );
			NSMessaging.UnRegisterNSMessageSubscriber( Guid );
		}
	}
}
