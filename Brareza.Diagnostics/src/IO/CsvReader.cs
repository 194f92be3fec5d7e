/*
 * Splits character-by-character text from a wrapped TextReader into rows of string fields, in the
 * manner of comma-separated values. Each ReadRow call consumes exactly one row, using a small
 * state machine to handle quoted fields, doubled quotes, CR/LF endings and whitespace. Calls are
 * sequential and share only the reader's position. Dispose releases the wrapped reader only when
 * ownership was given to this object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brareza.Diagnostics.IO
{
	public class CsvReader : IDisposable
	{
	    private TextReader innerReader;
        private bool ownsInnerReader;
        
		/// <summary>
		/// Takes ownership, so Dispose will also dispose the given reader.
		/// </summary>
		public CsvReader(TextReader innerReader) : this(innerReader, true)
		{
		}
		
		public CsvReader(TextReader innerReader, bool ownsInnerReader)
		{
        	this.innerReader = innerReader;
            this.ownsInnerReader = ownsInnerReader;
		}
		
	    protected TextReader InnerReader
	    {
	        get {return innerReader;}
	    }
	    
	    protected bool OwnsInnerReader
	    {
	        get {return ownsInnerReader;}
	    }
	    
	    /// <summary>
	    /// Returns null only when end of input comes before any field content, so blank or
	    /// whitespace-only lines are skipped rather than returned as empty rows. For example, the
	    /// line a , "x""y" z, followed by a newline yields three fields: a, x"y and an empty
	    /// string.
	    /// </summary>
	    public virtual string[] ReadRow()
	    {
	        // 0 is before a field, 1 inside quotes, 2 inside an unquoted field, 3 discarding text
	        // after a closing quote, 4 just after a carriage return, 5 just after a quote inside
	        // quotes.
	        int state = 0;
	        List<string> row = new List<string>();
	        StringBuilder temp = new StringBuilder();
	        bool finished = false;

	        while (!finished)
	        {
	            int ch = innerReader.Read();
	            if (ch == -1)
	            {
	                if (row.Count == 0 && temp.Length == 0)
	                {
	                    // EOF on first try
	                    return null;
	                }
	                // normal EOF
	                break;
	            }
	            char c = (char) ch;
	            
	            switch (state)
	            {
	                // Leading whitespace, including a newline before any field, is skipped here;
	                // that is what makes blank lines vanish.
	                case 0: // new row
	                    if (c == '"')
	                    {
	                        // field is quoted
	                        state = 1;
	                    }
	                    else if (c == ',' || (c == '\n' && row.Count > 0))
	                    {
	                        // empty field; after a trailing comma the newline ends the row
	                        row.Add("");
	                        finished = (c == '\n');
	                    }
	                    else if (!char.IsWhiteSpace(c))
	                    {
                            // normal
                            temp.Append(c);
	                        state = 2;
	                    }
	                    // else - skip
	                    break;
	                case 1: // quoted mode
	                    // A newline here is stored as data, so a quoted field can span several
	                    // lines.
	                    if (c == '"')
	                    {
	                        // might be end of string
	                        state = 5;
	                    }
	                    else
	                    {
	                        // store it normally
						    temp.Append(c);                    
	                    }
	                    break;
	                case 2: // normal mode
	                    // Unquoted fields lose trailing whitespace; leading whitespace was already
	                    // dropped in state 0.
	                    if (c == ',')
	                    {
	                        row.Add(temp.ToString().TrimEnd());
	                        temp.Length = 0;
	                        state = 0;
	                    }
	                    else if (c == '\n')
	                    {
	                        row.Add(temp.ToString().TrimEnd());
	                        temp.Length = 0;
	                        finished = true;
	                    }
	                    else if (c == '\r')
	                    {
	                        // The carriage return is held back until the next character shows
	                        // whether it starts a CRLF ending.
	                        state = 4;
	                    }
	                    else
	                    {
	                        temp.Append(c);
	                    }
	                    break;
	                case 3: // eating excess characters
	                    // The quoted field was already added in state 5, so ending the row here
	                    // adds nothing.
	                    if (c == '\n')
	                    {
	                        finished = true;
	                    }
	                    else if (c == ',')
	                    {
	                        state = 0;
	                    }
	                    // else - skip
	                    break;
	                case 4: // bogus char after \r
	                    if (c == '\n')
	                    {
	                        // as expected, add and reset state
	                        row.Add(temp.ToString().TrimEnd());
	                        temp.Length = 0;
	                        finished = true;
	                    }
	                    else
	                    {
	                        // not several \r's in a row are part of the data
	                        temp.Append('\r');
	                        // A lone carriage return is kept as data together with the character
	                        // that followed it.
	                        temp.Append(c);
	                        state = 2;
	                    }
	                    break;
	                case 5: // might be end of string
	                    if (c == '"')
	                    {
	                        // just a quoted quote "" inside quotes
	                        temp.Append('\"');
	                        state = 1;
	                    }
	                    else
	                    {
	                        // end of quoted string; the character after the quote may
	                        // already end the field or the row
	                        row.Add(temp.ToString());
	                        // Quoted content is added without trimming, so spaces inside the
	                        // quotes survive.
	                        temp.Length = 0;
	                        if (c == ',')
	                            state = 0;
	                        else if (c == '\n')
	                            finished = true;
	                        else
	                            state = 3;
	                    }
	                    break;
	            }
	        }

	        // Covers input ending without a newline: leftover text becomes the last field, and a
	        // trailing comma at end of input adds an empty field, so a,b, gives three fields.
	        if (temp.Length > 0 || (!finished && state == 0 && row.Count > 0))
	        {
                // add the last field, if needed
                row.Add(temp.ToString().Trim());
	            temp.Length = 0;
	        }
	            
	        // build the return value
	        return row.ToArray();
	    }
	    
	    private string Unquote(string s)
	    {
	        // strip quotes
	        if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\""))
	        {
	            return s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
	        }
	        else
	        {
	            return s;
	        }
	    }
	
	    /// <summary>
	    /// When the reader is not owned, the caller stays responsible for disposing it.
	    /// </summary>
	    public virtual void Dispose()
	    {
    	    if (ownsInnerReader)
    	    {
	            innerReader.Dispose();
            }
	    }
	}
}
