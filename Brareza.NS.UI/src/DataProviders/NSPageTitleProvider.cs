/*
 * Backs a page title control for one item. The item is loaded read-only at construction and
 * supplies the name, description and icon shown. Edits are written through a writable copy loaded
 * on each update. Any failure while constructing, including an empty guid, is swallowed and leaves
 * m_item null, so Title and Description return empty strings and neither edit flag can be true.
 * Updates raise Before and After events around the save, each carrying the item and the filtered
 * input. The icon comes from the item's presentation interface when it has one, otherwise from the
 * spGetTreeImageName stored procedure.
 */
using System;
using System.Web;
using Brareza.NS.ItemManagement;
using Brareza.WebControls.DataProviders;
using Brareza.NS.StandardItems;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using System.Data;
using System.Web.UI;
using System.Web.Security;

namespace Brareza.NS.UI.DataProviders
{
	public class NSPageTitleProvider : Brareza.WebControls.IPageTitleProvider
	{

        /// <summary>
        /// Null when loading failed. Every getter checks it before use, except IconUrl, which then
        /// falls back to the database lookup.
        /// </summary>
        protected Brareza.NS.ItemManagement.Item m_item;

		protected System.Guid m_itemGuid = System.Guid.Empty;

		public NSPageTitleProvider(System.Guid itemGuid)
		{
			m_itemGuid = itemGuid;
			try
			{
				// Loaded read-only; the update methods do not use this field and load their own
				// writable item.
				this.m_item = this.GetItem( m_itemGuid, false );
                
			}
			catch (Exception)
			{
				//this may fail since we don't know where we will have our page title
				//in our pages.. so we will try and see if we are about to catch the 
				//thing.. this is a temp hack.
                	
			}
		}

        /// <summary>
        /// The page and parameterless overloads only work out the item guid through
        /// ProviderHelpers, then share the loading path of the guid constructor.
        /// </summary>
        public NSPageTitleProvider( Page page )
            : this( ProviderHelpers.GetGuidFromPage( page ) )
        {
        }

        public NSPageTitleProvider()
            : this( ProviderHelpers.GetGuidFromPage() )
        {
        }


        private Brareza.NS.ItemManagement.Item GetItem( Guid itemGuid, bool writable )
        {
            // Guid.Empty is rejected with an exception. The constructor catches it, but
            // UpdateTitle and UpdateDescription let it reach the caller.
            if( itemGuid != Guid.Empty )
            {
                return (Brareza.NS.ItemManagement.Item)Brareza.NS.ItemManagement.Item.GetItem( itemGuid, writable ? ItemLoadFlags.Writeable : ItemLoadFlags.Default );
            }
            else
            {
                throw new Exception("PageTitleControl: There is no guid associated with this page.");
            }
        }

		private bool enableEditTitle = true;
		public virtual bool EnableEditTitle
		{
			set{ this.enableEditTitle = value; }
			get{ return enableEditTitle; }
		}

		private bool enableEditDescription = true;
		public virtual bool EnableEditDescription
		{
			set
			{  this.enableEditDescription = value; }
			get{ return enableEditDescription; }
		}

        public virtual WebControls.IMenuProvider ContextMenuDataProvider
        {
            get
            {
                // A new menu provider is built for the item's guid on every read.
                return new NSMenuProvider( m_itemGuid );
            }
        }
        
        public virtual String Title
		{
			get
			{
				if( this.m_item != null )
				{
					return this.m_item.Name;
				}
                return string.Empty;
			}
		}

		public virtual String Description
		{
			get
			{
				if( m_item != null )
				{
                    //BUG # 71512: If the description is empty and this is a read-only role,
                    //the description for service is displayed blank. We need to display
                    //a blank space when the description is empty and the user does not
                    //have required security rights.
                    if(!this.CanEditDescription && string.IsNullOrEmpty(m_item.Description))
                        return " ";

					return this.m_item.Description;
				}
                return string.Empty;
			}
		}

