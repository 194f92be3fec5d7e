/*
 * Resolves a report parameter at runtime by using reflection to read a public property from the
 * item assigned as DataSource. The property is chosen by a RuntimeTypes value or by a custom name.
 * The parameter writes its variable, and its custom name when the variable is CUSTOM, to a
 * "parameter" XML element, reads them back from XML, and adds nothing to query strings. DataSource
 * must be set before Value is read, and turning Evaluate off makes Value return an empty string
 * until a source is assigned again.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using System.Reflection;

namespace Brareza.NS.StandardItems.Query {
	/// <summary>
	/// Parameter for runtime values
	/// </summary>
    [Serializable]
    [Guid("B4CA5B17-C563-4ec5-82C8-5CE39DC67ED1")]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class RuntimeParameter:Parameter {
		/// <summary>
		/// The parameterless constructor keeps this default, so a parameter built that way and not
		/// loaded from XML reads the item's GUID property.
		/// </summary>
		private RuntimeTypes mVariable = RuntimeTypes.GUID;
		/// <summary>
		/// When the variable is CUSTOM this text is the property name itself; for any other
		/// variable it is not used.
		/// </summary>
		private	string mCustomValue = "";
		private IItem mDataSource  = null;
		private bool mEvaluate  = true;
        
		#region Constructor
		public RuntimeParameter(string name,RuntimeTypes type)
			:base(name) {
			mVariable = type;
		}
		public RuntimeParameter() {
		}
		#endregion

		#region Public Properties
		public IItem DataSource {
			get{return mDataSource;}
			// Assigning a source turns evaluation back on, even if Evaluate had been set to false.
			set {
				mDataSource = value;
				mEvaluate = true;
			}
		}
		/// <summary>
		/// With Variable GUID, the name "GUID" is matched case-insensitively, so a public instance
		/// property named Guid is read. With CUSTOM and CustomValue "Name", the Name property is
		/// read.
		/// </summary>
		public override string Value {
			get {
				if (!Evaluate)
					return "";
				if (mDataSource == null) 
					throw new MemberAccessException("DataSource has not been set");
				return this.EvaluateProperty(mVariable == RuntimeTypes.CUSTOM ? mCustomValue : mVariable.ToString(),mDataSource);
			}
			// Assignments are ignored; the value always comes from the data source.
			set {}
		}

		//Required or not, Evaluate determines if parameter was evaluated
		//at runtime or not
		public bool Evaluate {
			get {return mEvaluate;}
			set {mEvaluate = value;}
		}
		/// <summary>
		/// Returns an empty string when the item is null, when no matching property exists (that
		/// case is also logged), or when any exception is thrown, including a null property value
		/// failing in ToString.
		/// </summary>
		private string EvaluateProperty(string propertyName,IItem iItem) {
			String evaluatedValue = "";
			if (null != iItem) {
				try {
					const BindingFlags bindingFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
					Type itemType = iItem.GetType();
					PropertyInfo property = itemType.GetProperty(propertyName, bindingFlags );
					if( null != property ) {
						object evaluatedObject = property.GetValue(iItem,null).ToString(); 
						if (null != evaluatedObject)
							evaluatedValue = Convert.ToString(evaluatedObject);					
					}
					else
						EventLog.ReportError("Runtime Parameter failed to query the property '" + propertyName + "' on the object with guid: " + iItem.Guid.ToString("B") ); 
				}
				catch( Exception ) {
				}
			}
			return evaluatedValue;
		}
		#endregion
		#region IParameter Public Methods
		public override string DisplayString {
			get {
				return mVariable.ToString();
			}
		}
		public override string ParameterType {
			get {
				return "runtime";
			}
		}
		/// <summary>
		/// Only reports whether a source is set; it does not check that the named property exists.
		/// </summary>
		public override bool IsFilled {
			get {
				return !(mDataSource == null);
			}
		}
		public override string ParameterTypeDescription {
			get {
				return "Runtime";
			}
		}
		public string CustomValue {
			get {
				return mCustomValue;
			}
			set  {
				mCustomValue = value;
			}
		}
		public RuntimeTypes Variable {
			get  {
				return mVariable;
			}
		}

		public override void ToXml( XmlWriter xw ) {
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type","runtime");
			xw.WriteAttributeString("variable",mVariable.ToString());
			// Matches FromXml, which reads the custom attribute only when the variable is CUSTOM.
			if (Variable == RuntimeTypes.CUSTOM)
				xw.WriteAttributeString("custom",mCustomValue);
			base.ToXmlContent(xw);
			xw.WriteEndElement();
		}
		protected override void ToXmlContent( XmlWriter xw ) {
			base.ToXmlContent(xw);
		}
		
		/// <summary>
		/// Enum.Parse is case-sensitive here, so the variable attribute must hold an exact
		/// RuntimeTypes name; an unknown name throws.
		/// </summary>
		public override void FromXml( XmlNode xml ) {
			mVariable =
				(RuntimeTypes) Enum.Parse(typeof(RuntimeTypes),
					xml.Attributes["variable"].Value, false);
			if (mVariable == RuntimeTypes.CUSTOM)
				mCustomValue = xml.Attributes["custom"].Value.ToString();
			base.FromXml(xml);
		}
		/// <summary>
		/// Runtime values are resolved per item through Value, so this parameter produces no query
		/// text.
		/// </summary>
		public override string ToQueryString( bool isGlobal ) {
			return String.Empty;
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// Important, do not reorder these elements!
		/// </summary>
		public enum RuntimeTypes:int {
			ALIAS = 0,
			DESCRIPTION = 1,
			GUID = 2,
			LASTRUNTIME = 3,
			NAME = 4,
			OWNERNSGUID = 5,
			PARENTFOLDERGUID = 6,
			PRODUCTGUID = 7,
			CUSTOM = 8,
		}
		#endregion
	}
}
