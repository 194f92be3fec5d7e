namespace Brareza.NS.UI.Controls.Utilities
{
	public class Constants
	{
		/// <summary>
		/// Each escaped literal holds one character: a backslash or a double quote.
		/// </summary>
		public const string BackSlash			= "\\";
		public const string DoubleQuotes		= "\"";
        public const string ForwardSlash		= "/";
		public const char CharBackSlash			= '\\';
		public const char CharForwardSlash		= '/';
		public const string ImplementationAttribute	= "IMPLEMENTATION";
		
		//Input type attribute value for a hidden text box
		public const string HiddenTextboxType = "hidden";
	}
}
