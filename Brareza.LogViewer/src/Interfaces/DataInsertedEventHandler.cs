/*
 * Callback that passes a store and the list of log records inserted into it.
 */
using System.Collections.Generic;
using Brareza.LogViewer.Constructs;

namespace Brareza.LogViewer.Interfaces
{
	public delegate void DataInsertedEventHandler(ILogDataStore sender, IList<LogData> data);
}
