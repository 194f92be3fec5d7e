/*
 * Generates and reads designer code for the StringLocalizationBinder component. Serialization lets
 * the serializer for the binder's base type emit its statements, then appends a call that adds the
 * binder to this.components under its site name and a call that passes this to its
 * SetRootComponent. Other non-null values are passed on only when their
 * DesignerSerializerAttribute names this exact serializer type and assembly. Deserialization
 * simply forwards to the base type's serializer.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// Code serializer for the StringLocalizationBinder component.
	/// </summary>
	[Guid("057DA7AC-E9BB-4c51-BC75-AD1959176203")]
	public class StringLocalizationBinderSerializer   : BaseCodeDomSerializer
	{
		#region Constructors
		public StringLocalizationBinderSerializer() : base() {}
		#endregion // Constructors

		#region Serialize
		public override object Serialize(IDesignerSerializationManager mgr, object value)
		{
			try 
			{
				StringLocalizationBinder stringLocalizationBinder = (value as StringLocalizationBinder);
				
				if (stringLocalizationBinder != null)
				{
					// Asking for the base type's serializer produces the generic statements for
					// the binder, and this method only adds to them.
					CodeDomSerializer serializer = (CodeDomSerializer)mgr.GetSerializer(typeof(StringLocalizationBinder).BaseType, typeof(CodeDomSerializer));
					object statements = serializer.Serialize(mgr, value);
					// AddSiteStatements wraps a lone statement or expression into a collection, so
					// the base result may take either form.
					CodeStatementCollection methodStatementCollection = this.AddSiteStatements(mgr, stringLocalizationBinder, statements);

					// Refers to the binder by a variable named after its site, so a site
					// "stringLocalizationBinder1" yields
					// stringLocalizationBinder1.SetRootComponent(this).
					CodeVariableReferenceExpression siteExpression = new CodeVariableReferenceExpression(stringLocalizationBinder.Site.Name);
					
					CodeMethodInvokeExpression setRootComponentStatement = 
						new CodeMethodInvokeExpression(siteExpression, "SetRootComponent");
					
					setRootComponentStatement.Parameters.Add(new CodeThisReferenceExpression());
					methodStatementCollection.Add(setRootComponentStatement);
					return methodStatementCollection;
				}
				else 
				{
					if (value != null)
					{
						if (CanDelegateSerialization(value)) 
							return DelegateSerialization(mgr, value);

						// We cannot find any other serializers that can work with this
						// object.
						//
						throw new NotSupportedException(string.Format("Cannot serialize a value of type '{0}'.", value.GetType().FullName));
					}
				}
				
				// A null value produces no code.
				return null;
			}
			catch (Exception ex) 
			{
				// Each failure is shown when a UI service exists, reported to the manager and then
				// rethrown.
				IUIService ui = (IUIService)mgr.GetService(typeof(IUIService));
				
				if (ui != null) 
				{
					ui.ShowMessage(ex.ToString(), "Brareza Design-Time Services", MessageBoxButtons.OK);
				}

				mgr.ReportError(ex);
				
				throw;
			}
		}
		#endregion // Serialize

		#region Deserialize
		public override object Deserialize(IDesignerSerializationManager mgr, object codeObject) 
		{
			try 
			{
				CodeDomSerializer serializer = (CodeDomSerializer)mgr.GetSerializer(typeof(StringLocalizationBinder).BaseType, typeof(CodeDomSerializer));
				return serializer.Deserialize(mgr, codeObject);
			}
			catch (Exception ex) 
			{
				IUIService ui = (IUIService)mgr.GetService(typeof(IUIService));
				
				if (ui != null) 
				{
					ui.ShowMessage(ex.ToString(), "Brareza Design-Time Services", MessageBoxButtons.OK);
				}
				
				mgr.ReportError(ex);
				
				throw;
			}
		}
		#endregion // Deserialize
	}
}
