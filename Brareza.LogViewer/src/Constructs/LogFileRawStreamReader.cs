/*
 * Reads one raw event element at a time from a log stream, using the base reader's scanning
 * helpers, and returns its text rebuilt from the captured attributes and body. At end of data, on
 * shutdown, when an element is incomplete or malformed, or when an exception occurs, it rewinds to
 * the starting position and returns null.
 */
using System;
using System.Threading;
using Brareza.LogViewer.UI.Forms;
using Brareza.Profiling.Threading;

namespace Brareza.LogViewer.Constructs {
  public class LogFileRawStreamReader : LogFileEventReader {
    public LogFileRawStreamReader(ILogFileStream stream) : base(stream) {}

    public string LoadEntry() {
      var start = Position;

      try {
        var attr = /* reused */ string.Empty;
        var val = /* reused */ string.Empty;

        while (!ProfilingPerformance.IsShuttingDown) {
          if (!_skipw()) break; // eof reached
          // Records where the scan for this event begins, before it searches for the tag.
          LastEventPosition = Position;

          if (!_seek("<event") ||
            !_runtil('>', ref attr, inclusive: true) ||
            !_skipw())
            break;

          var data = false;

          // The body is either a CDATA section or plain text; the closing tag expected afterwards
          // differs by branch.
          if (_is("<![CDATA[", 0, false, true)) {
            if (!_runtil("]]>", ref val, inclusive: true))
              break;
            data = true;
          } else if (!_runtil('<', ref val, inclusive: true)) break;

          if (!_skipw() || !_is(data ? "</event>" : "/event>", 0, false, false)) break;

          // A CDATA body is wrapped in its CDATA markers again so the returned text keeps the form
          // it had in the stream.
          return "<event " + attr + (data ? "><![CDATA[" : ">") + val + (data ? "]]>" : null) + "</event>";
        }
      } catch (ThreadAbortException) {
        throw;
      } catch (Exception ex) {
        DialogBase.ShowExternal(ex);
      }

      // Rewinding lets a later call retry the same bytes, for example after more data has been
      // appended.
      Position = start;
      return null;
    }
  }
}
