namespace Brareza.Diagnostics.SourceGrid.Cells.Virtual
{
	/// <summary>
	/// Base of the virtual cells: one instance serves many positions of the grid it is bound to.
	/// </summary>
	public abstract class CellVirtual : ICellVirtual
	{
		private GridVirtual grid;
		private VisualModels.Common visualModel = new VisualModels.Common();

		public GridVirtual Grid
		{
			get { return this.grid; }
		}

		public VisualModels.Common VisualModel
		{
			get { return this.visualModel; }
			set { this.visualModel = value; }
		}

		public void BindToGrid(GridVirtual grid)
		{
			this.grid = grid;
		}

		public abstract object GetValue(Position position);

		public abstract void SetValue(Position position, object value);
	}
}
