using System;
using Brareza.NS.Messaging;
using Brareza.NS.Installation;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Messaging
{
	/// <summary>
	/// Keeps only product-configuration messages.
	/// </summary>
	[Guid("26648996-0b33-43b2-908e-c50ee6795645")]
	public class ProductConfigurationMessageFilter : NSMessageFilter
	{
		/// <summary>
		/// Applies the filter to the NSMessage object. Returns true if filter should stay in the collection.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public override bool EvaluateNSMessage( INSMessage message )
		{
			// Subclasses of ProductConfigurationMessage also pass this type test.
			if (message is ProductConfigurationMessage)
			{
				return true;
			}
			return false;		
		}

		/// <summary>
		/// Returns the NSMessages the filter applies to. 
		/// </summary>
		public override Guid NSMessageTypeGuid
		{
			// The COM GUID of the message type tells which messages this filter applies to.
			get { return typeof(ProductConfigurationMessage).GUID; }
		}
	}
}
