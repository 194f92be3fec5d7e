/*
 * Row shape for a gateway search query. Each field is bound to the result column whose index its
 * ColumnNumber gives.
 */
using System;
using Brareza.Database.DataAccessLayer.Attributes;
namespace Brareza.NS.UI.DataProviders.DataAccessLayer {
	
	public class GatewaySearchResult {
		#region Columns
		
		[ColumnNumber(0)]
		public Guid Guid;
		
		[ColumnNumber(1)]
		public string Name;
		
		[ColumnNumber(2)]
		public int Port;
		
		[ColumnNumber(3)]
		public string Thumbprint;
		#endregion

	}
}
