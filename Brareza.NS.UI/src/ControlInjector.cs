using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;

namespace Brareza.NS.UI
{
	/// <summary>
	/// <para>This class is used to inject controls in other controls, based on a specific
	/// ControlCollection.</para>
	/// <para>The format methods use the ControlCollection to insert into and a format string to create a control that is the format string with controls
	/// inserted into the specified spots.  To create the control, the format string is analysed for formatting parameters, which are always
	/// numbers between curly brackets; double curly brackets stay literal brackets.  The parameters are then mapped to the corresponding controls in
	/// the order the controls are given.  For example, "{1}{0}Text" with controls ctrl1 and ctrl2 would give a resultant control containing
	/// ctrl2ctrl1Text.</para>
	/// </summary>
    [Obsolete("This class is unused and will be removed.")]
    public class ControlInjector
	{
		public ControlInjector()
		{
		}

		public static void InsertFormat(ControlCollection controlToInsertTo, string formatString, params object[] ctrls)
		{
			mainInsertFormat(controlToInsertTo, formatString, 0, ctrls);
		}

		public static void AppendFormat(ControlCollection controlToInsertTo, String formatString, params object[] ctrls)
		{			
			mainInsertFormat(controlToInsertTo, formatString, controlToInsertTo.Count, ctrls);
		}

		public static void InsertAtFormat(ControlCollection controlToInsertTo, string formatString, int position, params object[] ctrls)
		{
			mainInsertFormat(controlToInsertTo, formatString, position, ctrls);
		}

		protected static void mainInsertFormat(ControlCollection controlToInsertTo, string formatString, int position, params object[] ctrls)
		{
			PlaceHolder finalPlaceHolder = new PlaceHolder();
			const string leftReplace = "%%%---LEFT---%%%";
			const string rightReplace = "%%%---RIGHT---%%%";
			const string numberRegExp = @"\s*\d+\s*";	            
			// Double brackets are swapped for marker strings first so the regex cannot read
			// "{{0}}" as a control slot; they are turned back into single brackets in the
			// literals.
			string replacedFormatString = formatString.Replace("{{", leftReplace).Replace("}}", rightReplace);

			Regex ctrlMarkerRegEx = new Regex(@"\{(" + numberRegExp + @")\}");

			// Because the pattern has a capture group, Split keeps the captured numbers in the
			// result, e.g. "a{1}b" gives "a", "1", "b".
			string[] refarray = ctrlMarkerRegEx.Split(replacedFormatString);

			int ctrlNum = -1;
			
			foreach(string s in refarray)
			{			
				try
				{
					// Any piece that parses as an integer is treated as a control index, so
					// literal text made only of digits between slots is also read as an index.
					ctrlNum = Convert.ToInt32(s);
				} 
				catch
				{
					ctrlNum = -1;
				}

				//A control pointer was found:
				if (-1 != ctrlNum)
				{
					//check for duplicates: only one instance of a control should be in the finalControl
					int firstIndexOf = replacedFormatString.IndexOf("{" + s + "}");
					int lastIndexOf = replacedFormatString.LastIndexOf("{" + s + "}");
					if(firstIndexOf != lastIndexOf)
					{
						throw new DuplicateControlException("Duplicate Control Exception: control is generated twice within the format string");
					}

					Control cTemp = null;
					try 
					{
                        // An index past the end of ctrls and an element that is not a Control are
                        // rewrapped as this class's own exception types.
                        cTemp = (System.Web.UI.Control)ctrls[ctrlNum];
                    }
					catch (System.IndexOutOfRangeException e)
					{
						throw new ctrlIndexOutOfRange("Ctrls array does not have enough controls", e);
					} 
					catch (System.InvalidCastException e)
					{
						throw new ctrlInvalidCastException("Ctrls array must contain controls or derivatives of controls", e);
					}

					finalPlaceHolder.Controls.Add(cTemp);
				} 
				else 
				{
					//insert the literalControl
					string restored = s.Replace(leftReplace,"{").Replace(rightReplace,"}");
					finalPlaceHolder.Controls.Add(new System.Web.UI.LiteralControl(restored));
				}
			}//end foreach
			// All pieces go into one PlaceHolder inserted at position, so the target collection
			// grows by exactly one control.
			controlToInsertTo.AddAt(position, finalPlaceHolder);
		}//end function

        //A general exception class - this can be used to catch exceptions that might be thrown by this class
		public class controlInjectorException : NS.Exceptions.BrireRenException
		{	
			public controlInjectorException(string message) : base(message){}
			public controlInjectorException(string message, Exception inner) : base(message, inner){}
		}

		public class DuplicateControlException : controlInjectorException 
		{
			public DuplicateControlException(string message) : base(message){}
			public DuplicateControlException(string message, Exception inner) : base(message, inner){}
		}

		public class ctrlIndexOutOfRange : controlInjectorException 
		{
			public ctrlIndexOutOfRange(string message) : base(message){}
			public ctrlIndexOutOfRange(string message, Exception inner) : base(message, inner){}
		}

		public class ctrlInvalidCastException : controlInjectorException 
		{
			public ctrlInvalidCastException(string message) : base(message){}
			public ctrlInvalidCastException(string message, Exception inner) : base(message, inner){}
		}
	}
}
