/*
 * Builds C# source text line by line on top of a LanguageFormatter, which owns the indentation and
 * writes the braces. Each Start method writes a header line and opens a brace one level deeper,
 * and the matching End method closes it. StartElse, StartCatch and StartFinally first close the
 * current block, then write their keyword and open the next one. Calls must therefore nest in
 * order, and ToString closes any block still open in the text it returns. All names and values are
 * written as given, with no escaping or checks.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;
using System.Reflection;
using System.Collections.Generic;

#pragma warning disable 1591
#pragma warning disable 0612


namespace Brareza.Database.DataAccessLayer
{
	public class CSCodeGenenrator
	{
		/// <summary>
		/// Shared writer that every method appends to, so the output order is exactly the call
		/// order.
		/// </summary>
		private LanguageFormatter m_output;

		public CSCodeGenenrator(string indentString)
		{
			m_output = new LanguageFormatter(indentString);
		}

		public void AddImports(params string[] imports)
		{
			foreach(string import in imports)
			{
				m_output.Add("using " + import + ";");
			}

			m_output.Add();
		}

		/// <summary>
		/// Arguments are joined with commas and no spaces, so ("ColumnNumber", "0") gives
		/// [ColumnNumber(0)]; a null or empty list gives the bare [Name].
		/// </summary>
		public void DeclareAttribute(string attribName, params string[] paramList)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[" + attribName);

			if (paramList != null && paramList.Length > 0)
			{
				sb.Append("(");
				bool first = true;
				foreach(string param in paramList)
				{
					if (!first)
					{
						sb.Append(",");
					}
					sb.Append(param);
					first = false;
				}
				sb.Append(")");
			}

			sb.Append("]");
			m_output.Add(sb.ToString());
		}

		public void DeclareNamespace(string s)
		{
			// The namespace block stays open until an UnIndent, or ToString, closes it.
			m_output.Add("namespace " + s );
			m_output.Indent();
		}

		public void AddXmlComment(string summary, params string[] paramList)
		{
			this.m_output.Add("/// <summary>");
			this.m_output.Add("/// " + summary);
			this.m_output.Add("/// </summary>");
			// The list is read as name/description pairs, and a trailing unpaired item is skipped;
			// ("id", "Row id", "x") writes one param tag for id.
			for (int i = 0; i + 1 < paramList.Length; i += 2)
			{
				this.m_output.Add(String.Format("/// <param name=\"{0}\">{1}</param>", paramList[i], paramList[i + 1]));
			}
		}

		/// <summary>
		/// EndClass and EndMethod both close only the innermost brace, so they must be called in
		/// the reverse order of the Start calls.
		/// </summary>
		public void EndClass()
		{
			m_output.UnIndent();
		}

		public void EndMethod()
		{
			m_output.UnIndent();
		}

		public void NewLine()
		{
			this.m_output.Add();
		}

		public void DeclareMember(string type, string name, MemberAttributes attribs)
		{
			StringBuilder declareClass = new StringBuilder();

			// Only the Public flag produces a modifier; any other access leaves none, which C#
			// reads as private for a member.
			if ((attribs & MemberAttributes.Public) == MemberAttributes.Public)
			{
				declareClass.Append("public ");
			}

			declareClass.Append(type + " " + name + ";");
			m_output.Add(declareClass.ToString());
		}

		public void ThrowException(string exceptionType, string exceptionMessage)
		{
			// The message is placed between quotes as given, so it must not contain an unescaped
			// quote or backslash.
			m_output.Add("throw new " + exceptionType + " ( \"" + exceptionMessage + "\");");
		}


		public void StartClass(string name, MemberAttributes attribs)
		{
			StringBuilder declareClass = new StringBuilder();

			if ((attribs & MemberAttributes.Public) == MemberAttributes.Public)
			{
				declareClass.Append("public ");
			}

			if ((attribs & MemberAttributes.Abstract) == MemberAttributes.Abstract)
			{
				declareClass.Append("abstract ");
			}

			if ((attribs & MemberAttributes.Private) == MemberAttributes.Private)
			{
				declareClass.Append("private ");
			}

			declareClass.Append("class " + name);
			m_output.Add(declareClass.ToString());
			m_output.Indent();
		}

		/// <summary>
		/// Wraps each reflected parameter in a Parameter so that both overloads share one writer.
		/// </summary>
		public void StartMethod(string name, string returnType, ParameterInfo[] paramList, MemberAttributes attribs)
		{
			List<Parameter> parameters = new List<Parameter>();

			foreach(ParameterInfo pi in paramList)
			{
				parameters.Add(new Parameter(pi));
			}

			StartMethod(name, returnType, parameters, attribs);
		}

        internal void StartMethod(string name, string returnType, List<Parameter> paramList, MemberAttributes attribs)
		{
			bool isAbstract = false;
			StringBuilder methodStr = new StringBuilder();

			if ((attribs & MemberAttributes.Public) == MemberAttributes.Public)
			{
				methodStr.Append("public ");

			}

			if ((attribs & MemberAttributes.Private) == MemberAttributes.Private)
			{
				methodStr.Append("private ");
			}

			// In MemberAttributes, Abstract, Static and Override are values inside ScopeMask, not
			// separate bits, so abstract is tested after masking. For example, Public|Static masks
			// to Static rather than Abstract, and the method gets a body.
			if ((attribs & MemberAttributes.ScopeMask) == MemberAttributes.Abstract)
			{
				methodStr.Append("abstract ");
				isAbstract = true;
			}

			if ((attribs & MemberAttributes.Static) == MemberAttributes.Static)
			{
				methodStr.Append("static ");
			}

			if ((attribs & MemberAttributes.Override) == MemberAttributes.Override)
			{
				methodStr.Append("override ");
			}

			methodStr.Append(returnType + " ");
			methodStr.Append(name + "(" );
			bool first = true;
			foreach(Parameter p in paramList)
			{
				if (!first)
				{
					methodStr.Append(", ");
				}

				// When a parameter is both output and by-reference, out is written and ref is not.
				if (p.IsOutput)
				{
					methodStr.Append("out ");
				}
                else if (p.IsByRef)
                {
                    methodStr.Append("ref ");
                }

				methodStr.Append(p.TypeName);
				methodStr.Append(" " + p.Name);

				first = false;
			}
			methodStr.Append(")");

			// An abstract method ends with a semicolon and opens no block, so no EndMethod call
			// should follow it.
			if (isAbstract)
			{
				methodStr.Append(";");
			}

			m_output.Add(methodStr.ToString());
			
			if (!isAbstract)
			{
				m_output.Indent();
			}
		}
			
		public void StartForEach(string condition)
		{
			m_output.Add("foreach (" + condition + ")");
			m_output.Indent();
		}
		
		public void EndForEach()
		{
			m_output.UnIndent();
		}
		
		public void StartAnonymousDelegate(string variableDecl, string delegateArgsDecl)
		{
			// EndAnonymousDelegate adds a lone semicolon line after the closing brace, which ends
			// the assignment statement.
			m_output.Add(variableDecl + " = delegate(" + delegateArgsDecl + ")");
			m_output.Indent();
		}

		public void EndAnonymousDelegate()
		{
			m_output.UnIndent();
			m_output.Add(";");
		}
		
		public void StartWhile(string condition)
		{
			m_output.Add("while (" + condition + ")");
			m_output.Indent();
		}

		public void StartTry()
		{
			m_output.Add("try");
			m_output.Indent();
		}

		public void StartCatch(string exception)
		{
			// This closes the try block first, so StartCatch must directly follow the try body or
			// another catch body.
			m_output.UnIndent();
			m_output.Add("catch (" + exception + ")");
			m_output.Indent();
		}

		public void StartFinally()
		{
			m_output.UnIndent();
			m_output.Add("finally");
			m_output.Indent();
		}

		public void EndTry()
		{
			m_output.UnIndent();
		}
		
		public void EmitBreak()
		{
			m_output.Add("break;");
		}

		public void EndWhile()
		{
			m_output.UnIndent();
		}
		
		public void StartUsing(string statement)
		{
			m_output.Add("using (" + statement + ")");
			m_output.Indent();
		}

		public void EndUsing()
		{
			m_output.UnIndent();
		}

		public void StartIf(string conditional)
		{
			m_output.Add("if (" + conditional + ")");
			m_output.Indent();
		}

		public void StartElse()
		{
			m_output.UnIndent();
			m_output.Add("else");
			m_output.Indent();
		}

		public void EndIf()
		{
			m_output.UnIndent();
		}

		public void CallReturn(string returnVal)
		{
			m_output.Add("return " + returnVal + ";");
		}

		public void CallMethod(string methodName, string methodParameters)
		{
			StringBuilder methodCall = new StringBuilder();
			methodCall.Append(methodName);
			methodCall.Append("(");
			methodCall.Append(methodParameters);
			methodCall.Append(");");

			m_output.Add(methodCall.ToString());
		}

		public void CallMethod(string methodName)
		{
			// Passes empty pre and post strings and no arguments, producing for example
			// cmd.ExecuteNonQuery();
			CallMethod(methodName, "", "");
		}

		/// <summary>
		/// preString goes before the name and postString after the closing parenthesis, so one line
		/// can declare a result or chain onto the call. With pre "IDbCommand cmd = " and argument
		/// "\"P\"", this writes IDbCommand cmd = ctx.CreateCommand("P");
		/// </summary>
		public void CallMethod(string methodName, string preString, string postString, params string[] paramList)
		{
			StringBuilder methodCall = new StringBuilder();
			methodCall.Append(preString);
			methodCall.Append(methodName);
			methodCall.Append("(");
			bool first = true;
			foreach(string param in paramList)
			{
				if (!first)
				{
					methodCall.Append(", ");
				}

				methodCall.Append(param);

				first = false;
			}

			methodCall.Append(")" + postString + ";");
			m_output.Add(methodCall.ToString());
		}

		public void AssignVar(string var, string value)
		{
			m_output.Add( var + " = " + value + ";");
		}

		public void AssignWithCast(string var, string type, string value)
		{
			// The value is parenthesised so that the cast applies to the whole expression, as in x
			// = (int)(a + b);
			m_output.Add(var + " = (" + type + ")(" + value + ");");
		}

		public void OutputLine(string line)
		{
			m_output.Add(line);
		}

		public void AssignStringVar(string var, string value)
		{
			// The value goes between quotes without escaping, so it must already be valid inside a
			// C# string literal.
			m_output.Add( var + " = \"" + value + "\";");
		}

		public void DeclareVar(string type, string var)
		{
			m_output.Add(type + " " + var + ";");
		}

		/// <summary>
		/// Returns the text with any open blocks closed, while the generator itself stays open for
		/// further calls.
		/// </summary>
		public override string ToString()
		{
			return m_output.ToString();
		}

		public void Break()
		{
			m_output.Add("break;");
		}

		public void Continue()
		{
			m_output.Add("continue;");
		}
		
		public void Throw()
		{
			m_output.Add("throw;");
		}
	}
}

#pragma warning restore 612
#pragma warning restore 1591
