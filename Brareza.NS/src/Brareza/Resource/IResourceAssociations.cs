/*
 * Declares one set of associations of a single association type, loaded for a resource guid as
 * parent or child side, persisted by Save, and read from or written to XML.
 */
using System;
using System.Xml;

using Brareza.NS.Scoping;
using Brareza.Common.Collections.Generic;

namespace Brareza.Resource
{
	/// <summary>
	/// Summary description for IResourceAssociations2.
	/// </summary>
	public interface IResourceAssociations
	{
		ResourceAssociationType ResourceAssociationType { get; }
		Guid				ResourceAssociationTypeGuid { get; }
		ISet<Guid>	Resources	{ get; }
		Guid				SingletonResource			{ get; set;}

		void Load( ResourceAssociationType resourceAssociationType, Guid resourceGuid, bool isParent );
		void Save();

		void Import( XmlNode resAssocNode );
		void Export( XmlTextWriter xmlBuilder);
	}
}
