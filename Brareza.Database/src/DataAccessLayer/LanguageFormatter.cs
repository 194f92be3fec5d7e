/*
 * Accumulates indented lines of code. Indent and UnIndent write the braces themselves and move the
 * level, and each later line is prefixed with that many indent strings.
 */
using System.Text;

namespace Brareza.Database.DataAccessLayer
{
	public class LanguageFormatter
	{
		StringBuilder m_sb = new StringBuilder();
		int m_indentLevel = 0;
		string m_indentString;

		public LanguageFormatter(string indentString)
		{
			m_indentString = indentString;
		}

		public void Add()
		{
			Add("");
		}

		public void Add(string s)
		{
			IndentToCurrentLevel();
			m_sb.AppendLine(s);
		}

		void IndentToCurrentLevel()
		{
			for(int i=0; i<m_indentLevel; i++)
			{
				m_sb.Append(m_indentString);
			}
		}

		public void Indent()
		{
			IndentToCurrentLevel();
			m_sb.AppendLine("{");
			m_indentLevel ++;
		}

		public void UnIndent()
		{
			m_indentLevel--;
			IndentToCurrentLevel();
			m_sb.AppendLine("}");
		}

		/// <summary>
		/// Appends one closing brace per open level to complete the text, then restores a copy of
		/// the buffer taken before that and the saved level. At level 2, the result ends with two
		/// braces and the state is unchanged.
		/// </summary>
		public override string ToString()
		{
			StringBuilder newSb = new StringBuilder();
			newSb.Append(m_sb.ToString());

			int saveIndent = m_indentLevel;

			for(int i = 0; i<saveIndent; i++)
			{
				UnIndent();
			}

			m_indentLevel = saveIndent;

			string returnText = m_sb.ToString();
			m_sb = newSb;
			return returnText;
		}
	}
}
