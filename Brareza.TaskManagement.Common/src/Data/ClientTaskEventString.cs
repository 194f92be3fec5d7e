/*
 * Holds one event's status XML in memory or in a file, with a retry countdown. SaveToDisk writes
 * the text to a new file named by a braced GUID and drops the memory copy. StatusXml then reloads
 * it lazily from FileName, and Processed deletes the file.
 */
using System;
using System.IO;

namespace Brareza.TaskManagement.Common.Data
{

  public class ClientTaskEventString
  {
    internal const int MaxRetries = 6;
    string statusXml;
    internal string StatusXml
    {
      get
      {
        // The file text is cached after the first read. It stays null when there is no file
        // either.
        if (statusXml == null)
        {
          if (!String.IsNullOrEmpty(FileName))
          {
            using (StreamReader stream = new StreamReader(FileName))
            {
              statusXml = stream.ReadToEnd();
            }
          }
        }
        return statusXml;
      }
      private set
      {
        statusXml = value;
      }
    }

    internal string FileName
    {
      get;
      private set;
    }
    private int retries = MaxRetries;

    internal ClientTaskEventString(string statusXml)
    {
      this.StatusXml = statusXml;
    }

    internal ClientTaskEventString(string data, string filePath)
    {
      //file name is some GUID. Event was already saved, so there is no need to save it in loaddata constructor.
      this.StatusXml = data;
      this.FileName = filePath;
    }
    internal bool ShouldStopTrying()
    {
      // This is a pre-decrement: starting from 6, calls one to five return false and the sixth
      // returns true.
      return (--retries <= 0);
    }
    internal void ResertRetryCounter()
    {
      this.retries = MaxRetries;
    }

    internal void Processed()
    {
      if (this.FileName == null)
      {
        return;
      }
      try
      {
        File.Delete(FileName);
        // FileName is cleared only after a successful delete, so a failed delete lets a later call
        // retry.
        FileName = null;
      }
      catch
      {
      }
    }

    internal bool SaveToDisk(string eventsDirectory)
    {
      bool savedToDisk = false;
      // An entry already on disk is not rewritten and returns false, but its memory copy is still
      // dropped.
      if (this.FileName == null)
      {
        string fileName = GenerateFileName();
        string ffileName = Path.Combine(eventsDirectory, fileName);
        SaveToFile(ffileName, StatusXml);
        FileName = ffileName;
        savedToDisk = true;
      }
      StatusXml = null; //no need to keep it in the memory.
      return savedToDisk;
    }

    private static void SaveToFile(string fileName, string eventString)
    {
      using (StreamWriter writer = new StreamWriter(fileName, false))
      {
        writer.Write(eventString);
      }
    }

    internal static string GenerateFileName()
    {
      // The "B" format wraps the GUID in braces; the file gets no extension.
      return Guid.NewGuid().ToString("B");
    }
  }
}
