using System;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
	/// <summary>
	/// A multi-purpose collection of IAssociationTypeEditControl objects.
	/// </summary>
	[Serializable]
	public class AssociationTypeEditControlCollection : System.Collections.DictionaryBase
	{
		#region Constructors

		/// <summary>
		/// Creates a new AssociationTypeEditControlCollection object.
		/// </summary>
		public AssociationTypeEditControlCollection()
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The collection of Guids used as keys in the dictionary.
		/// </summary>
		public System.Collections.ICollection Keys
		{
			get { return Dictionary.Keys; }
		}

		/// <summary>
		/// The collection of edit control objects.
		/// </summary>
		public System.Collections.ICollection Values
		{
			get { return Dictionary.Values; }
		}

		/// <summary>
		/// The edit control for the association type specified.
		/// </summary>
		public IAssociationTypeEditControl this[ Guid associationTypeGuid ]
		{
			// A missing key returns null from the indexer instead of throwing.
			get { return Dictionary[ associationTypeGuid ] as IAssociationTypeEditControl; }
			set { Dictionary[ associationTypeGuid ] = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a new entry to this collection.
		/// </summary>
		/// <param name="associationTypeGuid">The Guid of the association this edit control is for.</param>
		/// <param name="value">The IAssociationTypeEditControl object to add to this collection.</param>
		/// If the given association type is already in the collection, an exception is thrown.
		public void Add( Guid associationTypeGuid, IAssociationTypeEditControl value )
		{
			// Throws if the association type Guid is already present; use the indexer to replace
			// an entry.
			Dictionary.Add( associationTypeGuid, value );
		}

		/// <summary>
		/// Returns whether the given association type is already in the collection.
		/// </summary>
		/// <param name="associationTypeGuid"></param>
		/// <returns></returns>
		public bool Contains( Guid associationTypeGuid )
		{
			return Dictionary.Contains( associationTypeGuid );
		}

		/// <summary>
		/// Removes the given association type from the collection.
		/// </summary>
		/// <param name="associationTypeGuid"></param>
		public void Remove( Guid associationTypeGuid )
		{
			Dictionary.Remove( associationTypeGuid );
		}

		#endregion
	}
}
