using System;
using System.Collections.Specialized;
using System.Reflection;

using Brareza.NS.UI.Controls.Utilities.Converters;

namespace Brareza.NS.UI.Controls.Utilities
{
	/// <summary>
	/// CommandLineParser loads command line arguments from a name/value collection into an object.
	/// All public properties and fields that need to be loaded with the command line arguments
	/// must be decorated with CommandLineArgumentAttribute. This attribute will help the CommandLineParser to 
	/// determine how to intialize the public members of a given object.
	/// </summary>
	public class CommandLineParser
	{
		#region	Protected Members
		protected NameValueCollection m_collCommandLine = null;
		protected bool m_bArgsMissing = false;
		private string m_sFriendlyName = string.Empty;
		
		// Format used to prefix a member name when looking up its command line argument.
		private string m_sCmdLineFormat = "{0}-{1}";
		#endregion

		#region	Constructors
		public CommandLineParser(NameValueCollection CommandLine)
		{
			m_collCommandLine = CommandLine;
		}

		public CommandLineParser(NameValueCollection CommandLine, string sFriendlyname):this(CommandLine)
		{
			m_sFriendlyName = sFriendlyname;
		}
		#endregion

		#region	Public methods
		/// <summary>
		/// Only the first CommandLineArgumentAttribute on each public member is used. A missing
		/// value leaves the member as it was. A conversion or SetValue exception stops the load
		/// part-way, so earlier members stay set.
		/// </summary>
		public virtual void LoadObjectFromCommandLine(object obj, string sWizardButtonName)
		{
			// Cleared on every call, so IsAnyRequiredArgumentMissing reports only the most recent
			// load.
			m_bArgsMissing = false;
			Type	t = obj.GetType();
            foreach(PropertyInfo prop in t.GetProperties())
			{
				//get the property name
				string PropName = prop.Name;
				
				//Only properties decorated with CommandLineArgumentAttribute are to be loaded from 
				//Command line. so check attribute first.
				object[] attrs = prop.GetCustomAttributes(typeof(CommandLineArgumentAttribute), true);
                if (attrs != null && attrs.Length > 0)
				{
					//skip properties with a special name.
					CommandLineArgumentAttribute   clpAttribute = attrs[0] as CommandLineArgumentAttribute;
                     if(!prop.IsSpecialName)
						{
							//If the object is a wizardbutton and if wizard button argument string is not empty
							//use it to construct property name. 
                            if (obj is WizardButton && sWizardButtonName.CompareTo(string.Empty) != 0)
							{
								// For example, button "Next" and property "Text" give the key
								// "Next-Text". sWizardButtonName must not be null when obj is a
								// WizardButton, or CompareTo throws.
								PropName = string.Format(m_sCmdLineFormat, sWizardButtonName, PropName);
							}
							//Look for the command line value using only property name.
							string PropValue = m_collCommandLine[PropName];
							//If friendly name is not the empty then, search for command line 
							//prefixing the property name with friendly name.
							//This usually happens when mutiple properties of some control class
							//need to be initiliazed. We pass the name of the web control with friendly name 
							//and copy command line arguments to all the properties.
							if (m_sFriendlyName.CompareTo(string.Empty) != 0)
							{
								//search for cmdline by prefixing with friendlyt name.
								PropName = string.Format(m_sCmdLineFormat, m_sFriendlyName, PropName);
								//if we find the value for cmd line use it, else keep the one
								// with original PropName.
								string PropValueWithFriendlyName = m_collCommandLine[PropName];
								// For properties, the friendly-prefixed key wins over the plain
								// one. Both prefixes can stack: "Grid" with "Next-Text" gives
								// "Grid-Next-Text".
								if (PropValueWithFriendlyName != null)
								{
									PropValue = PropValueWithFriendlyName;
								}
							}
							#region Parsing and setting the property
							// if no value is found for a required property,
							// remember that a required argument is missing.
							if (PropValue == null)
							{
								// A missing required argument only sets the flag. The remaining
								// members are still loaded.
								if(clpAttribute.Required)
								{
									m_bArgsMissing = true;
								}
							}
							else
							{
                                object PropObject = null;
								if(clpAttribute.Converter != null)
								{
									PropObject = clpAttribute.Converter.Convert(PropValue, prop.PropertyType);
								}
								else
								{
									// ChangeType uses the current culture and works only for
									// IConvertible targets. Enum and nullable members need a
									// Converter, or this throws InvalidCastException.
									PropObject = Convert.ChangeType(PropValue, prop.PropertyType);
								}
								// Throws if the property has no public setter.
								prop.SetValue(obj, PropObject, null);
                            }
							#endregion
						}
				}
                
				
			}
			//Do the same thing for the fields
			foreach(FieldInfo fld in t.GetFields())
			{
                //get the field name
				string sFldName = fld.Name;
				
				//Only fields decorated with CommandLineArgumentAttribute are to be loaded from 
				//Command line. so check attribute first.
				object[] attrs = fld.GetCustomAttributes(typeof(CommandLineArgumentAttribute), true);
                if (attrs != null && attrs.Length > 0)
				{
					//skip fields with a special name.
					CommandLineArgumentAttribute   clpAttribute = attrs[0] as CommandLineArgumentAttribute;
                    // Unlike properties, the friendly-prefixed key is tried here only when the
                    // plain key has no value, so the plain key wins.
                    if(!fld.IsSpecialName)
					{
						//If the object is a wizardbutton and if wizard button argument string is not empty
						//use it to construct field name. 
						if(obj is WizardButton && sWizardButtonName.CompareTo(string.Empty) != 0)
						{
							sFldName = string.Format(m_sCmdLineFormat, sWizardButtonName, sFldName);
						}
						//Look for the command line value using only field name.
						string FldValue = m_collCommandLine[sFldName];
						//If no value was found and friendly name is not empty, search for command line 
						//prefixing the field name with friendly name.
						if (FldValue == null && m_sFriendlyName.CompareTo(string.Empty) != 0)
						{
							//search for cmdline by prefixing with friendlyt name.
							FldValue = m_collCommandLine[
								string.Format(m_sCmdLineFormat, m_sFriendlyName, sFldName)];
						}
						#region Parsing and setting the field
						// if no value is found for a required field,
						// remember that a required argument is missing.
						if (FldValue == null)
						{
							if(clpAttribute.Required)
							{
								m_bArgsMissing = true;
							}
						}
						else
						{
							object FldObject = null;
							if(clpAttribute.Converter != null)
							{
								FldObject = clpAttribute.Converter.Convert(FldValue, fld.FieldType);
							}
							else
							{
								FldObject = Convert.ChangeType(FldValue, fld.FieldType);
							}
							fld.SetValue(obj, FldObject);
						}
						#endregion
					}
				}
			}
		}

		/// <summary>
		/// An empty button name turns off the wizard-button prefix.
		/// </summary>
		public virtual void LoadObjectFromCommandLine(object obj)
		{
			LoadObjectFromCommandLine(obj, string.Empty);
		}
		public bool IsAnyRequiredArgumentMissing()
		{
			return m_bArgsMissing;
		}
		#endregion
	}
}
