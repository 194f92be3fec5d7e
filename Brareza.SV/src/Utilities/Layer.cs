/*
 * Reads a zip archive at the given path and loads its ".layer" entries, each a text file whose
 * first three lines are a name, a guid and a type number. An entry with type 1 fills the Peer
 * properties, and any other type fills this layer's own properties. GUID and PeerGUID are set only
 * by the constructor. The Name and PeerName setters ignore empty strings.
 */
using System;
using System.IO;

using Brareza.NS.Logging;
using Brareza.Common.Compression.Zip;

namespace Brareza.SV.Utilities
{
	public class Layer
	{
		public string Name
		{
			get { return this.m_Name; }
			set 
			{ 
				// An empty string is ignored and the previous name is kept.
				if (value != string.Empty)
				{
					m_Name = value.ToString();
				}
			}
		}
		public Guid GUID { get { return this.m_Guid; } }
		public string TYPE
		{
			get { return this.m_Type; } 
			set { this.m_Type = value; }
		}
		public string PeerName
		{
			get { return this.m_PeerName; }
			set 
			{ 
				if (value != string.Empty)
				{
					m_PeerName = value.ToString();
				}
			}
		}
		public Guid PeerGUID { get { return this.m_PeerGuid; } }
		public string PeerTYPE
		{
			get { return this.m_PeerType; } 
			set { this.m_PeerType = value; }
		}

		private string m_Name = null;
		private Guid m_Guid = Guid.Empty;
		private string m_Type = null;

		private string m_PeerName = null;
		private Guid m_PeerGuid = Guid.Empty;
		private string m_PeerType = null;

		public Layer(string strPathToVSA)
		{
			ZipFile z = new ZipFile(strPathToVSA);
			
			System.Collections.IEnumerator enumEntries = z.GetEnumerator();
			enumEntries.Reset();
			// The first MoveNext positions the enumerator on the first entry before the do-while
			// reads Current.
			enumEntries.MoveNext();

			// The array has two slots, so the loop below reads exactly two layer entries.
			ZipEntry[] ze = new ZipEntry[2];

			int nIndex = 0;
			do 
			{
				ZipEntry entry = (ZipEntry)enumEntries.Current;

				// The suffix match ignores case because the entry name is lowercased first.
				if (entry.Name.ToLower().EndsWith(".layer") == true)
				{
					ze[nIndex++] = entry;
				}

			} while ( enumEntries.MoveNext() );

			EventLog.ReportInfo( strPathToVSA );
			for (int nCount=0; nCount<ze.Length; nCount++)
			{
				System.IO.Stream byteStream =z.GetInputStream(ze[nCount]);
				StreamReader inFile = new StreamReader(byteStream);
				// Lines are read in a fixed order: name, then guid, then type. Text that is not a
				// guid or not an integer throws from the Guid constructor or from int.Parse.
				string name = inFile.ReadLine().Trim().ToString();
				Guid guid = new Guid( inFile.ReadLine().Trim().ToString() );
				string layer = inFile.ReadLine().Trim().ToString();
				
				// If both entries have type 1, the second overwrites the first in the peer fields.
				if (int.Parse(layer.Trim()) == 1)
				{
					m_PeerGuid = guid;
					m_PeerName = name;
					m_PeerType = layer;

					EventLog.ReportInfo(m_PeerGuid + " " + m_PeerName + " " + m_PeerType);
				}
				else
				{
					m_Guid = guid;
					m_Name = name;
					m_Type = layer;

					EventLog.ReportInfo(m_Guid + " " + m_Name + " " + m_Type);
				}
				
			}
			
			z.Close();
		}
	}
}
