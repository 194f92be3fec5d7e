using System;
using System.Collections;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
	public class GridControlColumnCollection : CollectionBase
	{
		#region Globals
		private Grid grid;
		#endregion
		#region Constructors
		public GridControlColumnCollection(Grid parentGrid)
		{
			grid = parentGrid;
		}
		public GridControlColumnCollection(GridControl aGrid)
		{
			grid = aGrid.Grid;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Each read returns the list's wrapper for the grid column, so two reads are the same
		/// reference.
		/// </summary>
		public GridControlColumn this[int index] 
		{
			get 
			{
				SynchronizeColumns();
				return (GridControlColumn)List[index];
			}
			set 
			{
				// Both the local list and level 0 of the grid are replaced at the same index, so
				// the two must already line up.
				List[index] = value; // index still references the same object
				grid.Levels[0].Columns[index] = value.CAGridColumn;
			}
		}

		public GridControlColumn this[object obj] 
		{
			get 
			{
				int index = IndexOf(obj);
				if (index >= 0)
				{
					return this[index];
				}
				return null;
			}
			set 
			{
				int index = IndexOf(obj);
				if (index>= 0)
				{
					List[index] = value; // index still references the same object
					grid.Levels[0].Columns[index] = value.CAGridColumn;
				}
				else //add the whole thing
				{
					this.Add(value);
				}	
			}
		}
		
		public int IndexOf(object obj)
		{
			// An int is returned unchanged, with no range check.
			if (obj is int)
			{
				return (int)obj;
			}
			else if (obj == null)
			{
				return -1;
			}
			else if (obj is GridControlColumn)
			{
				for (int index = 0; index < grid.Levels[0].Columns.Count; index++)
				{
					// Matches by reference in the local list but loops over the grid's count, so
					// the two counts must be equal.
					if (List[index] == obj)
					{
						return index;
					}
				}
				return -1;
			}
			else if (obj is string)
			{
				for (int index = 0; index < grid.Levels[0].Columns.Count; index++)
				{
					// The string lookup compares DataField and ignores case. The first match wins.
					if (string.Compare(grid.Levels[0].Columns[index].DataField, obj as string, true) == 0)
					{
						return index;
					}
				}
				return -1;
			}
			else
				throw new System.ArgumentException("Only a GridColumn, string or an int are permitted for the indexer.");
		}

		#endregion
		#region Methods

		internal void SynchronizeColumns()
		{
			// Fills the list only when it is empty and the grid has columns, so calling it again
			// adds no duplicates.
			if(grid.Levels[0].Columns.Count>0 && List.Count==0)
			{
				foreach(GridColumn item in grid.Levels[0].Columns)
				{
					GridControlColumn intermediateItem=new GridControlColumn();
					intermediateItem.CAGridColumn=item;
					List.Add(intermediateItem);
				}
			}
		}

		/// <summary>
		/// Adds a column at the bottom of the Grid
		/// </summary>
		/// <param name="gridColumnControl"></param>
		/// <returns></returns>
		public int Add(GridControlColumn gridColumnControl)
		{
			grid.Levels[0].Columns.Add(gridColumnControl.CAGridColumn);
			return List.Add(gridColumnControl);
		}
		/// <summary>
		/// Inserts a column at index
		/// </summary>
		/// <param name="index"></param>
		/// <param name="gridColumnControl"></param>
		public void Insert(int index, GridControlColumn gridColumnControl)
		{
			grid.Levels[0].Columns.Insert(index, gridColumnControl.CAGridColumn);
			List.Insert(index, gridColumnControl);
		}
		/// <summary>
		/// Removes a column from the grid
		/// </summary>
		/// <param name="gridColumnControl"></param>
		public void Remove(GridControlColumn gridColumnControl)
		{
			// Each side is removed only if it holds the item, so a column missing from either side
			// is skipped.
			if (grid.Levels[0].Columns.Contains(gridColumnControl.CAGridColumn))
			{	
				grid.Levels[0].Columns.Remove(gridColumnControl.CAGridColumn);
			}
			if (List.Contains(gridColumnControl))
			{	
				List.Remove(gridColumnControl);
			}
		}
		/// <summary>
		/// Removes a column from the grid
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			grid.Levels[0].Columns.RemoveAt(index);
			List.RemoveAt(index);
		}
		/// <summary>
		/// Checks if the collection holds the given column
		/// </summary>
		/// <param name="gridColumnControl"></param>
		/// <returns></returns>
		public bool Contains(GridControlColumn gridColumnControl)
		{
			return List.Contains(gridColumnControl);
		}

		protected override void OnClear()
		{
			// Clearing the grid first keeps it matched with the list that the base class empties.
			grid.Levels[0].Columns.Clear();
			base.OnClear ();
		}

		#endregion
	}
}
