using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.Tokens
{
	/// <summary>
	/// This class can do parsing for the simple token.
	/// </summary>
    [Guid("2b9d75dc-a754-4d97-a573-2fa963ee88dd")]
    class FormatToken : SimpleToken
	{
        private const string LogCategory = "FormatToken";

		private static readonly char[] TokenSplitChars = {'{'};


        /// <summary>
        /// Get the text for each of the {x} in the name.
        /// </summary>
        /// <param name="tokenText"></param>
        /// <returns></returns>
	    protected Dictionary<int, string> GetTokenNameComponents(string tokenText)
	    {
            using (CodeProfiler prof = CodeProfiler.StartProfiling(LogCategory, "GetTokenNameComponents"))
            {
                if (prof != null)
                    CodeProfiler.Attach(prof, "token", tokenText);

                var retVal = new Dictionary<int, string>();

                // Splitting on '{' leaves the fixed text before the first placeholder in element
                // 0. Each later element starts with a placeholder index and may carry the literal
                // text that follows its '}'.
                string[] numberSplit = m_baseTokenName.Split(TokenSplitChars);

                //this is a list of the "name" {2}s that identify the unique "type" strings between the numbered names
                var typeSplit = new List<string>();
                //this is a list of the integers that define the indexes into the format string
                var integerSplit = new List<int>();
                //put the name at the front of the type split, just to simplify iterating later
                typeSplit.Add(numberSplit[0]);
                //start a 1 to skip the named portion at the beginning
                for (int value1 = 1; value1 < numberSplit.Length; value1++)
                {
                    string temp = numberSplit[value1];
                    int closingBraceLocation = temp.IndexOf('}');
                    if (closingBraceLocation == -1)
                        throw new Exception("A format specifier in the token name had an opening '{' with no closing '}'");
                    // The digits before '}' are the format index. Convert.ToInt32 throws on
                    // non-numeric text such as "{x}".
                    integerSplit.Add(Convert.ToInt32(temp.Substring(0, closingBraceLocation)));
                    ++closingBraceLocation; //to skip the }
                    // Literal text is recorded only when something follows the '}'. Two adjacent
                    // placeholders such as "{0}{1}" therefore add no entry here, leaving typeSplit
                    // shorter than integerSplit.
                    if (closingBraceLocation < temp.Length) //there is more text left
                        typeSplit.Add(temp.Substring(closingBraceLocation));
                }

                //Now we know the "type" strings, find them in the token
                int textFindPosition = 0; //where the next search for text starts
                // This walks the placeholders in name order. typeSplit[i] is the literal text
                // expected just before placeholder i.
                for (int value1 = 0; value1 <= integerSplit.Count - 1; value1++)
                {
                    //find the type string where it should be
                    textFindPosition = tokenText.IndexOf(typeSplit[value1], textFindPosition,
                                                                StringComparison.Ordinal);
                    if (textFindPosition == -1)
                        throw new
                            Exception(
                                "The token text \"" + tokenText +
                                "\" doesn't appear to be a match for token \"" +
                                m_baseTokenName + "\"");
                    // The search moves past the matched literal, so the next search starts after
                    // it and the literals must appear in the same order in the token text.
                    textFindPosition = textFindPosition + typeSplit[value1].Length; //to skip the type text
                    string retValue;
                    // Every placeholder except one with no following literal is ended by the next
                    // literal. For example, name "A{0}-{1}" with text "Ax-y" gives {0:"x", 1:"y"}.
                    if (value1 < typeSplit.Count - 1)
                    {
                        //look for the end of the text
                        int nextIndex = tokenText.IndexOf(typeSplit[value1 + 1], textFindPosition,
                                                          StringComparison.Ordinal);
                        if (-1 == nextIndex)
                            throw new
                                Exception(
                                    "The token text \"" + tokenText +
                                    "\" doesn't appear to be a match for token \"" +
                                    m_baseTokenName + "\"");
                        // The value is taken up to the first following occurrence of the next
                        // literal. A value that itself contains that literal is cut short there.
                        retValue = tokenText.Substring(textFindPosition, nextIndex - textFindPosition);
                    }
                    else {
                        //last one, just take the rest of the text
                        retValue = tokenText.Substring(textFindPosition);
                    }
                    //save the value
                    retVal.Add(integerSplit[value1], retValue);
                }

                if (prof != null)
                    CodeProfiler.AttachCountOf(prof, "retVal", retVal);
                return retVal;
            }
	    }

		/// <summary>
		/// Fill the format statement with the values found in the token text.
		/// </summary>
		/// <param name="tokenText">Text form of the token.</param>
		/// <returns></returns>
		public override string Parse(string tokenText)
		{
            // Each index found becomes one slot in the argument array.
            Dictionary<int, string> valueDictionary = GetTokenNameComponents(tokenText);

		    // The array is sized by the number of placeholders. Indexes must therefore run 0..n-1
		    // with no gaps, or the check below throws.
		    object[] fullArray = new object[valueDictionary.Count];
            foreach (int index in valueDictionary.Keys)
            {
                if (index >= fullArray.Length)
                    throw new Exception("A format specifier in the token name had an index greater than the total number of format specifiers");   
                fullArray[index] = valueDictionary[index].Replace("'", "''");
            }
		    // The statement's own {n} slots receive the captured text. A slot that was never
		    // filled stays null, and string.Format renders null as an empty string.
		    return string.Format(m_sqlStatement, fullArray);
		}
    }
}
