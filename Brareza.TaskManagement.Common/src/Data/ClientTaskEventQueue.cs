using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brareza.TaskManagement.Common.Data
{
#if !NOT_USING_DOT_NET_4

  public class ClientTaskEventQueue : Queue<ClientTaskEventString>
  {
    private static string eventsDirectory;

    internal void AddEventString(string eventString)
    {
      ClientTaskEventString clientTaskEvent = new ClientTaskEventString(eventString);
      if (IsSmallQueue() == false)
      {
        clientTaskEvent.SaveToDisk(EventsDirectory);
      }
      Enqueue(clientTaskEvent);
    }

    internal int SaveToDisk()
    {
      return this.Count(item => item.SaveToDisk(EventsDirectory));
    }
    internal void LoadFromDisk()
    {
      List<string> files = new List<string>(Directory.GetFiles(EventsDirectory));
      files.Sort(((a, b) => File.GetCreationTime(a).CompareTo(File.GetCreationTime(b))));
      foreach (string file in files)
      {
        ClientTaskEventString eventEntry = new ClientTaskEventString(null, file);
        this.Enqueue(eventEntry);
      }
    }

    internal static string EventsDirectory
    {
      get
      {
        if (eventsDirectory == null)
        {
          eventsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Events");

        }
        return eventsDirectory;
      }
      set
      {
        eventsDirectory = value;
      }
    }

    private bool IsSmallQueue()
    {
      return this.Count < 10;
    }

    internal static void CreateEventsDirectory()
    {
      if (String.IsNullOrEmpty(EventsDirectory))
      {
        return;
      }

      Directory.CreateDirectory(EventsDirectory);
    }
  }
#endif
}
