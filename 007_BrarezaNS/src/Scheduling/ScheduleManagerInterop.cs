// Stands in for the native schedule manager service (a COM host): tasks live in this process only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brareza.NS.Scheduling
{
	public class ScheduleManagerInterop : IScheduleManagerInterop
	{
		private sealed class Task : IInteropTaskDefinition
		{
			public Guid Guid { get; set; }
			public string Name { get; set; }
			public string Xml { get; set; }
			public bool Enabled = true;
		}

		private static readonly Dictionary<string, Task> Tasks = new Dictionary<string, Task>(StringComparer.OrdinalIgnoreCase);

		public string GetTask(string taskName)
		{
			lock (Tasks)
			{
				Task task;
				if (!Tasks.TryGetValue(taskName, out task))
					throw new ArgumentException("No scheduled task named '" + taskName + "'.", "taskName");
				return task.Xml;
			}
		}

		public void SetTask(string taskName, string xml)
		{
			lock (Tasks)
			{
				Task task;
				if (!Tasks.TryGetValue(taskName, out task))
					Tasks[taskName] = task = new Task { Guid = Guid.NewGuid(), Name = taskName };
				task.Xml = xml;
			}
		}

		public List<string> GetTaskNames()
		{
			lock (Tasks)
				return new List<string>(Tasks.Keys);
		}

		/// <summary>
		/// The tasks as &lt;tasks&gt;&lt;task name guid&gt;xml&lt;/task&gt;&lt;/tasks&gt;.
		/// </summary>
		public string GetTasks(bool includeTaskXml)
		{
			StringWriter text = new StringWriter();
			using (XmlTextWriter writer = new XmlTextWriter(text))
			{
				writer.WriteStartElement("tasks");
				foreach (IInteropTaskDefinition task in GetTasks(new Dictionary<string, IInteropTaskDefinition>(), includeTaskXml).Values)
				{
					writer.WriteStartElement("task");
					writer.WriteAttributeString("name", task.Name);
					writer.WriteAttributeString("guid", task.Guid.ToString("B"));
					if (task.Xml != null)
						writer.WriteRaw(task.Xml);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		public IDictionary<string, IInteropTaskDefinition> GetTasks(IDictionary<string, IInteropTaskDefinition> map, bool includeTaskXml)
		{
			lock (Tasks)
				foreach (Task task in Tasks.Values)
					map[task.Name] = new Task { Guid = task.Guid, Name = task.Name, Xml = includeTaskXml ? task.Xml : null };
			return map;
		}

		public void DeleteTask(string taskName)
		{
			lock (Tasks)
				Tasks.Remove(taskName);
		}

		/// <summary>
		/// Nothing runs tasks here; only a known name is accepted.
		/// </summary>
		public void RunTask(string taskName)
		{
			GetTask(taskName);
		}

		public bool Enable(string taskName, bool enable)
		{
			lock (Tasks)
			{
				Task task;
				if (!Tasks.TryGetValue(taskName, out task))
					return false;
				task.Enabled = enable;
				return true;
			}
		}

		public void Dispose()
		{
		}
	}
}
