/*
 * Declares one abstract data access call that maps a list of folder GUIDs to a list of GUIDs, with
 * the attribute setting how that list is passed.
 */
#region Using directives

using System;
using System.Collections.Generic;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

#endregion

namespace Brareza.NS.UI.Security.DataAccessLayer
{
	public abstract class UISecurityDataAccessLayer : DataAccessLayer<UISecurityDataAccessLayer>
	{
		
		[CallingConventionByDelimitedList(',', "!<!NULL!>!", 10000)]
		public abstract List<Guid> spGetFolderGroupDescendantsNonInheriting(List<Guid> FolderGuids);

	}
}
