using System;
using System.Web.UI;
using System.Web.UI.HtmlControls ;
using System.Web.UI.WebControls;
using System.Xml;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	/// Various Backing store types
	/// </summary>
	[Flags]
	public enum BackingStoreTypes : int
	{
		None		= 0 ,
		Session 	= 1 ,
		Xml			= 2 ,
		All			= 3
	}

	/// <summary>
	/// All backing store types must implement this interface.
	/// </summary>
	public interface IBackingStore
	{
		#region Properties
		/// <summary>
		/// Must be implemented in child class to retrieve value given the key.
		/// </summary>
		NameObjectCollection this [int Index] 
		{
			get ;
			set;
		}
		/// <summary>
		/// Must be implemented in child class to retrieve value given the key.
		/// </summary>
		NameObjectCollection this [string Key] 
		{
			get ;
			set ;
		}
		/// <summary>
		/// Must be implemented in child class to return count of items in the store.
		/// </summary>
		int Count
		{
			get ;
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Removes element from backing store given the alias.
		/// </summary>
		/// <param name="Key">element reference id.This is unique as per the caller's context.</param>
		void Remove (string Key) ;
		/// <summary>
		/// Remvoes all elements from the store.
		/// </summary>
		void RemoveAll() ;
		/// <summary>
		/// Removes element from the store.
		/// </summary>
		/// <param name="Index">element index</param>
		void RemoveAt (int Index );
		/// <summary>
		/// Saves the contents to the backing store.
		/// </summary>
		void Flush() ;
		#endregion Methods
	}
}
