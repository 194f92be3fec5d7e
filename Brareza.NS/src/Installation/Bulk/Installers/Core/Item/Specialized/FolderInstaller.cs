/*
 * Bulk-installs folder items and, after each folder row, fills a FolderBaseFolder table with one
 * row per ancestor of that folder. The insert hooks run in order: pre-insert drops
 * FolderBaseFolder nodes that have no parentFolderGuid element, insert sets the third column of
 * ItemFolder rows to true, and post-insert records the row's parent in a cached child-to-parent
 * map and walks that map upward. The map is loaded from the database on first use and guarded by a
 * lock. Clear drops the map and the cached table so both are rebuilt on next use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Data;
using System.Data.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.Database;


namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
	public class FolderInstaller : ItemMappedTableBulkInstaller
	{
		[ExcludeFromCodeCoverage]
		public FolderInstaller(XmlNode tableMappings) : base(tableMappings)
		{
		}

		[ExcludeFromCodeCoverage]
		public FolderInstaller(XmlNode tableMappings, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(tableMappings, parentNode)
		{
		}

		public override void Clear()
		{
			base.Clear();

			// Dropping both caches makes the next access reload every folder's parent from the
			// database and look the table up again.
			_folderBaseFolderTable = null;
			_folderBaseFolderParentMap = null;
		}

		[ExcludeFromCodeCoverage]
		public override void Commit()
		{
			base.Commit();
		}

		protected override void OnPreInsertNode(InsertEventArgs e)
		{
			if(e.DataTable.TableName == "FolderBaseFolder")
			{
				XmlNode parentGuidNode = e.Node.SelectSingleNode("parentFolderGuid");
				if(parentGuidNode == null)
				{
					// Cancelling skips the node before the base handler runs.
					e.Cancel = true;
					return;
				}
			}

			base.OnPreInsertNode(e);
		}

		protected override void OnInsertNode(RowInsertEventArgs e)
		{
			if(e.DataTable.TableName == "ItemFolder")
			{
				// Column 2 of the ItemFolder row is forced to true for every folder this installer
				// inserts.
				e.Row[2] = true;
			}
			base.OnInsertNode(e);
		}

		protected override void OnPostInsertNode(RowInsertEventArgs e)
		{
			ItemRowInsertEventArgs args = e as ItemRowInsertEventArgs;			
			ProcessFolderBaseFolders(args);
		}

		/// <summary>
		/// Maps each folder guid to a set holding one parent guid; the walks below throw if a set
		/// holds any other count. Volatile plus the lock gives double-checked lazy loading.
		/// </summary>
		private volatile CompressedMultiDictionary<Guid, Guid> _folderBaseFolderParentMap;
		private CompressedMultiDictionary<Guid, Guid> FolderBaseFolderParentMap
		{
			get
			{
				if(_folderBaseFolderParentMap == null)
				{
					lock(_syncObject)
					{
                        // Performance.  The following statement loads all the folder's using the context database on the for the installer.
						// The impact should be minimal, but there could need to be some refactoring if the performance is too large.
                        if(_folderBaseFolderParentMap == null)
						{
							CompressedMultiDictionary<Guid, Guid> map = new CompressedMultiDictionary<Guid, Guid>();
							using(AdminDatabaseContext database = AdminDatabaseContext.GetContext())
							{
								IDbCommand dbCommand = database.CreateCommand("SELECT ItemGuid, ParentFolderGuid FROM ItemFolder WHERE IsFolder = 1");
								using(IDataReader reader = dbCommand.ExecuteReader())
								{
									while(reader.Read())
									{
										Set<Guid> set = new Set<Guid>(1);
										set.Add(reader.GetGuid(1));
										// Assigning rather than adding keeps one parent per
										// folder; a repeated guid keeps the last row read.
										map[reader.GetGuid(0)] = set;
									}
								}
							}
							_folderBaseFolderParentMap = map;

						}
					}
				}
				return _folderBaseFolderParentMap;
			}
		}

		private volatile MappedBulkDataTable _folderBaseFolderTable;
		private MappedBulkDataTable FolderBaseFolderTable
		{
			get
			{
				if(_folderBaseFolderTable == null)
				{
					lock(_syncObject)
					{
						if(_folderBaseFolderTable == null)
						{
							MappedBulkDataTable table = DataTables["FolderBaseFolder"] as MappedBulkDataTable;
							_folderBaseFolderTable = table;
						}
					}
				}
				return _folderBaseFolderTable;
			}
		}

		private readonly object _syncObject = new object();
		
		private void ProcessFolderBaseFolders(ItemRowInsertEventArgs args)
		{
			if(args.DataTable.TableName == "ItemFolder")
			{
				Set<Guid> set = new Set<Guid>();
				// Column 1 is taken as the parent and column 0 as the folder; overwriting means
				// the walks below see this parent even if the database held another.
				set.Add(new Guid(args.Row.ItemArray[1].ToString()));
				FolderBaseFolderParentMap[new Guid(args.Row.ItemArray[0].ToString())] = set;
                
				InstallFolderBaseFolderRows(args.ItemGuid);
			}
		}

		private void InstallFolderBaseFolderRows(Guid itemGuid)
		{
			Guid parentGuid = Guid.Empty;
			if(itemGuid != Guid.Empty)
			{
				ISet<Guid> preExistingFolders = null;
				ISet<Guid> folders = null;
				
				// don't compute some stuff if there are no pre-existing folders
				int level = 1;
				// Right after ProcessFolderBaseFolders stored this item's parent, this lookup
				// finds that parent as preFolder.
				if(FolderBaseFolderParentMap.TryGetValue(itemGuid, out preExistingFolders))
				{
					foreach(Guid preFolder in preExistingFolders)
					{
						level = 1;
						folders = null;
						parentGuid = preFolder;
						bool isAlreadyParent = false;
						// Counts the steps from preFolder to the top of its chain; meeting
						// itemGuid sets isAlreadyParent, so the walk stops one step later instead
						// of looping.
						while(FolderBaseFolderParentMap.TryGetValue(parentGuid, out folders))
						{
							if(isAlreadyParent)
								break;
						
							if(folders.Count != 1)
								throw new InvalidOperationException("Invalid number of parent guids");
						
							foreach(Guid folderGuid in folders)
							{
								if(folderGuid == itemGuid)
								{
									isAlreadyParent = true;
								}
								level++;
								parentGuid = folderGuid;
								// The break takes the single element of the set.
								break;
							}
						}

						parentGuid = itemGuid;
						// Walks up from the item, writing rows keyed on preFolder whose levels
						// continue from the count above; with C under B under A and preFolder B,
						// the count ends at 2 and rows (B,B,2) and (B,A,3) are written.
						while(FolderBaseFolderParentMap.TryGetValue(parentGuid, out folders))
						{
							if(folders.Count != 1)
								throw new InvalidOperationException("Invalid number of parent guids");
						
							foreach(Guid folderGuid in folders)
							{
								FolderBaseFolderTable.Insert(new object[] { preFolder, folderGuid, level });
								level++;
								parentGuid = folderGuid;
								break;
							}
						}
					}
				}
				
				folders = null;
				parentGuid = itemGuid;
				level = 1;
				// Writes one row per ancestor, level 1 for the direct parent; with C under B under
				// A, rows (C,B,1) and (C,A,2) are written, stopping when A has no entry.
				while(FolderBaseFolderParentMap.TryGetValue(parentGuid, out folders))
				{
					if(folders.Count != 1)
						throw new InvalidOperationException("Invalid number of parent guids");
						
					foreach(Guid folderGuid in folders)
					{
						FolderBaseFolderTable.Insert(new object[] { itemGuid, folderGuid, level });
						level++;
						parentGuid = folderGuid;
						break;
					}
				}
			}
		}
    }
}
