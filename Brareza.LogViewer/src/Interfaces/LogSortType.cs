/*
 * Keys by which log records can be sorted.
 */
namespace Brareza.LogViewer.Interfaces{
	public enum LogSortType{
		Date,
		Description,
		Source,
		Process,
		Tid,
		Tid2
	}
}
