using System;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Summary description for DataClassAttributeSelectorProvider.
	/// </summary>
	public class DataClassAttributeSelectorProvider : ISelectorProvider, IActivatable
	{
		#region Fields (1) 

		private Guid _resourceTypeGuid;

		#endregion Fields 

		#region Properties (2) 

		/// <summary>
		/// The resource type GUID of the data class whose data will be displayed.
		/// </summary>
		public Guid ResourceTypeGuid
		{
			get
			{
				return _resourceTypeGuid;
			}
			set
			{
				_resourceTypeGuid = value;
			}
		}

		#endregion Properties 

		#region Constructors (2) 

		/// <summary>
		/// Parameterless constructor needed for serialization.
		/// </summary>
		public DataClassAttributeSelectorProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataClassAttributeSelectorProvider"/> class.
		/// </summary>
		/// <param name="resourceTypeGuid">The Resource Type GUID of the data class whose data will be displayed.</param>
		public DataClassAttributeSelectorProvider( Guid resourceTypeGuid )
		{
			Init( resourceTypeGuid );
		}

		#endregion Constructors 

		#region Methods (3) 

		// Private Methods (1) 

		private void Init( Guid resourceTypeGuid )
		{
			this._resourceTypeGuid = resourceTypeGuid;
		}

		// Public Methods (2) 

		/// <summary>
		/// The filter building provider (unsupported).
		/// </summary>
		public IFilterBuilderProvider FilterBuilderProvider
		{
			get
			{
				throw new NotImplementedException( "The method or operation is not implemented." );
			}
		}

		/// <summary>
		/// The open save provider (unsupported).
		/// </summary>
		public IOpenSaveProvider OpenSaveDataProvider
		{
			get
			{
				throw new NotImplementedException( "The method or operation is not implemented." );
			}
		}

		/// <summary>
		/// The grid data provider.
		/// </summary>
		public IGridProvider GridDataProvider
		{
			get
			{
				// Each access creates a new grid provider.
				return new DataClassAttributeGridProvider();
			}
		}

		/// <summary>
		/// The tree data provider.
		/// </summary>
		public ITreeViewProvider TreeDataProvider
		{
			get
			{
				// The parameterless constructor leaves the GUID empty until InitializeWithState
				// runs. Asking for the tree before then throws.
				if( ResourceTypeGuid == Guid.Empty )
				{
					throw new InvalidOperationException( "ResourceTypeGuid cannot be empty." );
				}

				return new DataClassAttributeTreeViewProvider( ResourceTypeGuid );
			}
		}

		/// <summary>
		/// Creates a state string for this object.
		/// </summary>
		/// <param name="resourceTypeGuid">The Resource Type GUID of the resource type that this object will use to retrieve
		/// data.</param>
		/// <returns>The state string.</returns>
		public static string GetStateString( System.Guid resourceTypeGuid )
		{
			// The state is a one-element array holding the GUID. InitializeWithState expects
			// exactly this shape.
			return ActivationHelper.SerializeStateDataToBase64String( new object[] { resourceTypeGuid } );
		}


		/// <summary>
		/// Initializes this object with a state string.
		/// </summary>
		/// <param name="stateString">State string generated from a call to <see cref="GetStateString"/> method.</param>
		public void InitializeWithState( string stateString )
		{
			object[] state = null;

			try
			{
				// A payload that is not an object array is rewrapped as BrireRenException.
				state = (object[])ActivationHelper.DeserializeStateDataFromBase64String( stateString );
			}
			catch( InvalidCastException ex )
			{
				throw new BrireRenException( "Could not cast state data to an object array.", ex );
			}

			Guid resourceTypeGuid = Guid.Empty;

			try
			{
				// An array of any other length leaves the GUID empty, so TreeDataProvider will
				// later throw.
				if( state.Length == 1 )
				{
					resourceTypeGuid = (Guid)state[0];
				}
			}
			catch( InvalidCastException ex )
			{
				throw new BrireRenException( "Unable to cast a state string value to its expected type.", ex );
			}

			Init( resourceTypeGuid );
		}

		#endregion Methods 
	}
}
