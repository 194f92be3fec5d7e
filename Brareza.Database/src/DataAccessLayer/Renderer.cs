/*
 * Turns an existing stored procedure into generated C#. One context reads the procedure's
 * parameters from syscolumns and its text from syscomments. A second, transactional context runs
 * the procedure with those parameters to read the first result set's column names and types, then
 * rolls the work back. One CSCodeGenenrator then writes an abstract data access class, adding a
 * DataSetRow class when columns were found, and another writes a static DBAccess method that sets
 * each parameter and runs the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.CodeDom;

#pragma warning disable 1591

namespace Brareza.Database.DataAccessLayer
{
	public static class Renderer
	{
		public static void RenderStoredProcAsCsharp(GetContextDelegate getContext, GetContextDelegate getContextWithTransaction,
			string procName, out string codeAbstract, out string code, out string proc)
		{
			// Parameters keep the row order that syscolumns returns, and both generated signatures
			// use that order.
			ParameterList paramList = new ParameterList();

			using (IDatabaseContext ctx = getContext())
			{
				// The reads below go by ordinal, so this select list's order must stay name,
				// xtype, length, isnullable, isoutparam; xtype is read as a byte and length as a
				// 16-bit integer.
				string cmdText = "select name, xtype, length, isnullable, isoutparam from syscolumns where id = object_id(@procName)";
				using (IDataReader reader = CreateProcNameCommand(ctx, cmdText, procName).ExecuteReader())
				{
					int outputFieldNdx;

					while (reader.Read())
					{
						// Serves only as a flag: -1 marks an input parameter and 1 an output
						// parameter.
						outputFieldNdx = -1;
                        if (reader.GetInt32(4) == 1)
                            outputFieldNdx = 1;

                        bool isNullable = false;
                        if (reader.GetInt32(3) == 1)
                            isNullable = true;

                        Parameter param = GetParam(reader.GetString(0), reader.GetByte(1), reader.GetInt16(2), isNullable, outputFieldNdx == 1);

						paramList.Add(param);
					}
				}

				// syscomments can split long procedure text across several rows, so the rows are
				// appended in colid order to rebuild the full text.
				cmdText = @"select text from syscomments 
where id = object_id(@procName) 
order by colid";

				StringBuilder sb = new StringBuilder();

				using (IDataReader reader = CreateProcNameCommand(ctx, cmdText, procName).ExecuteReader())
				{
					while (reader.Read())
					{
						sb.Append(reader.GetString(0));
					}
				}

				proc = sb.ToString();
			}

			// execute the stored proc to get data about proc return
			bool hasDataset = false;
			List<DatasetFieldInfo> recordsetFields = null;

			// Executing the procedure here exists only to discover its result shape; the Rollback
			// below undoes its changes, and it runs even after a failure because the catch
			// swallows the exception.
			using (IDatabaseContext ctx = getContextWithTransaction())
			{
				System.Data.IDbCommand cmd = ctx.CreateCommand(procName);
				cmd.CommandType = CommandType.StoredProcedure;

				#pragma warning disable 612
				foreach (Parameter p in paramList)
				{
					cmd.Parameters.Add(p.ToSqlParameter(true));
				}
				#pragma warning restore 612

				System.Data.SqlClient.SqlParameter outputParam =
								new System.Data.SqlClient.SqlParameter("Return_Value", System.DBNull.Value);
				outputParam.Direction = ParameterDirection.ReturnValue;

				try
				{

					using (IDataReader reader = cmd.ExecuteReader())
					{

						// Only the first result set is inspected, and a procedure that returns no
						// columns keeps hasDataset false and gets an int return type.
						if (reader.FieldCount > 0)
						{
							hasDataset = true;
							recordsetFields = new List<DatasetFieldInfo>();
							for (int i = 0; i < reader.FieldCount; i++)
							{
								string name = reader.GetName(i);
								// A blank column name, such as one from an unaliased expression,
								// becomes Field plus its ordinal; an unnamed third column becomes
								// Field2.
								if (name.Trim().Length == 0)
								{
									name = "Field" + i.ToString();
								}
								DatasetFieldInfo dfi = new DatasetFieldInfo(reader.GetFieldType(i), name);
								recordsetFields.Add(dfi);
							}
						}

						System.Diagnostics.Debug.WriteLine(outputParam.DbType.ToString());
					}

				}
				catch (Exception ex)
				{
					// When execution fails, generation still continues with whatever columns were
					// found before the failure.
					System.Diagnostics.Debug.WriteLine(ex.ToString());
				}

				ctx.Rollback();
			}

			CSCodeGenenrator cgAbstract = new CSCodeGenenrator("\t");

			// Each member gets a ColumnNumber equal to its reader ordinal, and its type is written
			// as the full CLR name, for example System.Int32.
			if (hasDataset)
			{
				cgAbstract.AddXmlComment("DataSetRow");
				cgAbstract.StartClass("DataSetRow", MemberAttributes.Public);
				int i = 0;

				foreach (DatasetFieldInfo fieldInfo in recordsetFields)
				{
					cgAbstract.AddXmlComment("Column Number");
					cgAbstract.DeclareAttribute("ColumnNumber", i.ToString());
					cgAbstract.DeclareMember(fieldInfo.Type.ToString(), fieldInfo.Name, MemberAttributes.Public);
					cgAbstract.NewLine();
					i++;
				}
				cgAbstract.EndClass();
			}



			cgAbstract.AddXmlComment("DataAccessLayer Class");
			// StartClass writes the name verbatim, so the base class clause can be passed as part
			// of it.
			cgAbstract.StartClass("SampleLayer : DataAccessLayer<SampleLayer>", MemberAttributes.Public | MemberAttributes.Abstract);

			string procReturnTypeString = "int";
			if (hasDataset)
			{
				procReturnTypeString = "TypedRecordset<DataSetRow>";
			}
			cgAbstract.AddXmlComment("Call " + procName + " Stored proc");
			// The method is abstract, so it has no body, and the EndClass that follows closes the
			// class.
			cgAbstract.StartMethod(procName, procReturnTypeString, paramList, MemberAttributes.Public | MemberAttributes.Abstract);
			cgAbstract.EndClass();

			codeAbstract = cgAbstract.ToString();

			CSCodeGenenrator cg = new CSCodeGenenrator("\t");
			cg.AddImports("System",
				"System.Collections.Generic",
				"System.Text",
				"System.Data",
				"System.Data.SqlClient",
				"System.Diagnostics",
				"Brareza.NS.ContextManagement"
				);

			cg.DeclareNamespace("Brareza.DBLayer");

			cg.AddXmlComment("DBAccess");
			cg.StartClass("DBAccess", MemberAttributes.Public);

			cg.AddXmlComment(procName);
            // Public|Static gives a static method with a body, and its return type is always int,
            // whether or not the procedure returns rows.
            cg.StartMethod(procName, "int", paramList, MemberAttributes.Public | MemberAttributes.Static);
			// The using, method, class and namespace blocks are left open here; cg.ToString closes
			// all of them.
			cg.StartUsing("DatabaseContext ctx = DatabaseContext.GetContext()");
			cg.CallMethod(
				"ctx.CreateCommand", "IDbCommand cmd = ", "",
				"\"" + procName + "\"");
			cg.AssignVar("cmd.CommandType", "CommandType.StoredProcedure");

			foreach (Parameter p in paramList)
			{
				string valuepart = ".Value = ";
				if (!p.IsTypeNullable)
				{
					valuepart = valuepart + "Helper.GetNullableDBField(" + p.Name + ")";
				}
				else
				{
					valuepart += p.Name;
				}


				// Writes a line shaped like ctx.AddParameter(cmd, "@id", DbType.Int32).Value =
				// ...; where the right-hand side depends on IsTypeNullable.
				cg.CallMethod("ctx.AddParameter", "", valuepart,
					"cmd",
					"\"@" + p.Name + "\"",
					"DbType." + Enum.GetName(typeof(DbType), p.DbType)
					);
			}

			if (hasDataset)
			{
				cg.CallMethod("cmd.ExecuteReader", "IDataReader reader = ", "");
			}
			else
			{
				cg.CallMethod("cmd.ExecuteNonQuery");
			}

			// StartIf, StartElse and EndIf keep the generated braces balanced around the two
			// return statements.
			cg.StartIf("DBNull.Value == outputParam.Value");
				cg.CallReturn("0");
			cg.StartElse();
			cg.CallReturn("(int) outputParam.Value");
			cg.EndIf();

			
			code = cg.ToString();
		}

		private static IDbCommand CreateProcNameCommand(IDatabaseContext ctx, string cmdText, string procName)
		{
			IDbCommand cmd = ctx.CreateCommand(cmdText);
			IDbDataParameter procNameParam = cmd.CreateParameter();
			procNameParam.ParameterName = "@procName";
			// A null name is sent as DBNull; object_id(NULL) is NULL, so both queries then match
			// no rows.
			procNameParam.Value = (object)procName ?? DBNull.Value;
			cmd.Parameters.Add(procNameParam);
			return cmd;
		}

		private static Parameter GetParam(string name, int xtype, int length, bool isnullable, bool isoutparam)
		{
			Parameter p = new Parameter();
			// Procedure parameter names in syscolumns begin with @, which is stripped here because
			// the code generation above writes "@" back in front of each name.
			p.Name = name.StartsWith("@", StringComparison.Ordinal) ? name.Substring(1) : name;
			p.IsNullable = isnullable;
			p.IsOutput = isoutparam;

			// An xtype that is not listed leaves Type and DbType as the Parameter constructor set
			// them.
			switch (xtype)
			{
				case 35:	//text
				case 99:	//ntext
				case 167:	//varchar
				case 231:	//nvarchar
					p.Type = typeof(string);
					p.DbType = DbType.String;
					break;

				case 36:	//uniqueidentifier
					p.Type = typeof(Guid);
					p.DbType = DbType.Guid;
					break;

				case 48:	//tinyint
					p.Type = typeof(byte);
					p.DbType = DbType.Byte;
					break;


				case 56:	//int
					p.Type = typeof(int);
					p.DbType = DbType.Int32;
					break;

				case 61:	//datetime
					p.Type = typeof(DateTime);
					p.DbType = DbType.DateTime;
					break;

				case 104:	//bit
					p.Type = typeof(bool);
					p.DbType = DbType.Boolean;
					break;

				case 52:	//smallint
					p.Type = typeof(short);
					p.DbType = DbType.Int16;
					break;

				case 175:	//char
				case 239:	//nchar
					p.Type = typeof(string);
					p.DbType = DbType.StringFixedLength;
					break;
			}

			// Determine field width
			switch (xtype)
			{
				// Only these four character types receive a Size; text, ntext and the non-string
				// types keep the default.
				case 167:	//varchar
				case 175:	//char
				case 231:	//nvarchar
				case 239:	//nchar
					p.Size = length;
					break;
			}
			return p;
		}
	}
}

#pragma warning restore
