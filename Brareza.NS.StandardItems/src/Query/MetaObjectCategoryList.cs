using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The meta object categories, in the order they were added.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObjectCategoryList : IEnumerable
	{
		private readonly ArrayList mCategories = new ArrayList();

		internal MetaObjectCategoryList()
		{
		}

		public MetaObjectCategory Add(string name)
		{
			MetaObjectCategory category = new MetaObjectCategory(name);
			mCategories.Add(category);
			return category;
		}

		public MetaObjectCategory this[int index]
		{
			get { return (MetaObjectCategory)mCategories[index]; }
		}

		public int Count
		{
			get { return mCategories.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return mCategories.GetEnumerator();
		}
	}
}
