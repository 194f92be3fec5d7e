/*
 * Packs the *.log files found under a set of folders into a zip package, either on the caller's
 * thread or on a pool thread, and can also read a zip back entry by entry. The public ZipFolders
 * puts the folders into a ZipRequest, and ZipFolders then walks each folder that exists, searching
 * it recursively. For each file, ZipFiles picks an entry name relative to the folder's parent and
 * skips names already in the package. OnZipAdd runs before each new entry, and returning false
 * cancels the run; OnZipStart and OnZipComplete bracket the run, and OnZipComplete is called even
 * when it fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.IO.Packaging;
using System.Collections;

using Brareza.LogViewer.UI.Forms;


namespace Brareza.LogViewer.Utility
{
  /// <summary>
  /// Helpers for working with ZIP files
  /// </summary>
  public abstract class ZipOps
  {
    /// <summary>
    /// One request per zip run; its 16 KB buffer is reused for every file copied in that run.
    /// </summary>
    private class ZipRequest
    {
      public string FileName;
      public IZipRequestFeedback Feedback;
      public readonly List<string> Folders = new List<string>(8);
      public readonly byte[] Buffer = new byte[16384];
    }

    /// <summary>Unzip all files from zip archive</summary>
    public static void Unzip(string zipFilename, Action<string, Stream> onfile)
    {
      using (Package z = Package.Open(zipFilename, FileMode.Open, FileAccess.Read))
      {
        // If the reflected lookup yields a sequence, each entry's Name and stream are also read by
        // reflection; otherwise the public GetParts path below is used.
        IEnumerable parts = PropertyHelper.Get(z, "_zipArchive.GetFiles") as IEnumerable;
        if (parts != null) {
          string zipFilenameEx = "zip://" + zipFilename + "#";
          foreach (var o in parts) {
            string name = PropertyHelper.Get(o, "Name") as string;
            Stream s =
              Invocator.InvokeObjectMethod(o, false, "GetStream",
                                           new object[] { FileMode.Open, FileAccess.Read }) as Stream;
            if (s != null)
              onfile(zipFilenameEx + name, s);
          }
        } else {
          // Mono's package keeps no _zipArchive: its parts are read through the public API.
          string zipFilenameEx = "zip://" + zipFilename + "#";
          foreach (PackagePart part in z.GetParts())
            onfile(zipFilenameEx + part.Uri.OriginalString.TrimStart('/'), part.GetStream(FileMode.Open, FileAccess.Read));
        }
      }
    }

    /// <summary>Zip all log files using Core System</summary>
    private static void ZipFolders ( ZipRequest req )
    {
      if ( req.Feedback != null ) {
        req.Feedback.OnZipStart ( req.FileName );
      }
      try {
        // OpenOrCreate adds to an existing archive; entries already in it are left as they are.
        using ( Package z = Package.Open ( req.FileName, FileMode.OpenOrCreate ) ) {
          foreach ( string folder in req.Folders ) {
            if ( !Directory.Exists ( folder ) )
              continue;
            try {
              ZipFiles ( req, z, folder, Directory.GetFiles ( folder, "*.log", System.IO.SearchOption.AllDirectories ) );
            } catch ( OperationCanceledException ) {
              throw;
            } catch ( Exception ex ) {
              DialogBase.ShowExternal ( ex );
            }
          }
        }
      } finally {
        if ( req.Feedback != null ) {
          req.Feedback.OnZipComplete ( req.FileName );
        }
      }
    }

    /// <summary>thread proc for zip operation</summary>
    private static void ZipFoldersProc ( object state )
    {
      try {
        ZipRequest req = state as ZipRequest;
        // This is null when the state passed in is not a ZipRequest.
        if ( req == null ) {
          MainForm.ShowBalloonError ( "Invalid parameter for ZIP" );
          return;
        }
        ZipFolders ( req );
      } catch ( OperationCanceledException ) {
        MainForm.ShowBalloonWarning ( "ZIP operation cancelled" );
      } catch ( Exception ex ) {
        DialogBase.ShowExternal ( ex );
      }
    }

    /// <summary>Zip a collection of folders to a file</summary>
    public static void ZipFolders (
      DialogBase box, IZipRequestFeedback feedback, string file, IList<string> folders, bool async )
    {
      ZipRequest req = new ZipRequest { FileName = file, Feedback = feedback };
      req.Folders.AddRange(folders);
      if ( async ) {
        // In async mode the call returns at once and errors go to dialogs. In sync mode a
        // cancellation reaches the caller.
        ThreadPool.QueueUserWorkItem ( ZipFoldersProc, req );
      } else {
        ZipFolders ( req );
      }
    }

    private static void CopyStream ( Stream source, Stream target, byte [] buffer )
    {
      int nRead;
      while ( ( nRead = source.Read ( buffer, 0, buffer.Length ) ) > 0 ) {
        target.Write ( buffer, 0, nRead );
      }
    }

    /// <summary>Add a collection of files to ZIP</summary>
    private static void ZipFiles ( ZipRequest req, Package package, string folder, IEnumerable<string> files )
    {
      // Example: folder C:\logs\app\ is trimmed to C:\logs\app, giving dArcName C:\logs. A file
      // C:\logs\app\my file.log then becomes .\app\my_file.log.
      string dArcName = System.IO.Path.GetDirectoryName ( folder.TrimEnd ( new char [] { '/', '\\' } ) );
      foreach ( string file in files ) {
        string local = file.Replace ( dArcName, "." ).Replace ( ' ', '_' );
        System.Uri uriFileName = PackUriHelper.CreatePartUri ( new Uri ( local, UriKind.Relative ) );
        // Duplicate names are skipped silently, without calling OnZipAdd.
        if ( !package.PartExists ( uriFileName ) ) {
          if ( req.Feedback != null && !req.Feedback.OnZipAdd ( req.FileName, local ) ) {
            throw new OperationCanceledException ();
          }
          PackagePart part =
            package.CreatePart ( uriFileName, string.Empty, CompressionOption.Maximum );

          using ( FileStream source =
            new FileStream ( file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) {
            using ( Stream target = part.GetStream () ) {
              CopyStream ( source, target, req.Buffer );
            }
          }
        }
      }
    }

    public interface IZipRequestFeedback
    {
      void OnZipStart ( string zip );

      bool OnZipAdd ( string zip, string file );

      void OnZipComplete ( string zip );
    }
  } 
} // end of namespace 
