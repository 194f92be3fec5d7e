using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.NS.UI.Controls.Utilities
{
	/// <summary>
	/// Contains reflection functions that are useful to web controls.
	/// </summary>
	public class ReflectionUtils
	{
		/// <summary>
		/// Tries the name as given, then with each assembly this one references, then with the
		/// entry assembly and its references. Returns null when every attempt fails.
		/// </summary>
		public static Type GetType(string strFullName)
		{
			Type t = Type.GetType(strFullName);
			if(t != null)
			{
				return t;
			}
			// First get the referenced assemblies. (those in the DLL)
			foreach(AssemblyName assembly in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
			{
				if(assembly != null)
				{
					// A bare type name only resolves in the calling assembly or mscorlib, so each
					// candidate assembly's full name is appended.
					t = Type.GetType(strFullName + "," + assembly.FullName);
					if(t != null)
					{
						return t;
					}
				}
			}
			// Get the entry assembly
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			// Under ASP.NET the entry assembly can be null, so this step may be skipped.
			if(entryAssembly != null)
			{
				t = Type.GetType(strFullName + "," + entryAssembly.FullName);
				if(t != null)
				{
					return t;
				}
				// If that didn't work, try the referenced assemblies
				foreach(AssemblyName assembly in entryAssembly.GetReferencedAssemblies())
				{
					if(assembly != null)
					{
						t = Type.GetType(strFullName + "," + assembly.FullName);
						if(t != null)
						{
							return t;
						}
					}
				}
			}
			return t;
		}

		/// <summary>
		/// Serializes an object to an output stream. Takes advantage of XmlSerialization and will require the
		/// object passed to be XmlSerializable.
		/// </summary>
		/// <param name="obj">Object to serialize</param>
		/// <returns>A string representation of the output stream.</returns>
		public static string SerializeObjectToXML(object obj)
		{
			XmlStream stream = new XmlStream();
			XmlSerializer serializer = null;
			try
			{
				// Any failure to build the serializer falls back to loading the type's assembly
				// from the bin directory and serializing with the reloaded type.
				serializer = new XmlSerializer(obj.GetType());
			}
			catch(Exception)
			{
				// If we couldn't load the classes for this serializer, then we need to load the assembly from disk.
				Assembly assembly = obj.GetType().Assembly;
				string strFileName = Path.GetFileName(assembly.Location);
				string strPath = Brareza.NS.UI.Controls.Utilities.StringUtilities.GetNSBinDirectory() + strFileName;
				Assembly asmFromDisk = Assembly.LoadFrom(strPath);
				Type typReloaded = asmFromDisk.GetType(obj.GetType().FullName, true, false);
				serializer = new XmlSerializer(typReloaded);
			}
			serializer.Serialize(stream, obj);
			byte[] buffer = new byte[stream.Length];
			// The stream's own position is never used here; the bytes come from XmlStream's
			// separate buffer.
			stream.Read(buffer, 0, (int)stream.Length);
			UTF8Encoding enc = new UTF8Encoding(false);
			return enc.GetString(buffer);
		}

		public static string SerializeObjectToXMLRecursive(object obj)
		{
			return SerializeObjectToXML(obj);
		}

		public static object DeserializeObjectFromXml(string strXML, Type typObject)
		{
			// Convert the string to an array of bytes
			char[] arrChars = strXML.ToCharArray();
			UTF8Encoding enc = new UTF8Encoding(false);
			// The buffer is sized to the exact UTF-8 length of the text and written whole.
			byte[] arrBytes = new byte[enc.GetByteCount(arrChars)];
			System.Text.Encoder encoder = enc.GetEncoder();
			encoder.GetBytes(arrChars, 0, arrChars.Length, arrBytes, 0, true);
			XmlStream stream = new XmlStream();
			stream.Write(arrBytes, 0, arrBytes.Length);
			XmlSerializer serializer = new XmlSerializer(typObject);
			XmlTextReader reader = new XmlTextReader(stream);
			// Clearing the resolver keeps the reader from fetching external DTDs or entities while
			// parsing.
			reader.XmlResolver = null;
			return serializer.Deserialize(reader);
		}
	}
}
