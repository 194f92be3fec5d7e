namespace Brareza.AssetContractCommon.DataAccessLayer
{
    using System.Collections.Generic;

   using Brareza.NS.DataAccessLayer;
   using Brareza.Database.DataAccessLayer.Attributes;

	//Setup this Data Access Layer, we are using a SQL database, yours could very well be different.
	[RequiredResourceProvider(ResourceProviders.SQL, typeof(ResourceTypesDefaultsPageDAL))]
	public abstract class ResourceTypesDefaultsPageDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<ResourceTypesDefaultsPageDAL>
	{
		// This method is used to execute the given text from the database
		[ExecuteReaderMethod()]
        public abstract List<ResTypeRow> spCMDB_GetLocalisedResourceType(string CurrentUICulture);
 	}
}
