/*
 * Pairs a name string with an ENameType that tells the managers how to read it: as a SID string,
 * or as another kind of name that most lookups treat as a plain name. The values are set once in
 * the constructor and are read-only after that.
 */
namespace Brareza.NS.Security.UserGroupManagement
{
	//---------------------------------------
	public class NameLookupBinder
	{
		public enum ENameType
		{
			/// <summary>
			/// Every manager handles E_SID on its own; only the global user manager reads
			/// E_OBJECT_PATH, and it uses the name as a raw LDAP filter.
			/// </summary>
			E_SID= 0  ,
			E_DOMAIN_FLAT_NAME  ,
			E_DOMAIN_DNS_NAME  ,
			E_OBJECT_PATH  ,
			E_PROPERTY_NAME
		}
		private string			_strName;
		private ENameType		_nameType;

		public NameLookupBinder( string strName, ENameType type )
		{
			_strName	= strName;
			_nameType	= type;

		}
		//-------------------------------
		public string				Name
		{
			get{ return _strName;  }
		}
		//-------------------------------
		public ENameType			NameType
		{
			get{ return _nameType;  }
		}
	}
}
