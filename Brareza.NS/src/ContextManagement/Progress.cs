using System;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// How far a long operation has come: its name, percent completed (0-100) and status message, with events on change.
	/// Stored with the task state, so it is serializable (the handlers are not).
	/// </summary>
	[Serializable]
	public class Progress
	{
		private int _percentCompleted;
		private string _statusMessage = string.Empty;

		[field: NonSerialized]
		public event ProgressPercentageUpdatedEvent PercentageUpdated;

		[field: NonSerialized]
		public event ProgressStatusMessageUpdatedEvent StatusMessageUpdated;

		public Progress()
		{
		}

		public Progress(string name)
		{
			Name = name;
		}

		public Progress(int percentCompleted, string statusMessage)
		{
			_percentCompleted = Math.Max(0, Math.Min(100, percentCompleted));
			_statusMessage = statusMessage ?? string.Empty;
		}

		public string Name { get; internal set; }

		public int PercentCompleted
		{
			get { return _percentCompleted; }
			set
			{
				_percentCompleted = Math.Max(0, Math.Min(100, value));
				PercentageUpdated?.Invoke(this);
			}
		}

		public string StatusMessage
		{
			get { return _statusMessage; }
			set
			{
				_statusMessage = value ?? string.Empty;
				StatusMessageUpdated?.Invoke(this);
			}
		}
	}
}
