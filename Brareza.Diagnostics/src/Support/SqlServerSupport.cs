namespace Brareza.Diagnostics.Support {
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using System.Globalization;
	using System.Text;

	/// <summary>
	/// Provides helper methods to support processing of SQL Server data.
	/// </summary>
	public sealed class SqlServerSupport {
		/// <summary>
		/// Only static members are used, so instances are never needed.
		/// </summary>
		private SqlServerSupport() {
		}
		/// <summary>
		/// Combines a variable number of <see cref="SqlCommand"/> objects into a single batch string for analysis.
		/// </summary>
		/// <param name="commands">The commands to combine.</param>
		/// <returns>A string that combines all of the provided commands into a single string.</returns>
		public static string CombineCommands(params SqlCommand[] commands) {
			// The cast selects the ICollection overload; without it the call would bind back to
			// this params overload and recurse.
			return CombineCommands((ICollection) commands);
		}
		/// <summary>
		/// Combines a collection of <see cref="SqlCommand"/> objects into a single batch string for analysis.
		/// </summary>
		/// <param name="commands">The commands to combine.</param>
		/// <returns>A string that combines all of the provided commands into a single string.</returns>
		public static string CombineCommands(ICollection commands) {
			StringBuilder accumulator = new StringBuilder();

			// Each element is cast to SqlCommand, so any other element type throws
			// InvalidCastException here.
			foreach (SqlCommand command in commands) {
                accumulator.Append(GetCommandText(command));
				// Every command, including the last, is followed by a semicolon, so commands A and
				// B give "A;B;". An empty collection gives an empty string.
				accumulator.Append(";");
			}

			return accumulator.ToString();
		}
		/// <summary>
		/// <para>
		/// Escapes a string so that it may be included within a SQL string constant by doubling
		/// each single quote.  The result is not enclosed in quotes.
		/// </para>
		/// </summary>
		/// <param name="s">The unescaped string.</param>
		/// <returns>The escaped string.</returns>
		public static string EscapeString(string s) {
			StringBuilder builder = new StringBuilder();
			// s must not be null, since AppendEscapedString reads its Length.
			AppendEscapedString(builder, s);
			return builder.ToString();
		}
		/// <summary>
		/// Gets a pseudo SQL representation of the command text including insertion of parameter values.
		/// Does not include connection string data or other unrelated information.
		/// </summary>
		/// <returns>The command text</returns>
		public static string GetCommandText(SqlCommand command) {
            // Any failure below, including the NotSupportedException for TableDirect, reaches the
            // caller as a generic Exception with the original as its inner exception.
            try {
                string result;

                switch (command.CommandType) {
                    case CommandType.StoredProcedure:
                        result = CreateExecuteProcedure(command);
                        break;
                    case CommandType.TableDirect:
                        throw new NotSupportedException();
                    case CommandType.Text:
                        result = SubstituteParameters(command);
                        break;
                    default:
                        // Only reached for values outside the three defined CommandType members;
                        // the text is trimmed but not substituted.
                        result = command.CommandText.Trim();
                        break;
                }

                return result;
            } catch (Exception ex) {
                throw new Exception("Failed to format command text.", ex);
            }
		}
		/// <summary>
		/// Appends the type declaration for a SqlParameter.
		/// </summary>
		/// <param name="builder">The StrignBuilder.</param>
		/// <param name="parameter">The parameter.</param>
		private static void AppendParameterDataType(StringBuilder builder, SqlParameter parameter) {
			// Types not listed here append nothing, so the declaration has no type after AS.
			switch (parameter.SqlDbType) {
				case SqlDbType.Binary:
					builder.Append("binary(");
					// Size is written as set on the parameter, so NVarChar with Size 50 gives
					// "nvarchar(50)".
					builder.Append(parameter.Size);
					builder.Append(")");
					break;
				case SqlDbType.Image:
					builder.Append("image");
					break;
				case SqlDbType.Timestamp:
					builder.Append("timestamp");
					break;
				case SqlDbType.VarBinary:
					builder.Append("varbinary(");
					builder.Append(parameter.Size);
					builder.Append(")");
					break;
				case SqlDbType.Bit:
					builder.Append("bit");
					break;
                case SqlDbType.Char:
                    builder.Append("char(");
                    builder.Append(parameter.Size);
                    builder.Append(")");
                    break;
				case SqlDbType.NChar:
					builder.Append("nchar(");
					builder.Append(parameter.Size);
					builder.Append(")");
					break;
				case SqlDbType.NText:
					builder.Append("ntext");
					break;
				case SqlDbType.NVarChar:
					builder.Append("nvarchar(");
					builder.Append(parameter.Size);
					builder.Append(")");
					break;
				case SqlDbType.Text:
					builder.Append("text");
					break;
				case SqlDbType.VarChar:
					builder.Append("varchar(");
					builder.Append(parameter.Size);
					builder.Append(")");
					break;
				case SqlDbType.DateTime:
					builder.Append("datetime");
					break;
				case SqlDbType.SmallDateTime:
					builder.Append("smalldatetime");
					break;
				case SqlDbType.UniqueIdentifier:
					builder.Append("uniqueidentifier");
					break;
				case SqlDbType.Decimal:
					builder.Append("decimal(");
					// Precision 18 and Scale 2 give "decimal(18,2)".
					builder.Append(parameter.Precision);
					builder.Append(",");
					builder.Append(parameter.Scale);
					builder.Append(")");
					break;
				case SqlDbType.Float:
					builder.Append("float");
					break;
				case SqlDbType.Int:
					builder.Append("int");
					break;
				case SqlDbType.Money:
					builder.Append("money");
					break;
				case SqlDbType.SmallMoney:
					builder.Append("smallmoney");
					break;
				case SqlDbType.Real:
					builder.Append("real");
					break;
				case SqlDbType.SmallInt:
					builder.Append("smallint");
					break;
				case SqlDbType.TinyInt:
					builder.Append("tinyint");
					break;
				case SqlDbType.BigInt:
					builder.Append("bigint");
					break;
				case SqlDbType.Variant:
					builder.Append("sql_variant");
					break;
			}
		}
		/// <summary>
		/// Creates the pseudo SQL used to execute a procedure.
		/// </summary>
		/// <param name="command">The SqlCommand in which to substitute the parameters.</param>
		/// <returns>The pseudo SQL used to execute the procedure.</returns>
		private static string CreateExecuteProcedure(SqlCommand command) {
			// Two passes: the first declares variables for output and return parameters, and the
			// second builds the EXECUTE line that refers to them.
			StringBuilder builder = new StringBuilder();
			string returnValueName = null;
			int parametersCount = command.Parameters.Count;

			for (int i = 0; i < parametersCount; i++) {
				SqlParameter parameter = command.Parameters[i];

				if (parameter.Direction == ParameterDirection.InputOutput
					|| parameter.Direction == ParameterDirection.Output) {
					// Output variables take an "__auto" suffix, so @Total is declared as
					// @Total__auto and later passed as "@Total=@Total__auto OUTPUT".
					builder.Append("DECLARE ");
					builder.Append(parameter.ParameterName);
					builder.Append("__auto AS ");
					AppendParameterDataType(builder, parameter);
					builder.Append(";");
					builder.Append(Environment.NewLine);

					if (parameter.Direction == ParameterDirection.InputOutput) {
						builder.Append("SET ");
						builder.Append(parameter.ParameterName);
						builder.Append("__auto");
						builder.Append("=");
						AppendEscapedValue(builder, parameter);
						builder.Append(";");
						builder.Append(Environment.NewLine);
					}
				} else if (parameter.Direction == ParameterDirection.ReturnValue) {
					// The return value keeps its own name, because it is captured as "EXECUTE
					// @name=procedure".
					builder.Append("DECLARE ");
					builder.Append(parameter.ParameterName);
					builder.Append(" AS ");
					AppendParameterDataType(builder, parameter);
					builder.Append(";");
					builder.Append(Environment.NewLine);
					// If several ReturnValue parameters exist, only the last one is captured.
					returnValueName = parameter.ParameterName;
				}
			}

			builder.Append("EXECUTE ");

			if (returnValueName != null) {
				// With return parameter @rv and input @a set to 1, the result is "EXECUTE @rv=Proc
				// @a=1".
				builder.Append(returnValueName);
				builder.Append("=");
			}

			builder.Append(command.CommandText);

			if (parametersCount > 0) {
				builder.Append(" ");

                for (int i = 0; i < parametersCount; i++) {
                    SqlParameter parameter = command.Parameters[i];

                    // The return value was already placed before the procedure name, so it is left
                    // out of the argument list.
                    if (parameter.Direction != ParameterDirection.ReturnValue) {
                        builder.Append(parameter.ParameterName);
                        builder.Append("=");

                        if (parameter.Direction == ParameterDirection.Output
                            || parameter.Direction == ParameterDirection.InputOutput) {
                            builder.Append(parameter.ParameterName);
                            builder.Append("__auto");
                            builder.Append(" OUTPUT");
                        } else {
                            AppendEscapedValue(builder, parameter);
                        }

                        if (HasLaterArgument(command, i)) {
                            builder.Append(", ");
                        }
                    }
                }
			}

			return builder.ToString();
		}
		/// <summary>
		/// Determines whether a parameter after the given index appears in the argument list.
		/// </summary>
		/// <param name="command">The SqlCommand.</param>
		/// <param name="index">The index of the current parameter.</param>
		/// <returns>True if a later parameter is not a return value.</returns>
		private static bool HasLaterArgument(SqlCommand command, int index) {
			for (int j = index + 1; j < command.Parameters.Count; j++) {
				if (command.Parameters[j].Direction != ParameterDirection.ReturnValue) {
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Substitutes parameter values for instances of the parameters in the text.
		/// </summary>
		/// <param name="command">The SqlCommand in which to substitute the parameters.</param>
		/// <returns>A string with the command text with the parameter values.</returns>
		private static string SubstituteParameters(SqlCommand command) {
			// Single pass: quoted literals are copied as they are, @names that match a parameter
			// are replaced by their values, and whitespace runs outside literals collapse to one
			// space.
			StringBuilder builder = new StringBuilder();
			StringBuilder constant = new StringBuilder();
			bool inConstant = false;
			int lastWhitespaceIndex = -1;
			string text = command.CommandText;
			int i = 0;
			int textLength = text.Length;

			while (i < textLength) {
				char c = text[i++];

				// Literals are checked first, so an @ inside quotes is never substituted.
				if (inConstant) {
					if (c == '\'') {
						if (i < textLength
							&& text[i] == '\'') {
							// A doubled quote inside a literal is an escaped quote. Both
							// characters are copied and the literal stays open; a lone quote
							// closes it.
							i++;
							builder.Append(c);
						} else {
							inConstant = false;
						}
					}

					builder.Append(c);
				}	else if (c == '@') {
					constant.Length = 0;
					constant.Append('@');

					// The character that ends the name is not consumed. In "@id)" the name is
					// "@id", and ")" is handled on the next pass.
					for (; i < textLength; i++) {
						c = text[i];

						if (c != '_'
							&& c != '@'
							&& c != '$'
							&& c != '#'
							&& !Char.IsLetterOrDigit(c)) {
							break;
						}

						constant.Append(c);
					}

					string name = constant.ToString();

					// Names with no matching parameter, such as @@ROWCOUNT or a declared local,
					// are copied unchanged.
					if (command.Parameters.Contains(name)) {
						SqlParameter parameter = command.Parameters[constant.ToString()];
						AppendEscapedValue(builder, parameter);
					} else {
						builder.Append(name);
					}
				} else if (c == '\'') {
					builder.Append(c);
					inConstant = true;
				} else if (Char.IsWhiteSpace(c)) {
					// i - 1 is the current index, so i - 2 is the previous one. Only the first
					// character of a run emits a space, so "a \r\n b" becomes "a b".
					if (lastWhitespaceIndex != i - 2) {
						builder.Append(' ');
					}

					lastWhitespaceIndex = i - 1;
				} else {
					builder.Append(c);
				}
			}

			return builder.ToString();
		}
		/// <summary>
		/// Append's an escaped string suitable for use in a SQL statement.
		/// </summary>
		/// <param name="builder">The StringBuilder.</param>
		/// <param name="s">The string.</param>
		private static void AppendEscapedString(StringBuilder builder, string s) {
			// Each single quote is doubled, so O'Brien becomes O''Brien. s must not be null.
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];

				if (c == '\'') {
					builder.Append(c);
				}

				builder.Append(c);
			}
		}
		/// <summary>
		/// Appends an escaped string that represents the value suitable for use
		/// in a SQL statement.  Uses the data type of the parameter to determine
		/// how to serialize the value.
		/// </summary>
		/// <param name="builder">The StringBuilder.</param>
		/// <param name="parameter">The parameter.</param>
		private static void AppendEscapedValue(StringBuilder builder, SqlParameter parameter) {
			// Handle NULL types first.
			if (parameter.Value == null || Convert.IsDBNull(parameter.Value)) {
				// Null and DBNull are handled before the type switch, so the conversions below
				// never see them.
				builder.Append("NULL");
			} else {
				// Handle the rest.
				switch (parameter.SqlDbType) {
					// Types not listed below append nothing, leaving an empty value in the output.
					case SqlDbType.Variant:
						throw new NotSupportedException("Variant type is not supported.");
					case SqlDbType.Binary: 
					case SqlDbType.Image: 
					case SqlDbType.Timestamp: 
					case SqlDbType.VarBinary: {
						// A value that is not a byte array becomes the marker "<error>" instead of
						// throwing.
						byte[] value = parameter.Value as byte[];

						if (value == null) {
							builder.Append("<error>");
						} else {
							// Bytes 0x0A and 0xFF give 0x0AFF. An empty array appends nothing at
							// all.
							if (value.Length > 0) {
								builder.Append("0x");

								for (int i = 0; i < value.Length; i++) {
									builder.Append(value[i].ToString("X2"));
								}
							}
						}

						break;
					}
					case SqlDbType.Bit:
                        try {
                            // True gives 1 and false gives 0. A value that cannot be converted
                            // throws, and the exception is wrapped.
                            builder.Append(Convert.ToBoolean(parameter.Value) ? "1" : "0");
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					case SqlDbType.NChar:
					case SqlDbType.NText:
					case SqlDbType.NVarChar: {
                        try {
                            string value = Convert.ToString(parameter.Value);
                            // The N prefix marks a Unicode literal for nchar, nvarchar and ntext;
                            // char, varchar and text use plain quotes.
                            builder.Append("N'");
                            AppendEscapedString(builder, value);
                            builder.Append("'");
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					}
					case SqlDbType.Char:
					case SqlDbType.Text:
					case SqlDbType.VarChar: {
                        try {
                            string value = Convert.ToString(parameter.Value);
                            builder.Append("'");
                            AppendEscapedString(builder, value);
                            builder.Append("'");
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					}
					case SqlDbType.DateTime:
					case SqlDbType.SmallDateTime: {
                        try {
                            DateTime value;

                            // SqlDateTime is unwrapped first, because Convert.ToDateTime cannot
                            // convert it directly.
                            if (parameter.Value is SqlDateTime) {
                                value = ((SqlDateTime) parameter.Value).Value;
                            } else {
                                value = Convert.ToDateTime(parameter.Value);
                            }

                            builder.Append("'");
                            // The format keeps three fractional digits, so milliseconds are
                            // preserved.
                            AppendEscapedString(builder, value.ToString(@"yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                            builder.Append("'");
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					}
					case SqlDbType.UniqueIdentifier: {
                        try {
                            // This is an unboxing cast, so the value must be a Guid; a GUID held
                            // as a string throws here.
                            Guid value = (Guid) parameter.Value;
                            builder.Append("'");
                            builder.Append(value.ToString());
                            builder.Append("'");
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					}
					case SqlDbType.Decimal:
					case SqlDbType.Float:
					case SqlDbType.Int:
					case SqlDbType.Money:
					case SqlDbType.Real:
					case SqlDbType.SmallInt:
					case SqlDbType.SmallMoney:
					case SqlDbType.TinyInt:
					case SqlDbType.BigInt: {
                        try {
                            // Numeric values are inlined without quotes.
                            AppendEscapedString(builder, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
                        } catch (Exception ex) {
                            throw new Exception("Failed to format command text.", ex);
                        }

						break;
					}
				}
			}
		}
	}
}
