using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Brareza.Common.UI.Components
{
	/// <summary>
	/// A base implementation of the CodeDomSerializer class.
	/// </summary>
	[Guid("733A4930-4BC2-4d54-97DB-B224052D0AAA")]
	[Obsolete("Unused externally. Will be made internal to the platform.")]
	public abstract class BaseCodeDomSerializer : CodeDomSerializer
	{
		/// <summary>
		/// Matches properties tagged with the design-time identifier GUID and DesignOnly(true),
		/// which is how the design-time "Name" property is found.
		/// </summary>
		private static readonly Attribute[] designerHost_Name_FilterAttributes = 
			new Attribute [] { new GuidAttribute(ComponentUtilities.DesignTimeIdentifierGuid), new DesignOnlyAttribute(true) };

		public BaseCodeDomSerializer() : base()
		{
		}

		/// <summary>
		/// Assumes the component is sited. An unsited component has a null Site here.
		/// </summary>
		protected IDesigner GetDesignerForComponent(IComponent component) 
		{
			IDesignerHost host = (IDesignerHost)component.Site.GetService(typeof(IDesignerHost));
			return host.GetDesigner(component);
		}
		
		//
		// Return a CodeStatementCollection. If the argument is a CodeExpression or
		// CodeStatement, then it is converted into a statement collection. If it's
		// already a statement collection, it is immediately returned. Otherwise, an
		// empty statement collection is returned.
		//
		protected CodeStatementCollection EnsureCodeStatements(object codeObject) 
		{
			// A codeObject that is already a statement collection is returned as is, so further
			// Adds go into the caller's collection.
			CodeStatementCollection statements = codeObject as CodeStatementCollection;
			
			if (statements == null) 
			{
				statements = new CodeStatementCollection();
				
				if (codeObject is CodeExpression || codeObject is CodeStatement) 
				{
					CodeStatement stmt = codeObject as CodeStatement;
					
					if (stmt == null) 
						stmt = new CodeExpressionStatement((CodeExpression)codeObject);
					
					statements.Add(stmt);
					// This only reassigns the local parameter. Callers must use the returned
					// collection.
					codeObject = statements;
				}
			}
			
			return statements;
		}

		// Add a statement to the caller's statement list that will add the component into the
		// container.
		protected CodeStatementCollection AddSiteStatements(IDesignerSerializationManager mgr, IComponent component, object codeObject) 
		{
			CodeStatementCollection statements = this.EnsureCodeStatements(codeObject);
			// The resulting statement is this.components.Add(<component>, "<site name>").
			CodeExpression nameExp = (CodeExpression)this.SerializeToReferenceExpression(mgr, component);

			statements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "components"), "Add", new CodeExpression[] { nameExp, new CodePrimitiveExpression(component.Site.Name) }));
			
			return statements;
		}

		// Add a statement to the caller's statement list that will pass the root
		// component to the component's SetRootComponent method.
		protected CodeStatementCollection AddSetRootComponentStatements(IDesignerSerializationManager mgr, IComponent component, object codeObject) 
		{
			CodeStatementCollection statements = this.EnsureCodeStatements(codeObject);
			CodeExpression nameExp = (CodeExpression)this.SerializeToReferenceExpression(mgr, component);

			CodeExpression expRoot = new CodeThisReferenceExpression();
			statements.Add(new CodeMethodInvokeExpression(nameExp, "SetRootComponent", new CodeExpression[] { expRoot }));
			
			return statements;
		}

		// Add a statement to the caller's statement list that will attach the event at 
		// design-time.
		protected void BindEvent(IComponent component, IDesignerSerializationManager mgr, CodeAttachEventStatement ae) 
		{
			// Expects the listener to be a "new Handler(method)" creation whose first argument is
			// a method reference. Any other shape fails the cast.
			EventDescriptor ed = TypeDescriptor.GetEvents(component)[ae.Event.EventName];
			CodeObjectCreateExpression objCreate = (CodeObjectCreateExpression)ae.Listener;
			CodeMethodReferenceExpression methodRef = (CodeMethodReferenceExpression)objCreate.Parameters[0];

			IDesignerHost host = (IDesignerHost)mgr.GetService(typeof(IDesignerHost));
			IEventBindingService eventBindingService = (IEventBindingService)host.GetService(typeof(IEventBindingService));
			PropertyDescriptor handlerDescriptor = eventBindingService.GetEventProperty(ed);
			// Setting the event property through IEventBindingService wires the handler by method
			// name in the designer, with no delegate created at design time.
			handlerDescriptor.SetValue(component, methodRef.MethodName);
		}

		// Determines the name of a given component from its design-time "Name"
		// property, falling back to the site name.
		protected string GetComponentName(IComponent component)
		{
			// The final false argument leaves out properties not matched by the filter attributes,
			// so only the design-time Name is read.
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(component, designerHost_Name_FilterAttributes, false);
			PropertyDescriptor compNameProp = props["Name"];

			if (compNameProp != null)
				return (string)compNameProp.GetValue(component);

			if (component.Site != null && component.Site.Name != null)
				return component.Site.Name;

			return null;
		}

		//
		// Delegate Serialization Support
		//

		protected bool CanDelegateSerialization(object value) 
		{
			// A null value is rejected rather than treated as non-delegable.
			if (value == null)
				throw new ArgumentNullException("value");

			// Check to see if it's worth delegating;
			// simply call GetDelegatedSerializerType.
			return (this.GetDelegatedSerializerType(value) != null);
		}

		protected object DelegateSerialization(IDesignerSerializationManager mgr, object value) 
		{
			if (mgr == null)
				throw new ArgumentNullException("mgr");

			if (value == null)
				throw new ArgumentNullException("value");

			CodeDomSerializer realSerializer = this.GetDelegatedSerializer(value);

			if (realSerializer == null)
				throw new NotSupportedException(string.Format("Cannot delegate serialization for a value of type '{0}'.", value.GetType().FullName));

			return realSerializer.Serialize(mgr, value);
		}

		//
		// Obtain the serializer designated by the given component's designer.
		//
		protected CodeDomSerializer GetDelegatedSerializer(object value) 
		{
			if (value == null)
				throw new ArgumentNullException("value");

			Type t = this.GetDelegatedSerializerType(value);

			if (t == null)
				return null;

			// The serializer type must have a public parameterless constructor.
			return (CodeDomSerializer)Activator.CreateInstance(t);
		}

		private Type GetDelegatedSerializerType(object value) 
		{
			//
			// Reads the serializer type name from the value's DesignerSerializerAttribute
			// and splits it into its type and assembly parts; the type is only resolved
			// when it names this serializer's own type and assembly.
			//

			Type baseType = this.GetType();
			Type t = value.GetType();
			// Only the first DesignerSerializerAttribute found, inherited ones included, is
			// consulted.
			DesignerSerializerAttribute[] attributes = (DesignerSerializerAttribute[])t.GetCustomAttributes(typeof(DesignerSerializerAttribute), true);

			if (attributes.Length == 0)
				return null;

			// SerializerTypeName is expected as "Type.Full.Name, AssemblyName", for example
			// "A.B.MySerializer, MyAsm". Later parts such as Version are ignored.
			string[] typenameParts = attributes[0].SerializerTypeName.Split(new char[] {','});
			string name = typenameParts[0].Trim();
			string assemblyName = typenameParts[1].Trim();
			
			if (name != baseType.FullName || assemblyName != baseType.Assembly.GetName().Name)
				return null;

			// The type is looked up in the value's assembly, not in the serializer's.
			return t.Assembly.GetType(name, false);
		}
	}
}
