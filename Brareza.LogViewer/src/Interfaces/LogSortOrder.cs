/*
 * Two-value sort direction for log views.
 */
namespace Brareza.LogViewer.Interfaces{
	public enum LogSortOrder{
		Ascending,
		Descending
	}
}
