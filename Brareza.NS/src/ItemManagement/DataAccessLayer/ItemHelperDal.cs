using System;
using System.Collections;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.ItemManagement.DataAccessLayer
{
    #region ItemHelper dal
    /// <summary>
    /// Class for handling standard Brareza.NS.ItemManagement.Dll SQL functions
    /// </summary>
    public abstract class ItemHelperDal : DataAccessLayer<ItemHelperDal>
    {
		#region Configuration Management

        /// <summary>
        /// Inserts or updates the scheduled delete date for one item. The procedure's return value
        /// is returned as the int result.
        /// </summary>
        [ReturnValue( ReturnValueType.ReturnValue )]
        public abstract int spItemToDeleteInsUpd( Guid Guid, DateTime DeleteDate );
        
		/// <summary>
        /// Deletes rows in spItemsToDelete
        /// </summary>
        /// <param name="Guid">item to delete</param>
        /// <returns>@@rowcount</returns>
        [ReturnValue( ReturnValueType.ReturnValue )]
        public abstract int spItemToDeleteDel( Guid Guid );

        /// <summary>
        /// Gets a list of guids from spItemToDelete that are in the past
        /// </summary>
        /// <param name="CurrentDateTime">the current date and time</param>
        /// <returns>array of items to delete</returns>
        public abstract List<Guid> spGetItemToDelete( DateTime CurrentDateTime );

		#endregion

        #region ItemName methods
        /// <summary>
        /// Returns an array of Name records for the GUIDs passed, nonlocalised. Deleted or unknown GUIDs are simply not returned.
        /// </summary>
        /// <param name="Guids">Array of ItemGuid to obtain Names for</param>
        /// <returns>An array of Names for the corrisponding non-localised Guids</returns>
        [RetryOnDeadlock]
        [CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
        public abstract List<ItemNameLookup> spGetItemNamesNonlocalised( List<Guid> Guids );

        /// <summary>
        /// This shares its procedure with the List overload above, so both must return identical
        /// columns. Unlike that overload, it has no retry on deadlock.
        /// </summary>
        [ProcedureName( "spGetItemNamesNonlocalised" )]
        [CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
        public abstract List<ItemNameLookup> spGetItemNamesNonlocalisedIC( ICollection<Guid> Guids );
        #endregion

        #region Delay Load methods
        
        /// <summary>
        /// Gets the delay load items of a class
        /// </summary>
        /// <returns>array of DelayLoadItemRecord</returns>
        [ReturnValueConstructorAttribute( "256" )]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByClassGuid( Guid classGuid );
        /// <summary>
        /// The culture overload uses the same constructor capacity of 256 as the overload above.
        /// </summary>
        [ReturnValueConstructorAttribute( "256" )]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByClassGuid( Guid classGuid, string culture );
        /// <summary>
        /// itemGuids is a pre-built string that limits which items are returned.
        /// </summary>
        [ReturnValueConstructorAttribute("256")]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByClassGuid( Guid classGuid, string culture , string itemGuids, bool includeResources );

        /// <summary>
        /// Gets the delay load items implementing an interface
        /// </summary>
        /// <returns>array of DelayLoadItemRecord</returns>
        [ReturnValueConstructorAttribute( "256" )]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByInterfaceGuid( Guid interfaceGuid );
        /// <summary>
        /// itemGuids is a pre-built string. includeResources controls whether resource items are
        /// returned.
        /// </summary>
        [ReturnValueConstructorAttribute( "256" )]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByInterfaceGuid( Guid interfaceGuid , string culture , string itemGuids , bool includeResources );
        [ReturnValueConstructorAttribute( "256" )]
        public abstract List<DelayLoadItemRecord> spGetDelayLoadItemsByInterfaceGuid( Guid interfaceGuid , string culture );

		/// <summary>
		/// Gets the Guids of the installed items among the given items
		/// </summary>
		/// <param name="itemGuidList">item Guids to check</param>
		/// <returns></returns>
		[ProcedureName( "spGetDelayLoadItemsInstalled" )]
		[CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
		public abstract List<Guid> spGetDelayLoadItemsInstalledIEnumerable( IEnumerable<Guid> itemGuidList );


        /// <summary>
        /// Rows are read by column position into ItemClassTypeRow, so the procedure's column order
        /// must match.
        /// </summary>
        public abstract List<ItemClassTypeRow> spGetItemClassTypeByInterfaceGuid( Guid guidInterface );
        #endregion

        #region ItemClass maintenance
        /// <summary>
        /// Updates the validation of the given item classes.
        /// </summary>
        /// <param name="lstClassGuids">List of ItemClass Guids.</param>
        [CallingConventionByDelimitedList( int.MaxValue )]
        public abstract void spUpdateClassValidation(List<Guid> lstClassGuids );

        /// <summary>
        /// This is the ICollection form of spUpdateClassValidation and sends one delimited list.
        /// </summary>
        [ProcedureName( "spUpdateClassValidation" )]
        [CallingConventionByDelimitedList( int.MaxValue )]
        public abstract void spUpdateClassValidationICO( ICollection<Guid> lstClassGuids );
        #endregion

		#region Club Hierarchy Management

        /// <summary>
        /// Tests a single item. For many items, use spFilterHierarchyManagedItems, which takes one
        /// call.
        /// </summary>
        public abstract bool spIsHierarchyManagedItem1( Guid Guid );

        /// <summary>
        /// Gets a list of the items whose hierarchies have been managed
        /// </summary>
        /// <returns>an array of Guids</returns>
        public abstract List<Guid> spGetAllHierarchyManagedItems();
        /// <summary>
        /// This reads the same procedure as spGetAllHierarchyManagedItems and builds a
        /// GuidCollection from it. The constructor argument is passed as "128".
        /// </summary>
        [ReturnValueConstructorAttribute( "128" )]
        [ProcedureName( "spGetAllHierarchyManagedItems" )]
        public abstract GuidCollection spGetAllHierarchyManagedItemsAsGuidCollection();

        /// <summary>
        /// This is the server-scoped form of spGetAllHierarchyManagedItems.
        /// </summary>
        public abstract List<Guid> spGetAllHierarchyManagedItems1( Guid Server );
        public abstract List<Guid> spGetAllHierarchyManagedItemsWithPresentation( Guid Server );
        /// <summary>
        /// This is the GuidCollection form, mapped by name to spGetAllHierarchyManagedItems.
        /// </summary>
        [ReturnValueConstructorAttribute( "128" )]
        [ProcedureName( "spGetAllHierarchyManagedItems" )]
        public abstract GuidCollection spGetAllHierarchyManagedItems1AsGuidCollection( Guid Server );

        /// <summary>
        /// Gets the Guids of a resource class and all its derived classes, given a base guid
        /// </summary>
        /// 
        /// <param name="BaseClassGuid">a ClassGuid</param>
        /// <returns>An array of guids of the class and its derived classes</returns>
        public abstract List<Guid> spGetChildClassGuids( Guid BaseClassGuid );

        /// <summary>
        /// Clears the hierarchy-managed mark of one item. The procedure's return value is returned
        /// as the int result.
        /// </summary>
        [ReturnValue( ReturnValueType.ReturnValue )]
        public abstract int spResetHierarchyManagedItem1( Guid Guid );

        /// <summary>
        /// Resets all hierarchy managed items
        /// </summary>
        /// <returns>rowcount</returns>
        [ReturnValue( ReturnValueType.ReturnValue )]
        public abstract int spResetAllHierarchyManagedItems();

        /// <summary>
        /// Same as the overload above, but limited to the given Server.
        /// </summary>
        [ReturnValue( ReturnValueType.ReturnValue )]
        public abstract int spResetAllHierarchyManagedItems1( Guid Server );
        #endregion

		#region Security & Collections

        /// <summary>
        /// Filters a set of item Guids by class.
        /// Optionally, items of the derived classes of the given classes are included.
        /// </summary>
        /// <param name="itemGuids">A list of item Guids</param>
        /// <param name="classGuids">A list of Class Guids</param>
        /// <param name="includeDerivedClasses">Include derived classes of classGuids</param>
        /// <returns>A list of item Guids</returns>
        public abstract List<Guid> spFilterNonResourceItemGuidsByClassGuids( string itemGuids, string classGuids, bool includeDerivedClasses );

        /// <summary>
        /// This shares the procedure with the string overload above. Callers must build the
        /// comma-delimited strings themselves.
        /// </summary>
        [ProcedureName( "spFilterNonResourceItemGuidsByClassGuids" )]
        public abstract Set<Guid> spFilterNonResourceItemGuidsByClassGuidsAsSet( string itemGuids, string classGuids, bool includeDerivedClasses );

        /// <summary>
        /// Both id lists are sent as comma-delimited strings. This keeps the procedure's
        /// text-parameter contract of the string overload.
        /// </summary>
        [ProcedureName( "spFilterNonResourceItemGuidsByClassGuids" )]
        [CallingConventionByDelimitedList( int.MaxValue, Delimiter = ",", ResultCountRatio = 1 )]
        public abstract Set<Guid> spFilterNonResourceItemGuidsByClassGuidsICollection( ICollection<Guid> itemGuids , ICollection<Guid> classGuids , bool includeDerivedClasses );

        /// <summary>
        /// This differs from the ICollection form only in accepting a lazily enumerated item
        /// source. Class guids still need a collection.
        /// </summary>
        [ProcedureName( "spFilterNonResourceItemGuidsByClassGuids" )]
        [CallingConventionByDelimitedList( int.MaxValue, Delimiter = ",", ResultCountRatio = 1 )]
        public abstract Set<Guid> spFilterNonResourceItemGuidsByClassGuidsIEnumerable( IEnumerable<Guid> itemGuids , ICollection<Guid> classGuids , bool includeDerivedClasses );


        /// <summary>
        /// Saves the required permissions for an item in the database table
        /// 
        /// </summary>
        /// <param name="itemGuid">Guid of the item to change the associated permissions for</param>
        /// <param name="permissions">list of GUIDs representing the required permissions</param>
        /// <param name="hint">A hint under which the permissions are stored</param>
        public abstract void spSaveItemRequiredPermissions( Guid itemGuid , string permissions , string hint );
        /// <summary>
        /// This shares the procedure with the string overload, so the permissions collection must
        /// serialise to the same ','-delimited form the procedure parses.
        /// </summary>
        [CallingConventionByDelimitedList( ',' )]
        [ProcedureName( "spSaveItemRequiredPermissions" )]
        public abstract void spSaveItemRequiredPermissions2( Guid itemGuid , ICollection<Guid> permissions , string hint );

        /// <summary>
        /// Retrieve the required permissions associated with an item
        /// </summary>
        /// <param name="itemGuid">Guid of the item to load the associated permissions for</param>
        /// <returns>List of permission Guids</returns>
        [ReturnValueConstructorAttribute( "5" )]
        public abstract List<Guid> spLoadItemRequiredPermissions( Guid itemGuid, string hint );
        #endregion

		#region Clubhierarchy canary
		
        public abstract bool spWasHierarchyPublished( Guid ItemGuid );
        public abstract void spMarkItemHierarchyPublished( Guid guid );
        public abstract Guid spIsSecurityResTypeScopeCollection( Guid securityScope );

        /// <summary>
        /// The result is the deleted flag. The name comes back through the out parameter.
        /// </summary>
        public abstract bool spIsItemDeleted( Guid deletedItemGuid , out string name );

        [CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
        public abstract List<Guid> spFilterHierarchyManagedItems( List<Guid> itemGuids );

        /// <summary>
        /// Variant of spFilterHierarchyManagedItems that takes any ICollection. It returns
        /// the subset of the given Guids that are hierarchy managed, not a per-item flag.
        /// </summary>
        [ProcedureName( "spFilterHierarchyManagedItems" )]
        [CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
        public abstract List<Guid> spIsHierarchyManagedItems( ICollection<Guid> itemGuids );

        /// <summary>
        /// Same as the list form above, but the result is a Set for membership tests.
        /// </summary>
        [CallingConventionByDelimitedList( int.MaxValue, ResultCountRatio = 1 )]
        [ProcedureName( "spFilterHierarchyManagedItems" )]
        public abstract Set<Guid> spIsHierarchyManagedItemsSet( ICollection<Guid> itemGuids );
        /// <summary>
        /// The list is built with the constructor argument "16".
        /// </summary>
        [ReturnValueConstructorAttribute( "16" )]
        public abstract List<Guid> spGetInstalledItemClassBaseGuids( Guid guidClass );

		#endregion
	
		#region Utility routines

        /// <summary>
        /// This reuses the delay-load-by-interface procedure and keeps only the item Guids. Only
        /// the given itemGuids are sent, as a delimited list. The call is retried on deadlock, so
        /// the procedure must stay free of side effects.
        /// </summary>
        [ProcedureName( "spGetDelayLoadItemsByInterfaceGuid") ]
        [RetryOnDeadlock]
        [ReturnValueConstructorAttribute( "256" )]
        [CallingConventionByDelimitedList( int.MaxValue )]
        public abstract List<Guid> spFilterItemsByInterfaceGuid( Guid interfaceGuid , ICollection<Guid> itemGuids, bool includeResources );

        /// <summary>
        /// Same procedure and attributes as the list form above, but the result is returned as a
        /// Set.
        /// </summary>
        [ReturnValueConstructorAttribute( "256" )]
        [CallingConventionByDelimitedList( int.MaxValue )]
        [RetryOnDeadlock]
        [ProcedureName( "spGetDelayLoadItemsByInterfaceGuid" )]
        public abstract Set<Guid> spFilterItemsByInterfaceGuidAsSet( Guid interfaceGuid , ICollection<Guid> itemGuids , bool includeResources );

		#endregion

		#region FolderCreatableItemTemplatesDataset
        /// <summary>
        /// Guids are sent as one comma-delimited list. A null excludeAttributes is passed through
        /// as it is rather than being treated as zero.
        /// </summary>
        [ProcedureName( "spGetItemsGuidNameAttributes" )]
        [CallingConventionByDelimitedList( int.MaxValue, Delimiter = "," )]
        public abstract List<ItemGuidNameAttributesRow> spGetItemsGuidNameAttributes( ICollection<Guid> guids , string culture , int? excludeAttributes );
		
        /// <summary>
        /// The privileges are sent as one comma-delimited list. The rows go through the
        /// single-argument Add below, so classes that repeat a GUID end up as one entry.
        /// </summary>
        [CallingConventionByDelimitedList( int.MaxValue,Delimiter="," )]
        [ProcedureName( "spGetFolderCreatableItemClasses" )]
		[return: DataProcessor(RowType = typeof(PresentationFolder.CreatableItemClass), Add=true)]
        public abstract FolderCreatableItemClassesHash<PresentationFolder.CreatableItemClass> spGetFolderCreatableItemClassesAsHashtable(Guid folderGuid, ICollection<Guid> privileges, bool inherited, string culture);

        /// <summary>
        /// This overload calls the same procedure as the privilege-filtered one above but passes no
        /// privilege list. Keep the return type in step with that overload, because both fill the
        /// same hash type.
        /// </summary>
        [ProcedureName( "spGetFolderCreatableItemClasses" )]
		[return: DataProcessor(RowType = typeof(PresentationFolder.CreatableItemClass), Add=true)]
        public abstract FolderCreatableItemClassesHash<PresentationFolder.CreatableItemClass> spGetFolderCreatableItemClassesAsHashtable( Guid folderGuid , bool inherited, string culture );

        public abstract List<GuidNameRow> spGetCreatableItemTemplates( Guid itemGuid , string Culture );
		#endregion

        #region Context help

        /// <summary>
        /// The procedure result is read as a string rather than as a row set.
        /// </summary>
        [ReturnValue( ReturnValueType.String )]
        public abstract string spItemContextHelp( Guid Guid );
        #endregion
    }
    #endregion

    #region support classes
    /// <summary>
    /// Hashtable of creatable item classes keyed by their item class GUID
    /// also see PresentationFolder.CreatableItemClass
    /// </summary>
    public class FolderCreatableItemClassesHash<T> : Hashtable where T : PresentationFolder.CreatableItemClass 
    {
        /// <summary>
        /// This overload takes the base CreatableItemClass rather than T, so the constraint on T
        /// does not limit what can be stored here. It sits beside the inherited Add(object, object)
        /// and does not replace it.
        /// </summary>
        public void Add( PresentationFolder.CreatableItemClass row )
        {
            // The indexer is used instead of Hashtable.Add, so a second row with the same
            // ItemClassGuid replaces the earlier one rather than throwing. A null row throws
            // before anything is stored.
            this[row.ItemClassGuid] = row;
        }
    }

    /// <summary>
    /// Useful for returning the GUID and NAME, which is the most common pair to
    /// stick in a tree or list.
    /// </summary>
    /// 
    public class ItemGuidNameAttributesRow
    {
        /// <summary>
        /// GUID in Item tables to return
        /// </summary>
        [ColumnNumber( 0 )]
        public Guid Guid;

        /// <summary>
        /// Name in Item tables to return
        /// </summary>
        [ColumnNumber( 1 )]
        public string Name;

        /// <summary>
        /// Attributes
        /// </summary>
        [ColumnNumber(2)]
        public ItemAttributes ItemAttributes;
    }

    /// <summary>
    /// Returns a single item and its name
    /// </summary>
    public class ItemNameLookup
    {
        /// <summary>
        /// An item GUID
        /// </summary>
        [ColumnNumber( 0 )]
        public Guid Guid;

        /// <summary>
        /// An item name
        /// </summary>
        [ColumnNumber( 1 )]
        public string Name;
    }

    public class ItemClassTypeRow
    {
        [ColumnNumber( 0 )]
        public Guid Guid;

        [ColumnNumber( 1 )]
        public Guid ClassGuid;

        /// <summary>
        /// Interned, because the same assembly name is likely to repeat across many rows.
        /// </summary>
        [ColumnNumber( 2 ), StringIntern]
        public string Assembly;

        [ColumnNumber( 3 ), StringIntern]
        public string Type;

        /// <summary>
        /// Nullable, so a NULL column maps to null instead of failing.
        /// </summary>
        [ColumnNumber(4)]
        public DateTime?  LastValidated;
    }
    #endregion
}
