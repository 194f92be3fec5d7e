using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Summary description for CallingConventionByDelimitedListAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design","CA1019",Justification="Breaking change to fix.")]
	public class CallingConventionByDelimitedListAttribute : Attribute
	{
		/// <summary>
		/// The default delimiter is the single character with code 1. It is chosen so that it is
		/// unlikely to appear inside a value.
		/// </summary>
		string delimiter = ((char)1).ToString();
		/// <summary>
		/// These markers are defaults. The constructors that do not take them leave these values in
		/// place.
		/// </summary>
		string emptyDelimiter = "!<!EMPTY!>!";
		string nullDelimiter = "!<!NULL!>!";
		int batchSize;



		/// <summary>
		/// Defines the calling convention to be one where a list of an object's ids.  Uses the defaults 
		/// defined here for Delimiter.
		/// </summary>
		/// <param name="batchSize">Maximum number of ids the database can accept (determined by 
		/// the stored proc parameter size).</param>
		public CallingConventionByDelimitedListAttribute()
			: this(int.MaxValue)
		{
		}

		public CallingConventionByDelimitedListAttribute(char Delimiter)
			: this(int.MaxValue)
		{
			this.delimiter = Delimiter.ToString();
		}

		public CallingConventionByDelimitedListAttribute(int batchSize)
		{
			this.batchSize = batchSize;
		}

		/// <summary>
		/// Defines the calling convention to be one where a list of an object's ids.
		/// </summary>
		/// <param name="Delimiter">Delimiter to follow each sent value.</param>
		/// <param name="EmptyDelimiter">Value to send to represent an empty string. (Actually just the delimiter
		/// following a zero-length element.)</param>
		/// <param name="NullDelimiter">Value to send to represent a NULL string. (Actually just the delimiter
		/// following missing elements.)</param>
		/// <param name="BatchSize">Maximum number of ids the database can accept (determined by 
		/// the stored proc parameter size).</param>
		public CallingConventionByDelimitedListAttribute(string Delimiter, string EmptyDelimiter, 
			string NullDelimiter, int BatchSize)
		{
			this.delimiter = Delimiter;
			this.emptyDelimiter = EmptyDelimiter;
			this.nullDelimiter = NullDelimiter;
			this.batchSize = BatchSize;
		}

		/// <summary>
		/// Defines the calling convention to be one where a list of an object's ids.
		/// </summary>
		/// <remarks>This version just doesn't allow sending the empty string as a 
		/// value.</remarks>
		/// <param name="Delimiter">Delimiter to follow each sent value.</param>
		/// <param name="NullDelimiter">Value to send to represent a NULL string. (Actually just the delimiter
		/// following missing elements.)</param>
		/// <param name="BatchSize">Maximum number of ids the database can accept (determined by 
		/// the stored proc parameter size).</param>
		public CallingConventionByDelimitedListAttribute( string Delimiter, 
			string NullDelimiter, int BatchSize)
		{
			// EmptyDelimiter is not set here, so it keeps the field default unless the property
			// setter changes it.
			this.delimiter = Delimiter;
			this.nullDelimiter = NullDelimiter;
			this.batchSize = BatchSize;
		}

		/// <summary>
		/// Defines the calling convention to be one where a list of an object's ids.
		/// </summary>
		/// <remarks>This version just doesn't allow sending the empty string as a 
		/// value, and the delimiter is of type char.</remarks>
		/// <param name="Delimiter">Delimiter to follow each sent value.</param>
		/// <param name="NullDelimiter">Value to send to represent a NULL string. (Actually just the delimiter
		/// following missing elements.)</param>
		/// <param name="BatchSize">Maximum number of ids the database can accept (determined by 
		/// the stored proc parameter size).</param>
		public CallingConventionByDelimitedListAttribute( char Delimiter, 
			string NullDelimiter, int BatchSize)
		{
			// The char is turned into a one-character string, so it behaves the same as the string
			// overloads.
			this.delimiter = Delimiter.ToString();
			this.nullDelimiter = NullDelimiter;
			this.batchSize = BatchSize;
		}

		/// <summary>
		/// Delimiter
		/// </summary>
		public string Delimiter
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return delimiter;
			}
			set
			{
				delimiter = value;
			}
		}

		/// <summary>Expected result rows per list entry.</summary>
		public double ResultCountRatio { get; set; }

		public bool IsForcedReplace { get; set; }

		/// <summary>
		/// EmptyDelimiter
		/// </summary>
		public string EmptyDelimiter
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return emptyDelimiter;
			}
			// EmptyDelimiter is the only setting with a setter, so attribute usage can change it
			// as a named argument.
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				emptyDelimiter = value;
			}
		}

		/// <summary>
		/// NullDelimiter
		/// </summary>
		public string NullDelimiter
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return nullDelimiter;
			}
		}

		/// <summary>
		/// BatchSize
		/// </summary>
		public int BatchSize
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return batchSize;
			}
		}
	}
}
