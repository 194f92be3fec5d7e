using System;
using System.Text.RegularExpressions;
using Brareza.LogViewer.UI.Controls;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// One parsed log event.
	/// </summary>
	public class LogData
	{
		public Guid		DataHash;
		public DateTime	Date;
		public string	Description	= string.Empty;
		public string	FileName	= string.Empty;
		public string	HostName	= string.Empty;
		public string	Module		= string.Empty;
		public string	ProcessName	= string.Empty;
		public string	Source		= string.Empty;
		public int		ProcessId;
		public int		ThreadId;
		public byte		Priority;
		public uint		Position;
		public uint		TickCount;
		public int		EntryLength;

		public void Reset()
		{
			DataHash = Guid.Empty;
			Date = DateTime.MinValue;
			Description = FileName = HostName = Module = ProcessName = Source = string.Empty;
			ProcessId = ThreadId = EntryLength = 0;
			Priority = 0;
			Position = TickCount = 0;
		}

		public bool IsMatch(Regex re, EFilterField field = EFilterField.None)
		{
			switch (field)
			{
				case EFilterField.MSG: return re.IsMatch(Description);
				case EFilterField.SRC: return re.IsMatch(Source);
				case EFilterField.MOD: return re.IsMatch(Module);
				case EFilterField.PIN: return re.IsMatch(ProcessName);
				default:
					return re.IsMatch(Description) || re.IsMatch(Source) || re.IsMatch(Module)
						|| (LogGridViewData.DeepSearch && re.IsMatch(ProcessName));
			}
		}

		/// <summary>
		/// Text search over description, source and module (and process name in deep search). A
		/// negative comparison holds only when it holds for every field.
		/// </summary>
		public bool ContainsString(string text, bool caseSensitive, EComparisonMode comparison)
		{
			bool all = comparison == EComparisonMode.NotAround || comparison == EComparisonMode.NotEqual;
			bool deep = LogGridViewData.DeepSearch;
			int n = deep ? 4 : 3;
			for (int i = 0; i < n; i++)
			{
				string field = i == 0 ? Description : i == 1 ? Source : i == 2 ? Module : ProcessName;
				bool ok = LogFilter.Compare(field ?? string.Empty, text, caseSensitive, comparison);
				if (ok != all)
					return ok;
			}
			return all;
		}
	}
}
