/*
 * Writes comma-separated text to a wrapped TextWriter one field at a time. Every overload ends up
 * in Write(string), which puts a comma before any field except the first of a row and quotes the
 * value when needed. WriteRow writes its fields, ends the line and marks the next field as the
 * start of a row. Dispose closes the wrapped writer only when this instance owns it.
 */
using System;
using System.IO;

namespace Brareza.Diagnostics.IO
{
	public class CsvWriter : IDisposable
	{
	    private TextWriter innerWriter;
        private bool ownsInnerWriter;
	    /// <summary>
	    /// Stays true until the first field of a row is written, which keeps a comma off the start
	    /// of each line.
	    /// </summary>
	    private bool isNewRow = true;
	    
	    /// <summary>
	    /// Takes ownership by default, so Dispose also disposes the passed writer.
	    /// </summary>
	    public CsvWriter(TextWriter innerWriter) : this(innerWriter, true)
	    {
	    }
	    
        public CsvWriter(TextWriter innerWriter, bool ownsInnerWriter)
        {
        	this.innerWriter = innerWriter;
            this.ownsInnerWriter = ownsInnerWriter; 
        }
        
        protected TextWriter InnerWriter
        {
            get {return innerWriter;}
        }
        
        protected bool OwnsInnerWriter
        {
            get {return ownsInnerWriter;}
        }
        
	    /// <summary>
	    /// A null or empty row still writes a line break, which gives a blank line in the output.
	    /// </summary>
	    public virtual void WriteRow(params object[] row)
	    {
	    	if (row != null && row.Length > 0)
	    	{
	        	foreach (object o in row)
	        	{
	            	Write(o);
	        	}
	        }
	        innerWriter.WriteLine();
	        isNewRow = true;
	    }
	    
        public virtual void WriteRow(string[] row)
        {
        	if (row != null && row.Length > 0)
        	{
            	foreach (string o in row)
            	{
                	Write(o);
            	}
            }
            innerWriter.WriteLine();
            isNewRow = true;
        }
        
        public virtual void Write(float o)
        {
        	// Prints at most eight decimals and drops trailing zeros, so 2.5f gives "2.5" and 3f
        	// gives "3". The current culture picks the decimal separator, and a comma separator
        	// makes Quote wrap the field.
        	Write(o.ToString("#0.########"));
        }
	    
        public virtual void Write(int o)
        {
        	Write(o.ToString());
        }
        
	    public virtual void Write(object o)
	    {
	        Write(Convert.ToString(o));
	    }
	    
	    public virtual void Write(string s)
	    {
	    	if (!isNewRow)
	    	{
	    		innerWriter.Write(",");
	    	}
	    	else
	    	{
	    		isNewRow = false;
	    	}
	        // delimit?
	        string delimitedString = Quote(s);
	        innerWriter.Write(delimitedString);
	    }
	    
        /// <summary>
        /// Null and empty values become a pair of quotes. A value that contains a comma, quote or
        /// line break, or that starts or ends with whitespace, is wrapped in quotes with its inner
        /// quotes doubled, so a"b becomes "a""b".
        /// </summary>
        private string Quote(string s)
	    {
	    	if (string.IsNullOrEmpty(s))
	    	{
	    		return "\"\"";
	    	}
	        bool needsQuotes = 
	            s.IndexOf(',') >= 0 ||
	            s.IndexOf('"') >= 0 ||
	            s.IndexOf('\n') >= 0 ||
	            s.IndexOf('\r') >= 0 ||
	            char.IsWhiteSpace(s[0]) ||
	            char.IsWhiteSpace(s[s.Length - 1]);
	            
	        if (needsQuotes)
	        {
	            return String.Format("\"{0}\"", s.Replace("\"", "\"\""));
	        }
	        else
	        {
	            return s;
	        }
	    }
	    
	    public virtual void Dispose()
	    {
    	    if (ownsInnerWriter)
    	    {
	            innerWriter.Dispose();
            }
	    }
	}
}
