using System;
using System.IO;

namespace Brareza.WebControls
{
	/// <summary>
	/// This class is used to create a temp file to bind in during the GetDesignTimeHtml method
	/// provided by the <see cref="System.Web.UI.Design.ControlDesigner" /> base. 
	/// </summary>
	/// <remarks>
	/// This is required to render an image in the design window, such as a logo map for 
	/// a status control image.
	/// </remarks>
	internal sealed class TempFile : IDisposable
	{
		/// <summary>
		/// Variable stores the file name for the temp file created.
		/// </summary>
		private string m_fileName;
		/// <summary>
		/// Creates the temp file and returns the file name for use in the return string for
		/// GetDesignTimeHtml.
		/// </summary>
		/// <param name="component">The object in which the resource is created.</param>
		/// <param name="resourceName">Name of the resource creating the temp file.</param>
		public TempFile(object component, string resourceName)
		{
			// Creation happens entirely in the constructor, so a successfully constructed instance
			// always has a file on disk.
			CreateTempFile(component, resourceName);
		}
		/// <summary>
		/// Method encapsulates the file creation for the temp file.
		/// </summary>
		/// <param name="component">The object in which the resource is created.</param>
		/// <param name="resourceName">Name of the resource creating the temp file.</param>
		private void CreateTempFile(object component, string resourceName)
		{
			byte[] bytes;
			// A string component is a resource prefix, not a control instance. Resources are then
			// read from the Brareza.WebControls assembly, with the string itself as the prefix.
			if(component.GetType() == System.Type.GetType("System.String"))
				bytes = Get(System.Reflection.Assembly.Load("Brareza.WebControls"), component, resourceName);
			else
				bytes = Get(component.GetType().Assembly, component, resourceName);
			// show a nice assertion
			if (bytes == null)
				throw new ArgumentException(string.Format("The Resource: '{0}' was not found in {1}",
					component.ToString(), resourceName), resourceName);
			// this is the name we need to bubble out
			string strFile = Path.GetTempFileName();
			FileStream fs = null;
			try
			{
				// Overwrites the empty file that GetTempFileName already created.
				fs = File.OpenWrite(strFile);
				fs.Write(bytes, 0, bytes.Length);
			}
			catch
			{
				// remove any chances of corruption and remove the file
				File.Delete(strFile);
				// The partial file is deleted, and the original exception is then rethrown
				// unchanged.
				throw;
			}
			// finally clause. Ensure we flush and close the filestream for either access
			finally
			{
				if (fs != null)
					fs.Close();
			}

			// Set only after a complete write. A failed creation throws and leaves no file to
			// clean up.
			m_fileName = strFile;
		}

		/// <summary>
		/// Returns the compiled resources as a binary array.
		/// </summary>
		/// <remarks>
		/// Returning the Byte stream in this case is safe. We are doing it internal to the assembly
		/// and we are copying to disk. The user has to take an active role to load the data into
		/// memory.
		/// </remarks>
		/// <param name="assembly">Assembly that the resource is defined in.</param>
		/// <param name="component">The object in which the resource is created.</param>
		/// <param name="name">Resource name.</param>
		/// <returns>A byte array with the resource.</returns>
		public static byte[] Get(System.Reflection.Assembly assembly, object component, string name) 
		{

			byte[] b;

			string strName = "";
			bool isImage = false;

			// Takes everything from the first dot. "calendar.gif" gives ".gif", but "a.b.gif"
			// gives ".b.gif" and is not treated as an image. A name without a dot makes
			// Substring(-1) throw ArgumentOutOfRangeException.
			strName = name.Substring(name.IndexOf('.'));
			strName = strName.ToLower();

			// Images live under an ".Images." segment. For example,
			// "Brareza.WebControls.DateTimeControl" with "calendar.gif" becomes
			// "Brareza.WebControls.DateTimeControl.Images.calendar.gif". Other files sit directly
			// under the prefix.
			if ( strName == ".gif" || strName == ".jpg")
			{
				isImage = true;
			}

			System.IO.Stream stream;
			
			if ( isImage )
			{
				stream = assembly.GetManifestResourceStream( component.ToString() + ".Images." + name );
			}
			else
			{
				stream = assembly.GetManifestResourceStream( component.ToString() + "." + name );
			}

			// A missing resource yields null, and CreateTempFile turns that into an
			// ArgumentException.
			if (stream == null) 
				return null;

			try
			{
				// The buffer is sized to the whole resource, so the stream must support Length.
				byte[] tmp = new byte[stream.Length];
				stream.Read(tmp, 0, (int) stream.Length);
				b = tmp;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}

			return b;
		}

		/// <summary>
		/// Cleans up file as needed.
		/// </summary>
		private void DeleteFile()
		{
			try
			{
				// Clearing the name makes repeated calls do nothing.
				if (m_fileName != null)
				{
					File.Delete(m_fileName);
					m_fileName = null;
				}
				
			}
				// We try our hardest to handle errors within the Disposed state. Although it is possible
				// to throw an IO exception, this is fairly certain not to happen. The file does not matter
				// once we are done/have the image in the designer
			catch {}

		}
		/// <summary>
		/// Dispose of the temp file.
		/// </summary>
		public void Dispose()
		{
			DeleteFile();
			// Once the file is deleted, the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destructor for the class.
		/// </summary>
		~TempFile()
		{
			// Removes the file when Dispose is never called, as with the designers that only read
			// FileName.
			DeleteFile();
		}
		/// <summary>
		/// Returns the Temp File (HTML file) for the status application.
		/// </summary>
		public string FileName
		{
			get
			{
				// Null only after the file has been deleted.
				return m_fileName;
			}
		}
	}
}
