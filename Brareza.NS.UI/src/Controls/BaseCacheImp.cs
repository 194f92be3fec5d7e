/*
 * Layers an abstract string indexer over the cache base, then supplies a subclass whose token get
 * and set both go through that indexer.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	public abstract class BaseCacheImp : BaseCacheImpWithOutIndexer
	{
		public abstract object this[string strDataKey] { get; set; }

		protected BaseCacheImp( System.Guid pageGuid, string strSessionID ) : base( pageGuid, strSessionID ) { }
	}


	public abstract class BaseCacheImpNormal : BaseCacheImp
	{
		protected BaseCacheImpNormal( System.Guid pageGuid, string strSessionID ) : base( pageGuid, strSessionID ) { }

		/// <summary>
		/// Token storage is whatever the derived class's indexer setter does with the key.
		/// </summary>
		protected override void SetToken( string strKey, object data )
		{
			this[strKey] = data;
		}

		protected override object GetToken( string strKey )
		{
			return this[strKey];
		}
	}
}
