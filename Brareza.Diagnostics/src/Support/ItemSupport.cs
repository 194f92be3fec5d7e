/*
 * Reads items, collection memberships, class records, base classes, interfaces, resource
 * associations, item references and inventory rows from a SQL database into lightweight objects.
 * Each public method opens a connection through DBSupport.CreateConnection(true), returns null
 * when no connection comes back, binds a Guid or alias parameter and maps rows through ReadItem,
 * ReadItemClass or an inline loop. Exceptions are swallowed: most methods then return null, while
 * the base-class and interface lookups return an empty array. When a class row has no type name, a
 * static cache built once by scanning the listed assemblies in a temporary AppDomain supplies type
 * and assembly details by GUID.
 */
using System;
using System.Security;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Web;
using System.Xml.XPath;
using System.Management;
using System.Reflection;

namespace Brareza.Diagnostics.Support
{
	// Query-based information
	public sealed class ItemSupport
	{
		#region Private Constants
        /// <summary>
        /// IsResource is computed as 1 when a matching ItemResourceType row exists and 0 otherwise;
        /// ReadItem requires this column.
        /// </summary>
        private const string SelectItemByGuid = @"
SELECT TOP 1 i.*, IsResource = cast (case when r.Guid is null then 0 else 1 end as bit)
FROM vItem i
left join ItemResourceType r on r.Guid = i.Guid    
WHERE i.Guid=@Guid";

        /// <summary>
        /// Returns the collections that contain the given item: membership rows whose ResourceGuid
        /// is the item are joined to the collection's own item row, capped at 2000 and oldest
        /// first.
        /// </summary>
        private const string SelectCollectionsByItemGuid = @"
select top 2000 i.*, IsResource = cast (case when r.Guid is null then 0 else 1 end as bit)
from 
	vItem i join CollectionMembership m on i.Guid=m.CollectionGuid
	left join ItemResourceType r on r.Guid = i.Guid
where 
	m.ResourceGuid = @Guid
order by i.CreatedDate";

        private const string SelectItemClassByGuid = "SELECT TOP 1 * FROM Class WHERE Guid=@Guid";

        /// <summary>
        /// The LEFT JOIN keeps base classes that have no Class row; their Type comes back NULL,
        /// which GetItemBaseClasses treats as a sign to search the assembly cache.
        /// </summary>
        private const string SelectItemBaseClassesByGuid = "SELECT Guid=cbc.BaseClassGuid,c.Type,c.Assembly,c.CreatedDate,c.ModifiedDate FROM ClassBaseClass cbc LEFT JOIN Class c ON cbc.BaseClassGuid=c.Guid WHERE cbc.ClassGuid=@Guid order by Depth";
        /// <summary>
        /// Only interface GUIDs come back; GetItemBaseInterfaces fills in type details from the
        /// assembly cache.
        /// </summary>
        private const string SelectItemBaseInterfacesByGuid = "SELECT InterfaceGuid FROM ClassInterface ci WHERE ClassGuid=@Guid";

		/// <summary>
		/// Assembly display names tried in order by EnumerateUnregisteredClasses; scanning stops at
		/// the first one that loads and exposes the IItem interface.
		/// </summary>
		private static readonly string[] NSAssemblies = new string[] { 
			"Brareza.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.0.0.0",
			"Brareza.NS,Culture=\"\",PublicKeyToken=d516cb311cfb6e4f,Version=6.1.0.0" 
		};

		/// <summary>
		/// Same shape as SelectItemByGuid, but matched on Alias.
		/// </summary>
		private const string SelectItemByAlias = @"
SELECT TOP 1 i.*, IsResource = cast (case when r.Guid is null then 0 else 1 end as bit)
FROM vItem i
left join ItemResourceType r on r.Guid = i.Guid   
WHERE Alias=@Alias";


		/// <summary>
		/// The first half returns children of the item (IsParent 1) and the second its parents (0);
		/// Type is the association type item's name and Name is the other resource's name. UNION
		/// also drops duplicate rows.
		/// </summary>
		private const string SelectAssocQuery = @"
select  Type = i.Name, Guid = ChildResourceGuid, i2.Name ,ra.CreatedDate, IsParent = 1   
from ResourceAssociation  ra
join vNonResourceItem i on i.Guid = ResourceAssociationTypeGuid 
join vResourceItem i2 on i2.Guid = ChildResourceGuid
where ParentResourceGuid = @Guid
union 
select  Type = i.Name, Guid = ParentResourceGuid, i2.Name ,ra.CreatedDate, 0  
from ResourceAssociation  ra
join vNonResourceItem i on i.Guid = ResourceAssociationTypeGuid 
join vResourceItem i2 on i2.Guid = ParentResourceGuid
where ChildResourceGuid = @Guid";

