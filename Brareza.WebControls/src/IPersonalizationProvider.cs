using System;
using System.Runtime.InteropServices;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// defines the functionality of personalization provider.
	/// </summary>
	[Guid("979e4277-0441-45dd-8ff9-0143469e2ced")]
	public interface IPersonalizationProvider : IProvider
	{

		/// <summary>
		/// Script for client cookie storage. just define the cookie variable
		/// </summary>
		string ClientStorageScript { get; }

		/// <summary>
		/// Saves personalization data for a particular user 
		/// </summary>
		/// <param name="id">id</param>
		/// <param name="personalizedItems">personalization string</param>
		/// <returns>true if success, false otherwise</returns>
		bool SavePersonalizedItems(string id, string personalizedItems);

		/// <summary>
		/// save peronalized items
		/// </summary>
		/// <param name="user">user name for which data should be saved</param>
		/// <param name="id">id for which items should be saved</param>
		/// <param name="personalizedItems">items that need to be saved</param>
		bool SavePersonalizedItems(string user, string id, string personalizedItems);

		/// <summary>
		/// gets personalized items stored in a database
		/// </summary>
		/// <param name="user">user name for who items should be returned</param>
		/// <param name="id">id for which items should be rertrived</param>
		/// <returns>xml dataset of personalization data</returns>
		string GetPersonalizedItems(string user, string id);

		/// <summary>
		/// gets the personalized items from server storage for the id requested for logged in user
		/// </summary>
		/// <param name="id">id whose related items should be returned</param>
		/// <returns>column list of related items seperated by "," if control properties are null or not found on the db
		/// otherwise, recorded control properties data</returns>
		string GetPersonalizedItems(string id);

		/// <summary>
		/// gets the properties of the control if already personalized before. if not returns
		/// the properties of the control supplied.
		/// </summary>
		/// <param name="control">control whose properties as persisted before should be
		/// returned</param>
		/// <returns>properties of the control</returns>
		string GetPersonalizedItems(Control control);
	}
	
}
