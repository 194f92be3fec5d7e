using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;

using Brareza.Common;
using Brareza.Common.Collections;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scoping.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Utilities;
using Brareza.Resource;

namespace Brareza.NS.StandardItems.Targeting
{
	/// <summary>
	/// A delegate method for the TargetFilterListChange event
	/// </summary>
	public delegate void TargetFilterListChangeDelegate();
}
