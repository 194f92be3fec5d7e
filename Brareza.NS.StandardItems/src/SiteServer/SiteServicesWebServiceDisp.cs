using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.Resource;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Exceptions;
using System.Collections.ObjectModel;
using Brareza.NS.StandardItems.Collection;


namespace Brareza.NS.StandardItems.SiteServer
{
	///<summary>
	/// A simple delegate to call to determine which services should be recreated from the given set
	///</summary>
	///<returns>List of services to recreate (in one operation)</returns>
	public delegate Guid[] SiteServicesToRecreateSelectorDelegate(Guid resourceType, String agentName, ReadOnlyCollection<ClientOSInfo> aCandidates);
}