        public virtual String IconUrl
        {
			get
			{
                // When m_item is null or lacks IItemPresentation, the 'as' gives null and the
                // stored-procedure path runs with m_itemGuid.
                IItemPresentation itemPresentation = this.m_item as IItemPresentation;
				if( itemPresentation != null )
				{
					return itemPresentation.GetTreeNodeImage( TreeNodeImage.Default );
				}
				else
				{                    
					DataSet dsItem = new DataSet();
					string imageUrl = string.Empty;
					using ( DatabaseContext dbContext = DatabaseContext.GetContext() )
					{
						System.Data.SqlClient.SqlCommand cmd = (System.Data.SqlClient.SqlCommand) dbContext.CreateCommand();
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandText = "spGetTreeImageName";

                        cmd.Parameters.Add("@Guid", System.Data.SqlDbType.UniqueIdentifier).Value = this.m_itemGuid;
                        // The culture is sent as the current UI culture name, such as "en-US", in
                        // a parameter limited to 10 characters.
                        cmd.Parameters.Add("@Culture", System.Data.SqlDbType.VarChar, 10).Value = System.Globalization.CultureInfo.CurrentUICulture.ToString();

						IDbDataAdapter reader = dbContext.CreateDataAdapter( cmd );
						reader.Fill( dsItem );
					}
					// Only the first row's ImageUrl is used, and an empty result gives an empty
					// string.
					if( dsItem.Tables[ 0 ].Rows.Count > 0 )
					{
						DataRow drItem = dsItem.Tables[ 0 ].Rows[ 0 ];
						imageUrl = drItem[ "ImageUrl" ].ToString();
					}

					return imageUrl;
				}
			}
		}

        public virtual Boolean IsHierarchyManaged
        {
            // Queries by guid rather than through m_item, so it still answers when loading the
            // item failed.
            get{ return ItemHelper.IsHierarchyManaged( m_itemGuid ); }
        }

		public event EventHandler<NSPageTitleProviderEventArgs> BeforeUpdateTitle;
		public event EventHandler<NSPageTitleProviderEventArgs> AfterUpdateTitle;
		public event EventHandler<NSPageTitleProviderEventArgs> BeforeUpdateDescription;
		public event EventHandler<NSPageTitleProviderEventArgs> AfterUpdateDescription;
		
        public virtual void UpdateTitle(String newTitle)
		{
			// The input is filtered before the handlers see it, so events and the saved name both
			// carry the filtered text.
			string inputString = Brareza.WebControls.WebControlUtilities.FilterUnsafeInput( newTitle );

            Item item = this.GetItem( m_itemGuid, true );
            
            if( BeforeUpdateTitle != null )
            {
                // Handlers run before the name changes. If one throws, the name is neither changed
                // nor saved.
                BeforeUpdateTitle( this, new NSPageTitleProviderEventArgs( item, inputString ) );
            }

			item.Name = inputString;
			item.Save();

            if ( AfterUpdateTitle != null )
            {
                AfterUpdateTitle( this, new NSPageTitleProviderEventArgs( item, inputString ) );
            }
		}

        public virtual void UpdateDescription( String newDescription )
		{ 
			// Follows the same order as UpdateTitle: filter, load writable, raise Before, assign
			// and save, raise After.
			string inputString = Brareza.WebControls.WebControlUtilities.FilterUnsafeInput( newDescription );
			Brareza.NS.ItemManagement.Item item = this.GetItem( m_itemGuid, true );
            
            if ( BeforeUpdateDescription != null )
            {
                BeforeUpdateDescription( this, new NSPageTitleProviderEventArgs( item, inputString ) );
            }
            
			item.Description = inputString;
			item.Save();

            if ( AfterUpdateDescription != null )
            {
                AfterUpdateDescription( this, new NSPageTitleProviderEventArgs( item, inputString ) );
            }
		}

        public virtual Boolean CanEditTitle
        {
            get
            {
                if( m_item == null )
                    return false;

                // Both the EnableEditTitle switch and the item's own CanModify check must allow
                // the edit.
                return EnableEditTitle && m_item.CanModify();
            }
        }

        public virtual Boolean CanEditDescription
        {
            get
            {
                if( m_item == null )
                    return false;

                return EnableEditDescription && m_item.CanModify();
            }
        }
	}

    /// <summary>
    /// Carries the item being updated and the filtered value about to be, or just, saved.
    /// </summary>
    public class NSPageTitleProviderEventArgs : EventArgs
    {
        private IItem item;
        private string newValue;

        public NSPageTitleProviderEventArgs( IItem item, string newValue )
        {
            this.item = item;
            this.newValue = newValue;
        }

        public IItem Item
        {
            get
            {
                return this.item;
            }
        }

        public string NewValue
        {
            get
            {
                return this.newValue;
            }
        }
    }
}