		/// <summary>
		/// Lists references in both directions; IsParent is cast to bit so GetBoolean can read it,
		/// and the ordering puts child rows (0) before parent rows, each sorted by name.
		/// </summary>
		private const string SelectRefsSql = @"
select Guid = ParentItemGuid , Name , ir.ReferenceType, ir.CreatedDate, 
ir.ModifiedDate, ir.Hint, IsParent = cast(1 as bit) 
From ItemReference ir
join vItem i on i.Guid = ParentItemGuid
where ChildItemGuid = @Guid 
union
select ChildItemGuid , Name , ir.ReferenceType, ir.CreatedDate, 
ir.ModifiedDate, ir.Hint, IsParent = cast(0 as bit) 
From ItemReference ir
join vItem i on i.Guid = ChildItemGuid
where ParentItemGuid = @Guid
order by IsParent,Name";

		/// <summary>
		/// Set once the first scan has run, whether or not any assembly loaded, so a failed scan is
		/// not retried.
		/// </summary>
		private static bool classesEnumerated = false;
		/// <summary>
		/// Maps a type GUID to its LightweightItemClass; filled only under its SyncRoot lock.
		/// </summary>
		private static Hashtable unregisteredClasses = new Hashtable();

		/// <summary>
		/// Private constructor: the class is used only through its static members.
		/// </summary>
		private ItemSupport()
		{
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Returns the first matching item, or null when there is no row, no connection, or any
		/// error.
		/// </summary>
		public static LightweightItem GetItem(Guid itemGuid)
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectItemByGuid;
					command.Parameters.Add( "@Guid", SqlDbType.UniqueIdentifier );
					command.Parameters[ "@Guid" ].Value = itemGuid;

					using( IDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
						return ReadItem( reader );
				}
			}
			catch
			{
				return null;
			}
		}

			
		/// <summary>
		/// Returns the containing collections as LightweightItem objects, or an empty list when
		/// there are none; null on no connection or error.
		/// </summary>
		public static IList GetItemCollections(Guid itemGuid)
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{

					if( connection == null )
						return null;

					ArrayList collections = new ArrayList();

					SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectCollectionsByItemGuid;
					command.Parameters.Add( "@Guid", SqlDbType.UniqueIdentifier );
					command.Parameters[ "@Guid" ].Value = itemGuid;

					using( IDataReader reader = command.ExecuteReader() )
					{
						LightweightItem        item;
						// ReadItem also returns null for a row it cannot map, so one bad row
						// silently ends the list early.
						while((item = ReadItem( reader )) != null)
							collections.Add( item );
					}
					return collections;
				}
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Returns the Class row for the GUID; when its Type is NULL only Guid is filled in.
		/// </summary>
		public static LightweightItemClass GetItemClass(Guid itemGuid)
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectItemClassByGuid;
					command.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier );
					command.Parameters[ "@Guid" ].Value = itemGuid;

					using( IDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
						return ReadItemClass( reader );
				}
			}
			catch
			{
				return null;
			}
		}


        /// <summary>
        /// Returns an item class instance for an item class that may be missing from the Class table data.
        /// </summary>
        private static LightweightItemClass FindUnregisteredClass( Guid classGuid )
        {
            // Triggers the one-time scan; a GUID not in the cache yields null through the 'as'
            // cast.
            EnumerateUnregisteredClasses();

            return unregisteredClasses[ classGuid ] as LightweightItemClass;
        }


        /// <summary>
        /// Fills the table of unregistered item classes - probably not terribly reliable ...
        /// </summary>
        private static void EnumerateUnregisteredClasses()
        {
            // Fast path without taking the lock once the scan has finished.
            if( classesEnumerated )
                return;

            lock( unregisteredClasses.SyncRoot )
            {
                // Checked again inside the lock because another thread may have finished the scan
                // while this one waited.
                if( classesEnumerated )
                    return;

                // Seeds the cache with System.Object, keyed by its Type.GUID, with
                // DateTime.MinValue dates since there is no table row.
                Type itemType        = typeof( object );
                LightweightItemClass itemClass = new LightweightItemClass();
                itemClass.Assembly   = itemType.Assembly.GetName().FullName;
                itemClass.CreatedDate = DateTime.MinValue;
                itemClass.ModifiedDate = DateTime.MinValue;
                itemClass.Guid        = itemType.GUID;
                itemClass.Type        = itemType.FullName;
                unregisteredClasses[ itemType.GUID ] = itemClass;

                AppDomain domain = null;

                try
                {
                    //
                    // NS assemblies
                    //

                    domain = AppDomain.CreateDomain( "ItemBrowserDomain" );

                    foreach( String nsAssembly in NSAssemblies )
                    {
                        try
                        {
                            // A load failure for one name is caught inside the loop, so the next
                            // name is still tried.
                            Assembly assembly = domain.Load( nsAssembly );
                            if( assembly != null )
                            {
                                AssemblyName assemblyName = assembly.GetName();

                                // Check for IItem support
                                Type itemInterface = assembly.GetType( "Brareza.NS.ItemManagement.IItem",
                                    false, false );
                                // Assemblies that lack the IItem type are skipped.
                                if( itemInterface != null )
                                {
                                    foreach( Type type in assembly.GetTypes() )
                                    {
                                        Guid guid = type.GUID;
                                        // The first entry for a GUID wins, including the seeded
                                        // Object entry.
                                        if( unregisteredClasses.ContainsKey( guid ) )
                                            continue;

                                        // Find IItem-derived types
                                        if( itemInterface.IsAssignableFrom( type ) ||
                                            ( itemInterface.IsInterface && guid != Guid.Empty ) )
                                        {
                                            itemClass = new LightweightItemClass();
                                            itemClass.Assembly          = assemblyName.FullName;
                                            itemClass.CreatedDate       = DateTime.MinValue;
                                            itemClass.ModifiedDate      = DateTime.MinValue;
                                            itemClass.Guid              = guid;
                                            itemClass.Type              = type.FullName;
                                            unregisteredClasses[ guid ] = itemClass;
                                        }
                                    }
                                    // Only the first assembly that has IItem is scanned; later
                                    // names are not tried.
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Unload the appdomain
                    try { if( domain != null )
                          AppDomain.Unload( domain );
                    }
                    catch
                    {
                    }
                }

                classesEnumerated = true;
            }
        }


		/// <summary>
		/// Returns base classes in Depth order; an entry with no Class row is replaced by the
		/// cached entry for its GUID, or else keeps only its Guid. Returns null on no connection
		/// and an empty array on error.
		/// </summary>
		public static LightweightItemClass[] GetItemBaseClasses(Guid classGuid)
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectItemBaseClassesByGuid;
					command.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier );
					command.Parameters[ "@Guid" ].Value = classGuid;

					ArrayList result = new ArrayList();

					using( IDataReader reader = command.ExecuteReader() )
					{
						LightweightItemClass itemClass;
						// ReadItemClass returns null at the end of rows or on a mapping failure,
						// which ends the loop.
						while( ( itemClass = ReadItemClass( reader ) ) != null )
						{
                            // An empty or null Type means ReadItemClass found no Type value,
                            // usually because the LEFT JOIN matched no Class row.
                            if( itemClass.Type == null || itemClass.Type.Length == 0 )
                            {
                                // This class is probably not registered, search the NS assemblies for its type ...
                                LightweightItemClass itemClass2 = FindUnregisteredClass( itemClass.Guid );
                                if( itemClass2 != null )
                                    itemClass = itemClass2;
                            }

							result.Add( itemClass );
						}
					}

					return (LightweightItemClass[])result.ToArray( typeof( LightweightItemClass ) );
				}
			}
			catch
			{
				return new LightweightItemClass[0];
			}
		}

		/// <summary>
		/// Each interface GUID is resolved through the cache; when it is not found, the entry
		/// carries only its Guid. Returns null on no connection and an empty array on error.
		/// </summary>
		public static LightweightItemClass[] GetItemBaseInterfaces( Guid classGuid )
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					System.Data.SqlClient.SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectItemBaseInterfacesByGuid;
					command.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier );
					command.Parameters[ "@Guid" ].Value = classGuid;

					ArrayList result = new ArrayList();

					using( IDataReader reader = command.ExecuteReader() )
					{
                        while( reader.Read() )
                        {
                            Guid interfaceGuid                = reader.GetGuid( 0 );
                            LightweightItemClass itemClass = FindUnregisteredClass( interfaceGuid );
                            if( itemClass == null )
                            {
                                itemClass = new LightweightItemClass();
                                itemClass.Guid = interfaceGuid;
                            }
                            result.Add( itemClass );
                        }
					}

					return (LightweightItemClass[])result.ToArray( typeof( LightweightItemClass ) );
				}
			}
			catch
			{
				return new LightweightItemClass[0];
			}
		}

		/// <summary>
		/// Looks up an item by alias; returns null when nothing matches or on any failure.
		/// </summary>
		public static LightweightItem GetItem(string itemAlias)
		{
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectItemByAlias;
					command.Parameters.Add( "@Alias", SqlDbType.VarChar );
					command.Parameters[ "@Alias" ].Value = itemAlias;

					using( IDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
						return ReadItem( reader );
				}
			}
			catch
			{
				return null;
			}
		}
		#endregion

		#region Private Functions
		/// <summary>
		/// Advances the reader by one row and maps its columns by name; returns null at the end of
		/// rows or when any read throws, for example GetString on a NULL Name. ProductUninstalled
		/// is never set here.
		/// </summary>
		private static LightweightItem ReadItem(IDataReader reader)
		{
			try
			{
				if( reader.Read() )
				{
					LightweightItem item = new LightweightItem();

					item.Guid          = reader.GetGuid       ( reader.GetOrdinal( "Guid"          ) );
					item.ClassGuid     = reader.GetGuid       ( reader.GetOrdinal( "ClassGuid"     ) );
					item.OwnerNSGuid   = reader.GetGuid       ( reader.GetOrdinal( "OwnerNSGuid"   ) );
					item.ProductGuid   = reader.GetGuid       ( reader.GetOrdinal( "ProductGuid"   ) );
					// GetGuid throws on NULL, so the value is checked first; a NULL SecurityGuid
					// leaves Guid.Empty.
					object value       = reader.GetValue      ( reader.GetOrdinal( "SecurityGuid" ) );
					if( value != DBNull.Value )
						item.SecurityGuid  = reader.GetGuid       ( reader.GetOrdinal( "SecurityGuid"  ) );

					item.Attributes    = reader.GetInt32      ( reader.GetOrdinal( "Attributes"    ) );
					item.Alias         = reader.GetString     ( reader.GetOrdinal( "Alias"         ) );
					// A NULL State becomes an empty string rather than null.
					value              = reader.GetValue      ( reader.GetOrdinal( "State"         ) );
					if( value != DBNull.Value )
						item.State         = reader.GetString     ( reader.GetOrdinal( "State"         ) );
					else
						item.State         = "";
					item.Name          = reader.GetString     ( reader.GetOrdinal( "Name"          ) );
					item.Description   = reader.GetString     ( reader.GetOrdinal( "Description"   ) );
					item.CreatedBy     = reader.GetString     ( reader.GetOrdinal( "CreatedBy"     ) );
					item.ModifiedBy    = reader.GetString     ( reader.GetOrdinal( "ModifiedBy"    ) );
					item.CreatedDate   = reader.GetDateTime   ( reader.GetOrdinal( "CreatedDate"   ) );
					item.ModifiedDate  = reader.GetDateTime   ( reader.GetOrdinal( "ModifiedDate"  ) );
					// IsResource exists only in the computed column of the item queries above, so
					// other queries cannot use this reader.
					item.IsResource  = reader.GetBoolean   ( reader.GetOrdinal( "IsResource"  ) );
					return item;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Only Guid is required; when Type is NULL the remaining fields stay default, which
		/// callers read as a class with no registration.
		/// </summary>
		private static LightweightItemClass ReadItemClass(IDataReader reader)
		{
			try
			{
				if( reader.Read() )
				{
					LightweightItemClass itemClass = new LightweightItemClass();
					
					itemClass.Guid = reader.GetGuid     ( reader.GetOrdinal( "Guid"          ) );
					
					int ordinal = reader.GetOrdinal( "Type" );
					object value = reader.GetValue(ordinal);
					if( value != null && !Convert.IsDBNull( value ) )
					{
						itemClass.Type = Convert.ToString( value );
						itemClass.Assembly      = reader.GetString   ( reader.GetOrdinal( "Assembly"  ) );
						itemClass.CreatedDate   = reader.GetDateTime ( reader.GetOrdinal( "CreatedDate"   ) );
						itemClass.ModifiedDate  = reader.GetDateTime ( reader.GetOrdinal( "ModifiedDate"  ) );
					}

					return itemClass;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Reads up to 2000 rows for the resource from the named table. The name is bracket-quoted
		/// with each ] doubled, so "Inv]x" becomes [Inv]]x] and stays one identifier. If either
		/// _ResourceGuid or _id is missing, Columns.Remove throws and the method returns null; it
		/// also returns null on no connection.
		/// </summary>
		public static System.Data.DataTable GetInventoryData(System.Guid resourceGuid, string dataTableName)
		{
			DataTable InventoryData = new DataTable();
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if( connection == null )
						return null;

					SqlCommand command = connection.CreateCommand();
					command.CommandText = "select top 2000 * from [" + dataTableName.Replace( "]", "]]" ) + "] where _ResourceGuid = @ResourceGuid";
					command.Parameters.Add( "@ResourceGuid", SqlDbType.UniqueIdentifier ).Value = resourceGuid;
					SqlDataAdapter da = new SqlDataAdapter( command );
					da.Fill( InventoryData );
					InventoryData.Columns.Remove( "_ResourceGuid" );
					InventoryData.Columns.Remove( "_id" );
				}
			}
			catch
			{
				return null;
			}
			return InventoryData;
		}

		/// <summary>
		/// Returns both parent and child associations, an empty list when there are none, and null
		/// on no connection or error.
		/// </summary>
		public static IList GetResourceAssociations( System.Guid itemGuid )
		{
			ArrayList assocs = new ArrayList();
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if ( connection == null )
						return null;

					SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectAssocQuery;
					SqlParameter param   = command.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier );
					param.Value          =  itemGuid;

					SqlDataReader reader = command.ExecuteReader();
					try
					{
						while ( reader.Read() )
						{
							LightweightResourceAssociation assoc = new LightweightResourceAssociation();
							assoc.Type        = reader.GetString( 0 );
							assoc.Guid        = reader.GetGuid  ( 1 );
							assoc.Name        = reader.GetString( 2 );
							assoc.CreatedDate = reader.GetDateTime (3 );
							// Column 4 holds the literal 1 or 0 from the union, read as an int.
							assoc.IsParent    = (reader.GetInt32(4) == 1) ? true : false;
							assocs.Add( assoc );
						}
					}
					finally
					{
						// The reader is disposed even if mapping throws; the outer catch then
						// returns null and discards the rows already read.
						if(reader != null )
							((IDisposable)reader).Dispose();
					}
				}
			}
			catch
			{
				return null;
			}
			return assocs;
		}

		/// <summary>
		/// Returns references in both directions, an empty list when there are none, and null on no
		/// connection or error.
		/// </summary>
		public static IList GetItemReferences( System.Guid itemGuid )
		{
			ArrayList result = new ArrayList();
			try
			{
				using( SqlConnection connection = DBSupport.CreateConnection( true ) )
				{
					if ( connection == null )
						return null;

					SqlCommand command = connection.CreateCommand();
					command.CommandText = SelectRefsSql;
					SqlParameter param   = command.Parameters.Add( "@Guid", System.Data.SqlDbType.UniqueIdentifier );
					param.Value          =  itemGuid;

					SqlDataReader reader = command.ExecuteReader();
					try
					{
						while ( reader.Read() )
						{
							LightweightItemReference reference = new LightweightItemReference();
							reference.Guid = reader.GetGuid( 0 );
							reference.Name = reader.GetString( 1 );
							// GetByte needs a tinyint column; any other type, or a NULL Hint
							// below, makes the whole call return null.
							reference.RefType = (ItemReferenceType)reader.GetByte(2);
							reference.Created = reader.GetDateTime(3);
							reference.Modified = reader.GetDateTime(4);
							reference.Hint = reader.GetString( 5);
							// The IsParent bit true means the other item is the parent of the
							// given item.
							reference.Direction = (reader.GetBoolean(6)) ?
								ItemReferenceDirection.Parent : ItemReferenceDirection.Child;
							result.Add( reference );
						}
					}
					finally
					{
						if(reader != null )
							((IDisposable)reader).Dispose();
					}
				}
			}
			catch
			{
				return null;
			}
			return result;
		}
		#endregion
	}
}
