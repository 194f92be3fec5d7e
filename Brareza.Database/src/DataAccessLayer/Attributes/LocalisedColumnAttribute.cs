using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// The LocalisedColumnAttribute allows the developer to describe the field to the 
	/// Db Layer, even if there is no direct mapping to the object model.
	/// i.e. It will allow top take a record from a support field and squirt it into
	/// a culture specific value in the main table.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class LocalisedColumnAttribute : Attribute
	{
		string culture;
		string baseGuid;
		string stringRef;

		/// <summary>
		/// Culture
		/// </summary>
		public string Culture
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ return culture; }
		}

		/// <summary>
		/// BaseGuid
		/// </summary>
		public string BaseGuid
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ return baseGuid; }
		}

		/// <summary>
		/// StringRef
		/// </summary>
		public string StringRef
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ return stringRef; }
		}

		/// <summary>
		/// Constructor for LocalisedColumn - No culture given - thats OK...
		/// </summary>
		/// <param name="baseGuid"></param>
		/// <param name="stringRef"></param>
		public LocalisedColumnAttribute(string baseGuid, string stringRef) : 
			this(baseGuid, stringRef, null)
		{				
		}

		/// <summary>
		/// Full Spec Constructor for LocalisedColumn
		/// </summary>
		/// <param name="culture"></param>
		/// <param name="baseGuid"></param>
		/// <param name="stringRef"></param>
		public LocalisedColumnAttribute(string baseGuid, string stringRef, string culture)
		{
			// The constructor takes culture last, although the fields are assigned in a different
			// order.
			this.baseGuid = baseGuid;
			this.culture = culture;
			this.stringRef = stringRef;
		}
	}
}
