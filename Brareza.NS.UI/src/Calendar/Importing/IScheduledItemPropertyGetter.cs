using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Calendar.Importing
{
    /// <summary>
    /// Provides basic properties about an item to an editing class.
    /// </summary>
	public interface IScheduledItemPropertyGetter
	{
        /// <summary>
        /// Gets the name of the item to use in the scheduled event.
        /// </summary>
        /// <param name="sourceItem">The item being scheduled.</param>
        /// <returns>The name to use for the new event.</returns>
		string GetName(IItem sourceItem);

        /// <summary>
        /// Gets the description of the item to use in the scheduled event.
        /// </summary>
        /// <param name="sourceItem">The item being scheduled.</param>
        /// <returns>The description to use for the new event.</returns>
		string GetDescription(IItem sourceItem);

        /// <summary>
        /// Gets the URL for a custom item editing page.
        /// </summary>
		string GetPresentationPageUrl(IItem sourceItem);

		/// <summary>
		/// Gets the URL for the icon.
		/// </summary>
		string GetIconUrl(IItem sourceItem);
	}
}
