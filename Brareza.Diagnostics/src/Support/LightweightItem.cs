using System;

namespace Brareza.Diagnostics.Support 
{
	/// <summary>
	/// Filled by ItemSupport.ReadItem, which never sets ProductUninstalled. Keep the field order as
	/// marked.
	/// </summary>
	public class LightweightItem
	{
		// not part of schema
        // don't change the order, QSL-hack - take care !!!
		public bool      IsResource;
		public Guid      Guid;
		public Guid      ClassGuid;
		public Guid      OwnerNSGuid;
		public Guid      ProductGuid;
		public Guid      SecurityGuid;
		public int       ProductUninstalled; // not part of schema
		public int       Attributes;
		public string    Alias;
		public string    State;
		public string    Name;
		public string    Description;
		public string    CreatedBy;
		public string    ModifiedBy;
		public DateTime  CreatedDate;
		public DateTime  ModifiedDate;
        // don't change the order, QSL-hack - take care !!!
    }
}
