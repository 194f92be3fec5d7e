/*
 * Declares an internal class marked with a fixed COM Guid attribute; it has only an empty
 * constructor, with no fields or behavior.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Schema;

using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;


namespace Brareza.NS.ResourceManagement
{
	[Guid( "646cc98a-6842-4425-8959-a24a17b29b4f" )]
	class GuidMappingDBWriter
	{
		public GuidMappingDBWriter()
		{
		}
	}
}
