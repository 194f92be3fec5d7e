using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;

using Brareza.Common.UI.Components;


namespace Brareza.NS.UI.Components
{
	public class ItemHolderSerializer : BaseCodeDomSerializer
    {
        public ItemHolderSerializer()
        {
        }

        public override object Serialize(IDesignerSerializationManager mgr, Object value)
        {
            // Serialize the pieces of ourselves that aren't in the code document
			CodeDomSerializer serializer = (CodeDomSerializer)mgr.GetSerializer(value.GetType().BaseType, typeof(CodeDomSerializer));
            Object codeObject = serializer.Serialize(mgr, value);
			ItemHolder fgc = value as ItemHolder;
			
			//code serialization start
			if (codeObject != null && fgc != null)
			{
				// Once site statements are added, the returned object is the statement collection,
				// no longer the base serializer's object.
				CodeStatementCollection statements = AddSiteStatements(mgr, fgc, codeObject);
				codeObject = statements;

				SerializeToReferenceExpression(mgr, value);
                
				// Inserted at the front so the three comment lines come before the generated
				// ItemHolder statements.
				statements.Insert(0, new CodeCommentStatement(""));
				statements.Insert(1, new CodeCommentStatement("ItemHolder Control... "));
				statements.Insert(2, new CodeCommentStatement(""));
			}
            // End of code serialization
            return codeObject;
        }

        public override object Deserialize(IDesignerSerializationManager mgr, object codeObject)
        {
            // Deserialization is handed to the serializer for the ItemHolder control's base type; a
            // result that is not an ItemHolder makes the cast throw.
            CodeDomSerializer serializer = (CodeDomSerializer)mgr.GetSerializer(typeof(ItemHolder).BaseType, typeof(CodeDomSerializer));

            object oDeserializedObject = serializer.Deserialize(mgr, codeObject);

            if (oDeserializedObject != null)
            {
				ItemHolder fgc = (ItemHolder)oDeserializedObject;
				
				IDesigner designer = GetDesignerForComponent(fgc);
            }

            return oDeserializedObject;
        }
    }
}
