namespace Brareza.Diagnostics.SourceGrid.Cells
{
	/// <summary>
	/// A cell that serves values for positions of a grid and draws them with its visual model.
	/// </summary>
	public interface ICellVirtual
	{
		GridVirtual Grid { get; }

		VisualModels.Common VisualModel { get; }

		object GetValue(Position position);

		void SetValue(Position position, object value);
	}
}
