/*
 * Declares the abstract stored-procedure calls that the software delivery code uses to find
 * advertisements using a package or program, and to read and set the sites and servers of
 * packages, through the shared DataAccessLayer base.
 */
using Brareza.Common;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using System;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.SoftwareDelivery.DataAccessLayer
{
	#region SWDSupportDAL
	public abstract class SWDSupportDAL : DataAccessLayer<SWDSupportDAL>
	{
		#region Stored Procedures
		public abstract GuidCollection spGetAdvertisementsUsingPackage(Guid packageGuid);
		public abstract GuidCollection spGetAdvertisementsUsingProgram(string programId);
		public abstract List<Guid> spGetPackageSites(Guid packageId);
		public abstract void spSetPackageSites(Guid PackageGuid);

		[CallingConventionByDelimitedList(500)]
		public abstract List<Guid> spGetPackageServers(IList<Guid> packageItemList);
		#endregion
	}
	#endregion SWDSupportDAL
}
