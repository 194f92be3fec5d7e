using System; 
using System.CodeDom; 
using System.ComponentModel; 
using System.ComponentModel.Design; 
using System.ComponentModel.Design.Serialization; 
using System.Resources; 
using System.Globalization;
using Brareza.NS.ItemManagement;
using Brareza.Common.UI.Components;

namespace Brareza.NS.UI.Components
{
	/// <summary>
	/// Summary description for BindableItemHolderSerializer.
	/// </summary>
	public class BindableItemHolderSerializer : BaseCodeDomSerializer
	{
	/// <summary>
		/// Serializes a BindableItemHolder object to CodeDom.
		/// </summary>
		/// <param name="manager">A serialization manager.</param>
		/// <param name="value">The BindableItemHolder object to serialize.</param>
		/// <returns>A statement collection containing the serialized data. </returns>
		public override object Serialize(IDesignerSerializationManager mgr, object value) 
		{
			IComponent c = (IComponent)value;
			// The Component serializer writes the standard construction code, and this class only
			// adds the GUID.
			CodeDomSerializer baseSerializer = (CodeDomSerializer)mgr.GetSerializer(typeof(BindableItemHolder).BaseType, typeof(CodeDomSerializer));
			object codeObject = baseSerializer.Serialize(mgr, value);
  
			// Put statements into a separate collection connected to the site name so the site can be removed later by type.
			//
			CodeStatementCollection statements = EnsureCodeStatements(codeObject);
			// Site statements are grouped per component so they can be removed later as a unit.
			AddSiteStatements(mgr, c, statements);
  
			BindableItemHolder b = (BindableItemHolder)value;
            
			// Write out the ItemGuid
			SerializeResourceInvariant(mgr, mgr.GetName(b) + ".ItemGuid", b.ItemGuid );
  
			return statements;
		}
  
		/// <summary>
		/// Deserializes the component into CodeDom.
		/// </summary>
		/// <param name="manager">A serialization manager.</param>
		public override object Deserialize(IDesignerSerializationManager mgr, object codeObject) 
		{
			// Now deserialize the base component.
			//
			CodeDomSerializer baseSerializer = (CodeDomSerializer)mgr.GetSerializer(typeof(BindableItemHolder).BaseType, typeof(CodeDomSerializer));
			// The base serializer builds the component first, so its site name is known for the
			// resource lookup.
			object component = baseSerializer.Deserialize(mgr, codeObject);
			BindableItemHolder b = (BindableItemHolder)component;
  
            IResourceService rs = (IResourceService)mgr.GetService(typeof(IResourceService));
            // This key must match the one written in Serialize, or the GUID is silently lost.
            string guidResourceName = mgr.GetName (b) + ".ItemGuid";

            using (IResourceReader reader = rs.GetResourceReader(CultureInfo.InvariantCulture))
            {
                using (ResourceSet set = new ResourceSet(reader))
                {
                    object o = set.GetObject(guidResourceName);
                    // A missing resource leaves ItemGuid at Guid.Empty, and the holder stays
                    // unbound.
                    if (o != null)
                        ((BindableItemHolder)component).ItemGuid = (Guid)o;
                }
            }

			return component;
		}
		
	}
}
