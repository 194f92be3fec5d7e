/*
 * Generates, compiles and caches concrete subclasses of abstract data-access types whose abstract
 * methods describe stored procedure calls. GetConcreteDataAccessLayer returns a cached instance
 * for an abstract type. On a miss it implements the type's whole assembly under a local lock and a
 * machine-wide mutex. ImplementAssemblyImpl names the output after an MD5 of the source assembly
 * and reuses that file if present; otherwise it emits C# through ImplementType and ImplementMethod
 * and compiles it. MapTypes then registers one instance per generated class. ProcInfo turns each
 * abstract method's signature and attributes into what ImplementMethod writes from, and list
 * parameters yield an outer batching method plus a private "__Flattened" helper.
 */
namespace Brareza.Database.DataAccessLayer
{
    using System;
	using System.IO;
	using System.Text;

    using System.Collections.Generic;
    using System.Reflection;

	using System.CodeDom;
    using System.CodeDom.Compiler;

	using Microsoft.CSharp;

	using Brareza.Database.DataAccessLayer.Attributes;
    using Brareza.Database.DataAccessLayer.Batching;
    using Brareza.Profiling.CodeProfiling;

	using System.Diagnostics;

	using System.Threading;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;

    using System.Data;
    using System.Data.Common;
    
	/// <summary>
	/// Subclasses supply the namespaces, paths and context type named in the generated source, and
	/// may override the logging, exception, impersonation and temp-path hooks; each instance keeps
	/// its own cache of implemented types.
	/// </summary>
	public abstract class DataAccessLayerGenerator
	{		    
		//--------------------------------------------------
		private const string DalMutexName = @"Global\BrarezaDataAccessLayerSharedMutex";
		
		/// <summary>
		/// Description of one abstract method, built only through GetProcInfo since the constructor
		/// is private; ImplementMethod emits code from it, and the two GetFlattened methods derive
		/// a private helper description from it.
		/// </summary>
		private class ProcInfo
		{	
			/// <summary>
			/// True when the first method argument carries the procedure name at run time instead
			/// of a literal name being compiled into the command.
			/// </summary>
			public bool UseParameterForStoredProcName = false;
            /// <summary>
            /// Generated methods override the abstract declaration by default; flattened helpers
            /// switch this to private.
            /// </summary>
            public MemberAttributes MemberAttributes = MemberAttributes.Public | MemberAttributes.Override;
			public string MethodName;
			public string ProcName;
            public Type ReturnType;
            public List<Brareza.Database.DataAccessLayer.Attributes.DefineParameterAttribute> DefinedParams 
                = new List<Brareza.Database.DataAccessLayer.Attributes.DefineParameterAttribute>();
			/// <summary>
			/// Parameters sent to the stored procedure: every method parameter except the
			/// procedure-name argument and ref (non-out) parameters. Out parameters stay here and
			/// become output parameters.
			/// </summary>
			public ParameterList ProcParams = new ParameterList();
			/// <summary>
			/// ref parameters that are not out; the generated code fills them from the first row of
			/// the result set, each found by its own name as a column.
			/// </summary>
			public ParameterList ByRefParams = new ParameterList();
            /// <summary>
            /// Every method parameter in declaration order, used for the generated signature and
            /// for argument lists passed to helpers.
            /// </summary>
            public ParameterList Params = new ParameterList();
            public RetryOnDeadlockAttribute RetryOnDeadlockAttribute = null;
			public ReturnValueType ReturnValueAttributeType;
			public CallingConventionByParamsAttribute CallingConventionByParams;
			public CallingConventionByDelimitedListAttribute CallingConventionByDelimitedList;
			public System.Type OutputCombinerType = null;
			public bool HasEmptyDelimiterAttribute = false;
			/// <summary>
			/// Holds the name of the method parameter marked with EmptyDelimiterAttribute, not a
			/// delimiter value; the generated code reads that argument at run time.
			/// </summary>
			public string EmptyDelimiter = null;
			/// <summary>
			/// Public static method on the returned element type that builds each record from
			/// reader columns, or null to fill public fields directly.
			/// </summary>
			public MethodInfo RecordFactory = null;
			public DataProcessorAttribute DataProcessor = null;
			public bool IsMultiResultContainer = false;

			private ProcInfo()
			{			
			}

			/// <summary>
			/// MemberwiseClone gives a shallow copy: each field value, including each list
			/// reference, is copied as it stands.
			/// </summary>
			public ProcInfo Clone()
			{
				return this.MemberwiseClone() as ProcInfo;
			}
			
			/// <summary>
			/// First procedure parameter whose type is an IList&lt;T&gt;, skipping parameters
			/// flagged IsVarBinary; null when there is none. The batching writers treat this as the
			/// one list argument.
			/// </summary>
			public Parameter ListParam
			{
				get
                {
                    foreach (Parameter param in this.ProcParams)
                    {
                        if (param.IsVarBinary)
                        {
                            continue;
                        }
                        if (IsList(param.Type)) 
                        {
                            return param;
                        }
                    }
                    
                    return null;
                }
			}

            public string ReturnTypeName
            {
                get
                {
                    return GetTypeName(ReturnType);
                }
            }

            public bool HasReturnType
            {
                get
                {
                    return ReturnType != typeof(void);
                }
            }

			/// <summary>
			/// Builds the private helper that receives one batch of a delimited list as strings.
			/// The list is replaced in place by one NText string named like the list when the
			/// element type is native, else by one string per public field of the element type,
			/// named after the field. Example: Save(int id, List&lt;Item&gt; items) with Item
			/// fields A and B gives Save__Flattened(int id, string A, string B).
			/// </summary>
			public ProcInfo GetFlattenedByDelimitedListProcDef()
			{
				ProcInfo rval = Clone();

				rval.MemberAttributes = MemberAttributes.Private;

				// listParam is the last list found in Params while newParam is ListParam taken
				// from ProcParams; each is removed and the new strings are inserted at its former
				// index.
				Parameter listParam = null;
				Parameter newParam = ListParam;
                foreach (Parameter param in this.Params)
                {
                    if(param.IsVarBinary)
                    {
                        continue;
                    }
                    if(IsList(param.Type))
                    {
                        listParam = param;
                    }
                }

                Debug.Assert(listParam != null);
                Debug.Assert(newParam != null);

				int index = rval.ProcParams.IndexOf(newParam);
				int apIndex = rval.Params.IndexOf(listParam);

                rval.ProcParams.Remove(newParam);
				rval.Params.Remove(listParam);

                Debug.Assert(CallingConventionByDelimitedList != null);
				if (CallingConventionByDelimitedList != null)
				{
					if (Parameter.IsTypeNative(listParam.EnclosedType))
					{
						Parameter param = new Parameter(listParam.Name, typeof(string));
						param.IsByRef = false;
						param.IsOutput = false;
						param.IsNText = true;
						
						rval.Params.Insert(apIndex, param);
						rval.ProcParams.Insert(index, param);
					}
					else
					{
						int i = 0;
						foreach(FieldInfo field in listParam.EnclosedType.GetFields())
						{							
							Parameter param = new Parameter(field.Name, typeof(string));
							param.IsByRef = false;
							param.IsOutput = false;
							param.IsNText = true;
							
							rval.Params.Insert(apIndex + i, param);
							rval.ProcParams.Insert(index + i, param);

							++i;
						}
					}
				}

				// ImplementByDelimitedListMethod calls this exact name from the outer method's
				// generated body, so the two must stay in step.
				rval.MethodName = this.MethodName + "__Flattened";
				
				return rval;
			}

			/// <summary>
			/// Builds the private helper that takes up to MaxParams list elements as separate
			/// arguments. The list is removed and MaxParams parameters of the element type are
			/// appended at the end, named after the list with a 1-based suffix. Example: Get(int a,
			/// List&lt;int&gt; ids) with MaxParams 3 gives Get__Flattened(int a, int ids1, int
			/// ids2, int ids3).
			/// </summary>
			public ProcInfo GetFlattenedByParamProcDef()
			{
				ProcInfo rval = Clone();

				rval.MemberAttributes = MemberAttributes.Private;

				Parameter listParam = null;
				Parameter newParam = ListParam;
                
                foreach (Parameter param in this.Params)
                {
                    if(param.IsVarBinary)
                    {
                        continue;
                    }
                    if(IsList(param.Type))
                    {
                        listParam = param;
                    }
                }

                Debug.Assert(listParam != null);
                Debug.Assert(newParam != null);

                rval.ProcParams.Remove(newParam);
				rval.Params.Remove(listParam);

                Debug.Assert(CallingConventionByParams != null);
				if (CallingConventionByParams != null)
                {
                    // Appending at the end matches ImplementByParamMethod, which passes the
                    // non-list arguments first and the element slots last.
                    for (int i = 1; i <= CallingConventionByParams.MaxParams; ++i)
					{
						Type t = listParam.Type.GetGenericArguments()[0];
						string paramName = listParam.Name + i.ToString();

                        newParam = new Parameter(paramName, t );
						newParam.IsByRef = false;
						newParam.IsOutput = false;
						rval.Params.Add(newParam);
						rval.ProcParams.Add(newParam);
					}
				}

				rval.MethodName = this.MethodName + "__Flattened";

				return rval;
			}

			/// <summary>
			/// True when the type implements IList&lt;T&gt; or is the IList&lt;T&gt; interface
			/// itself, which GetInterfaces does not report for the interface. Examples:
			/// List&lt;int&gt; and int[] pass through their interfaces, IList&lt;string&gt; through
			/// the second test, IEnumerable&lt;int&gt; fails both.
			/// </summary>
			public static bool IsList(Type t)
			{
                foreach (Type iface in t.GetInterfaces())
                {
                    if (iface.IsGenericType)
                    {
                        Type genDef = iface.GetGenericTypeDefinition();
                        
                        if (genDef != null && genDef == typeof(System.Collections.Generic.IList<>))
                        {
                            return true;
                        }
                    }
                }                

				if (t.IsInterface && t.IsGenericType)
				{
					Type genDef = t.GetGenericTypeDefinition();

					if ( genDef != null )
					{
						return genDef == typeof(System.Collections.Generic.IList<>);
					}
				}

				return false;
			}
            
			/// <summary>
			/// Same test as ListParam; a true value sends ImplementMethod down the batching paths
			/// instead of emitting a single command.
			/// </summary>
			public bool HasArrayInput
            {
                get
                {
                    foreach (Parameter param in this.ProcParams)
                    {
                        if(param.IsVarBinary)
                        {
                            continue;	
                        }
                        if(IsList(param.Type))
                        {
                            return true;
                        }
                    }
                    
                    return false;
                }
            }

            /// <summary>
            /// Reads the method's signature and attributes into a new ProcInfo. Only
            /// BatchCombinerAttribute is looked up with inheritance; the others are read from the
            /// method itself, and most are taken only when exactly one instance is present.
            /// </summary>
            public static ProcInfo GetProcInfo(MethodInfo mi)
            {
                ProcInfo rval = new ProcInfo();
                object[] attributes;
                
                // A combiner type given here merges chunk results in ImplementByParamMethod; when
                // absent, DeclareCombiners picks BatchCombiner's default for the return type.
                attributes = mi.GetCustomAttributes(typeof(BatchCombinerAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    BatchCombinerAttribute comboAttribue = (BatchCombinerAttribute)attributes[0];
                    rval.OutputCombinerType = comboAttribue.CombinerType;
                }                

				// For a generic return such as List<Order>, the record factory is looked up on
				// Order; otherwise on the return type itself.
				Type returnObjectType = mi.ReturnType.IsGenericType
					? mi.ReturnType.GetGenericArguments()[0]
					: mi.ReturnType;				

				// see if this has a special record factory method
				rval.RecordFactory = GetRecordFactoryMethodInfo(mi, returnObjectType);

				rval.MethodName = mi.Name;
				rval.UseParameterForStoredProcName = false;

				rval.DataProcessor = (DataProcessorAttribute)Attribute.GetCustomAttribute(mi, typeof(DataProcessorAttribute), false);
				// Set when the return parameter carries MultiResultContainerAttribute;
				// ImplementMethod then reads one result set per ResultContainer field.
				rval.IsMultiResultContainer = mi.ReturnParameter.IsDefined(typeof(MultiResultContainerAttribute), false);

				// Exactly one attribute switches the command to the name passed in the first
				// argument.
				UseFirstParameterAsProcedureName[] useFirstAll = (UseFirstParameterAsProcedureName[])mi.GetCustomAttributes(typeof(UseFirstParameterAsProcedureName), false);
				if( useFirstAll.Length == 1 )
				{
					rval.UseParameterForStoredProcName = true;
				}

                // The attribute's name replaces the method name; when
                // UseFirstParameterAsProcedureName is also set only a debug assertion reports it,
                // and ImplementMethod still takes the name from the first argument.
                ProcedureNameAttribute[] procNameAll = (ProcedureNameAttribute[])mi.GetCustomAttributes(typeof(ProcedureNameAttribute), false);
                if (procNameAll.Length == 1)
                {
                    if (rval.UseParameterForStoredProcName)
                    {
                        Debug.Assert(false, "Conflicting attributes have been specified. Cannot specify both UseFirstParameterAsProcedureName and ProcedureNameAttribute");
                    }
                    rval.ProcName = procNameAll[0].Name;
                }
                else
                {
                    rval.ProcName = mi.Name;
                }

                // Stored only with exactly one attribute; its Retries count is compiled into the
                // generated retry wrapper.
                RetryOnDeadlockAttribute[] deadlockAll= (RetryOnDeadlockAttribute[])mi.GetCustomAttributes(typeof(RetryOnDeadlockAttribute), false);
                if (deadlockAll.Length == 1)
                {
                    rval.RetryOnDeadlockAttribute = deadlockAll[0];
                }

				rval.ReturnType = mi.ReturnType;
				rval.ReturnValueAttributeType = ReturnValueType.Default;
				// A ReturnValueAttribute is honoured only for int methods; with none, Default
				// makes the int come from the procedure's RETURN_VALUE.
				if (mi.ReturnType == typeof(int))
				{
					ReturnValueAttribute[] all = (ReturnValueAttribute[])mi.GetCustomAttributes(typeof(ReturnValueAttribute), false);
					
					Debug.Assert(all.Length < 2, "Maximum of 1 ReturnValueAttribute per method!");

					if (all.Length == 1)
					{
						rval.ReturnValueAttributeType = all[0].Type;
					}
				}				
				
				
                // Each ParameterInfo is wrapped once and the same Parameter object goes into
                // Params and into one of ProcParams or ByRefParams, so the lists hold shared
                // instances; the ListParam comparison in GetDelimitedParams depends on this.
                foreach (ParameterInfo pix in mi.GetParameters())
                {
					Parameter p = new Parameter(pix);

					// The procedure-name argument stays in Params so it appears in the generated
					// signature, but it is never sent as a procedure parameter.
					if (rval.UseParameterForStoredProcName && pix.Position == 0)
					{
						Debug.Assert(pix.ParameterType == typeof(string), "The first parameter must be of type string when using the UseFirstParameterAsProcedureName attribute!");
					}
					else
					{
						// out parameters also report a by-ref type, so the IsOut test keeps them
						// in ProcParams, where they become output parameters.
						if (pix.ParameterType.IsByRef && !pix.IsOut)
						{
							rval.ByRefParams.Add(p);
						}
						else 
						{
							rval.ProcParams.Add(p);
						}
					}

					rval.Params.Add(p);
                }

	
				
                // Each DefineParameterAttribute adds a procedure parameter with a fixed value; the
                // generated code sets these before the method's own parameters.
                object[] defineAll = mi.GetCustomAttributes(typeof(Brareza.Database.DataAccessLayer.Attributes.DefineParameterAttribute), false);
                for (int i = 0; i < defineAll.Length; ++i)
                {
                    Brareza.Database.DataAccessLayer.Attributes.DefineParameterAttribute definedAttr =
                        (Brareza.Database.DataAccessLayer.Attributes.DefineParameterAttribute)defineAll[i];

                    rval.DefinedParams.Add(definedAttr);
                }

				// The by-params convention is read here; ImplementMethod expects exactly one of
				// the two conventions whenever a list parameter exists.
				CallingConventionByParamsAttribute[] byParamAll = (CallingConventionByParamsAttribute[])mi.GetCustomAttributes(typeof(CallingConventionByParamsAttribute), false);
				if (byParamAll != null && byParamAll.Length == 1)
				{
					rval.CallingConventionByParams = byParamAll[0];
				}

				CallingConventionByDelimitedListAttribute[] byDelimitedList = (CallingConventionByDelimitedListAttribute[]) mi.GetCustomAttributes(typeof(CallingConventionByDelimitedListAttribute), false);
				if (byDelimitedList != null && byDelimitedList.Length == 1)
				{
					rval.CallingConventionByDelimitedList = byDelimitedList[0];
					
					// Only scanned when the delimited-list convention is present; if several
					// parameters carry EmptyDelimiterAttribute, the last one in declaration order
					// is kept.
					foreach(ParameterInfo pix in mi.GetParameters())
					{
						EmptyDelimiterAttribute[] all = (EmptyDelimiterAttribute[]) pix.GetCustomAttributes(typeof(EmptyDelimiterAttribute), false);
						if (all != null && all.Length == 1)
						{
							rval.HasEmptyDelimiterAttribute = true;
							rval.EmptyDelimiter = pix.Name;							
						}
					}
				}
                
                return rval;
            }
		}
		
		/// <summary>
		/// Namespace that receives the generated classes.
		/// </summary>
		protected abstract string ImplementationNamespace { get; }
		/// <summary>
		/// Directory where compiled assemblies and their generated source files are written, reused
		/// and purged.
		/// </summary>
		protected abstract string GeneratedAssemblyPath { get; }
		/// <summary>
		/// Imported into the generated source so that DatabaseContextObjectName resolves without
		/// qualification.
		/// </summary>
		protected abstract string DatabaseContextNamespace { get; }
		
		/// <summary>
		/// Type name the generated code calls for GetContext and PerformWithDeadlockRetry.
		/// </summary>
		protected abstract string DatabaseContextObjectName { get; }
		/// <summary>
		/// Path passed to the compiler as a reference; compared with the source assembly's location
		/// so the same file is not referenced twice.
		/// </summary>
		protected abstract string DatabaseContextAssembly { get; }

        //--------------------------------------------------
		protected virtual void LogError(string message) { }
		protected virtual void LogWarning(string message) { }
		protected virtual void LogInfo(string message) { }
		protected virtual void LogTrace(string message) { }

		//--------------------------------------------------
		protected virtual void ThrowException(string message)
		{
			// Default reaction to compile failures in GenerateAndCompileAssembly; subclasses can
			// raise their own exception type instead.
			throw new InvalidOperationException(message);
		}

		//--------------------------------------------------
		protected virtual void ThrowException(string message, Exception innerException)
		{
			throw new InvalidOperationException(message, innerException);
		}

		//--------------------------------------------------
		protected virtual string TempPath 
		{
			// An empty path leaves the compiler's temporary files in its default location; a
			// non-empty path gets a random DAL subfolder per compile.
			get { return string.Empty;}
		}

		//--------------------------------------------------
		protected void PurgeOldFiles(string searchPath)
		{
			// Deletes files in GeneratedAssemblyPath matching the pattern whose creation time is
			// more than seven days before the current local time. A file that cannot be deleted,
			// for instance because a process still has it loaded, is logged as a warning and the
			// loop continues.
			using (CodeProfiler.StartProfiling("DataAccessLayer", "PurgeOldAssemblies"))
			{
				string[] files = Directory.GetFiles(GeneratedAssemblyPath, searchPath);
				foreach (string file in files)
				{
					DirectoryInfo info = new DirectoryInfo(file);
					if (info.CreationTime < DateTime.Now.AddDays(-7))
					{
                        try
                        {
                            CodeProfiler.AttachFunctionParameter("Filename", file);
                            File.Delete(file);
                        }
                        catch (Exception exception)
                        {
                            this.LogWarning("Failed to clean up file :" + info.FullName + " " + exception.ToString() + ". Restarting the NS services and webs will probably fix this issue.");
                        }
					}
				}
			}
		}
		
		/// <summary>
		/// Maps each source assembly to the compiled assembly implementing it; a later compile of
		/// the same assembly replaces the earlier entry.
		/// </summary>
		private Dictionary<Assembly, Assembly> m_shadowAssemblyMap = new Dictionary<Assembly, Assembly>();
		/// <summary>
		/// Maps each abstract DAL type to the single generated instance handed to every caller;
		/// each read and write takes this dictionary's own lock.
		/// </summary>
		private Dictionary<Type,IDataAccessLayer> m_implementedType = new Dictionary<Type,IDataAccessLayer>();

		/// <summary>
		/// Serialises compiles within this generator and the one-time build of the reader method
		/// table.
		/// </summary>
		protected object SyncObject = new object();

		//--------------------------------------------------		
		public IDataAccessLayer GetConcreteDataAccessLayer(Type dalType)
		{
			// The cache is first checked under its own lock alone, so repeat callers do not wait
			// on a running compile. On a miss the type must implement IDataAccessLayer, be
			// abstract and be public; then its whole defining assembly is implemented and the
			// entry is read back.
			IDataAccessLayer rval = null;

			lock (m_implementedType)
			{
				if (m_implementedType.TryGetValue(dalType, out rval) && rval != null)
				{
					return rval;
				}
			}

			if (rval == null)
			{
				using (CodeProfiler.StartProfiling("Brareza.DataAccessLayer", "LoadImplementedType"))
				{
					// GetInterface by full name returns null when the type does not implement the
					// interface, which also fails this comparison.
					if (dalType.GetInterface(typeof(IDataAccessLayer).FullName) != typeof(IDataAccessLayer))
					{
						throw new ArgumentException("Type must inherit off DataAccessLayer");
					}

					if (!dalType.IsAbstract)
					{
						throw new ArgumentException("DataAccessLayer must be an abstract Type");
					}

					if (!dalType.IsPublic)
					{
						throw new ArgumentException("DAL types must be public");
					}

					object o = null;

					try
					{
						// Second check under SyncObject: another thread may have compiled the
						// assembly while this one waited, in which case its entry is returned
						// without compiling again.
						lock (SyncObject)
						{
							lock (m_implementedType)
							{
								if (m_implementedType.TryGetValue(dalType, out rval) && rval != null)
								{
									return rval;
								}
							}							

							// Impersonation starts only after the cache check; the finally undoes
							// it with whatever value was returned here, or null when the early
							// return fired first.
							o = ImpersonateForCompile();
							
							if (rval == null)
							{
								OnImplementAssembly(dalType.Assembly);
								ImplementAssembly(dalType.Assembly);

								lock (m_implementedType)
								{
									// The indexer throws KeyNotFoundException when MapTypes
									// registered nothing for this type, for instance when its base
									// type is not generic.
									rval = m_implementedType[dalType];
								}
							}
						}
					}
					finally
					{
						UndoImpersonationForCompile(o);
					}
				}
			}
			
			return rval;
		}		

		protected virtual void OnImplementAssembly(Assembly assembly)
		{
		}

		protected virtual void UndoImpersonationForCompile(Object o)
		{
		}

		protected virtual object ImpersonateForCompile()
		{
			return null;
		}
		
		/// <summary>
		/// Opens or creates the named mutex without taking ownership, granting full control to the
		/// world SID so that processes under any account can wait on it.
		/// </summary>
		protected Mutex GetDalMutex()
		{
			bool createdNew;
			MutexSecurity mutexSecurity = new MutexSecurity();

			MutexAccessRule mar = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);

			mutexSecurity.SetAccessRule(mar);

			return new Mutex(false, DalMutexName, out createdNew, mutexSecurity);
		}

		//------------------------------------------------------------		
		public void ImplementAssembly(Assembly assembly)
		{
            // Takes the machine-wide mutex by default.
            ImplementAssembly(assembly, true);
		}

        //------------------------------------------------------------		
        public void ImplementAssembly(Assembly assembly, bool takeGlobalLock)
        {
            // With takeGlobalLock false no mutex is created and the work runs under only the locks
            // the caller already holds. Every failure is logged, then rethrown.
            try
            {

                // A using statement accepts a null resource and simply skips disposing it.
                using (Mutex dalMutex = takeGlobalLock ? GetDalMutex() : null)
                {
                    bool acquired = false;
                    try
                    {
                        if (takeGlobalLock)
                        {
                            try
                            {
                                // Waits at most 60 000 ms; a timeout throws TimeoutException,
                                // which the outer catch logs and rethrows.
                                acquired = dalMutex.WaitOne(60 * 1000, false);	
                            }
                            catch (AbandonedMutexException)
                            {
                                // When WaitOne throws AbandonedMutexException the calling thread
                                // still owns the mutex, so the work proceeds and the finally
                                // releases it.
                                acquired = true;
                            }

                            if (!acquired) throw new TimeoutException("Failed to acquire DAL mutex.");
                        }

                        ImplementAssemblyImpl(assembly);
                    }
                    finally
                    {
                        // Released only when acquired, since releasing a mutex the thread does not
                        // own throws.
                        if (takeGlobalLock && acquired) dalMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception exception)
            {
                // The message of each loader exception is appended on its own line after the
                // exception text.
                if (exception is ReflectionTypeLoadException)
                {
                    ReflectionTypeLoadException exc = exception as ReflectionTypeLoadException;

                    StringBuilder sb = new StringBuilder();
                    sb.Append(exc.ToString());

                    foreach (var sub in exc.LoaderExceptions)
                    {
                        sb.Append("\n");
                        sb.Append(sub.Message);						
                    }
                                       

                    LogError(sb.ToString());
                }
                else
                {
                    LogError(exception.ToString());
                }				
                // A bare throw keeps the original stack trace.
                throw;
            }
        }


		//-----------------------------------------------------------		
        private void ImplementAssemblyImpl(Assembly assembly)
        {
            // The output name depends on the assembly's short name and the MD5 of its file, so a
            // changed DAL assembly gets a new file while an unchanged one reuses the compiled
            // file. Example: "Foo.Data" whose hash is H gives "Foo.Data.Dal.H.dll" in
            // GeneratedAssemblyPath.
            using (CodeProfiler.StartProfiling("DataAccessLayer", "ImplementAssembly"))
            {
				CodeProfiler.AttachFunctionParameter("Assembly", assembly.Location);

				string md5 = null;
				using (CodeProfiler.StartProfiling("DataAccessLayer", "GetMD5"))
				{
					md5 = GetMD5(assembly.Location);
				}
                
				// AssemblyName.ToString gives the display name "Name, Version=…, Culture=…,
				// PublicKeyToken=…"; the text before the first comma is the simple name.
				string name = assembly.GetName().ToString().Split(',')[0];
				string filename = Path.Combine(GeneratedAssemblyPath, name + ".Dal." + md5 + ".dll");

				Assembly shadowAssembly;

				// A missing file means compiling now; GenerateAndCompileAssembly writes its output
				// to this same path.
				if (!File.Exists(filename))
				{
					using (CodeProfiler.StartProfiling("DataAccessLayer", "GenerateAndCompileAssembly"))
					{
						shadowAssembly = GenerateAndCompileAssembly(assembly, md5, name, filename);
					}					
					
					CodeProfiler.AttachFunctionParameter("TypeCompiled", shadowAssembly.FullName);
				}
				else 
				{
					using (CodeProfiler.StartProfiling("DataAccessLayer", "LoadExistingAssembly"))
					{
						// Loaded from its bytes: Mono shares an assembly loaded from a path between the
						// application domains of a process, bound to the first domain's Brareza.
						shadowAssembly = Assembly.Load(File.ReadAllBytes(filename));
					}
				}

				using (CodeProfiler.StartProfiling("DataAccessLayer", "MapTypes"))
				{
					lock (m_shadowAssemblyMap)
					{
						// Records the pairing, then MapTypes registers one instance for each
						// generated class.
						m_shadowAssemblyMap[assembly] = shadowAssembly;
					}

					MapTypes(shadowAssembly);
				}
            }
        }

		//-----------------------------------------------		
        protected virtual Assembly GenerateAndCompileAssembly(Assembly assembly, string md5, string shortName, string filename)
        {
			// An empty file name compiles in memory, with no purge, no source file and no output
			// path; otherwise old outputs for this short name are purged and the result is written
			// to filename with debug information.
			bool skipNative = false;

			if (string.IsNullOrEmpty(filename))
			{
				skipNative = true;
			}

			if (!skipNative)
			{
				// Matches the generated files for every hash of this assembly, such as
				// "Foo.Data.Dal.*.*"; PurgeOldFiles deletes only those older than seven days.
				string searchFilename = shortName + ".Dal.*.*";
				PurgeOldFiles(searchFilename);				
			}
			
			string generatedCode = GetDataAccessLayerSourceCode(assembly);

            CSharpCodeProvider compiler = new CSharpCodeProvider();

            CompilerParameters cp = new CompilerParameters();

			cp.GenerateInMemory = skipNative;

            cp.GenerateExecutable = false;			

			// A random folder per compile keeps the temporary files of different compiles apart;
			// the finally deletes it and ignores any failure.
			string tempDirBase = null;
			if (! string.IsNullOrEmpty(this.TempPath) )
			{
				tempDirBase = Path.Combine(this.TempPath, "DAL");
				tempDirBase = Path.Combine(tempDirBase, Path.GetRandomFileName());
			}

			try
			{

				if (!string.IsNullOrEmpty(tempDirBase))
				{
					Directory.CreateDirectory(tempDirBase);
				}

				if (!skipNative)
				{
					cp.IncludeDebugInformation = true;
					cp.OutputAssembly = filename;
				}
				
				cp.TempFiles = new TempFileCollection(tempDirBase, false);
				// References the generated source needs: this library, the database context
				// assembly, the common library, the DAL assembly itself and four framework
				// assemblies.
				cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
				cp.ReferencedAssemblies.Add(this.DatabaseContextAssembly);

				// Only the first loaded assembly whose path ends in brareza.common.dll is
				// referenced, since the generated code imports Brareza.Common.
				foreach ( Assembly a in AppDomain.CurrentDomain.GetAssemblies() )
				{
					// Dynamic assemblies are skipped because they have no file location.
					if ( !a.IsDynamic && a.Location.EndsWith("brareza.common.dll", StringComparison.OrdinalIgnoreCase) )
					{
						cp.ReferencedAssemblies.Add( a.Location );
						break;
					}
				}				

				// Skips the DAL assembly when it is the context assembly, which is already
				// referenced.
				if (string.Compare(assembly.Location, DatabaseContextAssembly, StringComparison.OrdinalIgnoreCase) != 0)
				{
					cp.ReferencedAssemblies.Add( assembly.Location );
				}

				cp.ReferencedAssemblies.Add("System.dll");
				cp.ReferencedAssemblies.Add("System.Core.dll");
				cp.ReferencedAssemblies.Add("System.Data.dll");
				cp.ReferencedAssemblies.Add("System.Xml.dll");

				CompilerResults cr = null;

				if (!skipNative)
				{
					// The source file sits beside the dll under the same base name, so the debug
					// information points at a readable file.
					string tempSourceFile = Path.Combine (GeneratedAssemblyPath, shortName + ".Dal." + md5 + ".cs");
					using (StreamWriter writer = File.CreateText(tempSourceFile))
					{
						writer.Write (generatedCode);
					}

					cr = compiler.CompileAssemblyFromFile(cp, tempSourceFile);
				}
				else
				{					
					cr = compiler.CompileAssemblyFromSource(cp, generatedCode);
				}

				// Every compiler error is joined into one message passed to ThrowException, which
				// throws by default.
				if (cr.Errors.HasErrors)
				{
					var sb = new StringBuilder();
					sb.AppendLine("Critical error: Failed to compile shadow assembly.");
					foreach (CompilerError compilerError in cr.Errors)
					{
						sb.AppendLine( "Error compiling shadow assembly: " + compilerError.ErrorText);
					}
					this.ThrowException(sb.ToString());
				}

				return cr.CompiledAssembly;
			}
			finally
			{
				try
				{
					if ( !string.IsNullOrEmpty(tempDirBase) )
					{
						Directory.Delete(tempDirBase,true);
					}
				}
				catch
				{
				}
			}
        }
        
		// -----------------------------------------------------
        private void MapTypes(Assembly dst)
        {
            // Registers a generated class only when its base type passes the test used to pick
            // types for generation: abstract, public, with a generic base type and implementing
            // IDataAccessLayer. Each instance comes from the parameterless constructor, and an
            // existing entry for the same base type is replaced.
            foreach (Type dstSubtype in dst.GetTypes())
            {
                if (typeof(IDataAccessLayer).IsAssignableFrom(dstSubtype))
                {
                    Type first = dstSubtype.BaseType;
                    if (first.IsAbstract && first.IsPublic && first.BaseType != null && first.BaseType.IsGenericType && 
						typeof(IDataAccessLayer).IsAssignableFrom(first))
                    {
                        lock (m_implementedType)
                        {
                            m_implementedType[first] = (IDataAccessLayer)Activator.CreateInstance(dstSubtype);
                        }
                    }
                }
            }
        }

		

        //-------------------------------------------------------------------
        private string GetDataAccessLayerSourceCode(Assembly assembly)
        {			
			// Emits one namespace holding one class per qualifying public abstract type of the
			// assembly, with the imports that generated method bodies rely on.
			CSCodeGenenrator codeGen = new CSCodeGenenrator("\t");

			codeGen.AddImports(new string[]
				{
					"System",
					"System.Collections.Generic",
					"System.Text",
					"System.Data",
					"System.Data.Common",
                    "System.Data.SqlClient",
					"System.Diagnostics",
					this.DatabaseContextNamespace,
					"Brareza.Common",
					"Brareza.Database.DataAccessLayer",
					"Brareza.Database.DataAccessLayer.Exceptions",
					"Brareza.Database.DataAccessLayer.Batching",
				}
			);
			codeGen.DeclareNamespace(ImplementationNamespace);

            foreach (Type t in assembly.GetTypes())
            {
                if (t.IsPublic && t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType 
					&& typeof(IDataAccessLayer).IsAssignableFrom(t))
                {
					ImplementType(codeGen, t);
                }
            }

			return codeGen.ToString();
        }

		//-------------------------------------------------------------------
		private void ImplementType(CSCodeGenenrator codeGen, Type t)
        {
			// Namespace dots become underscores and the type name is appended, and the class
			// derives from the abstract type. Example: Foo.Data.OrderDal gives "Foo_DataOrderDal :
			// Foo.Data.OrderDal".
			string className = t.Namespace.Replace(".", "_") + t.Name + " : " + t.Namespace + "." + t.Name;			
			codeGen.StartClass(className, MemberAttributes.Public);
			
            // GetMethods returns public methods including inherited ones, so every public abstract
            // member gets an override.
            foreach (var mi in t.GetMethods())
            {
                if (mi.IsAbstract)
                {
                    ImplementMethod(codeGen, ProcInfo.GetProcInfo(mi));
                }
            }
			codeGen.EndClass();
        }

		/// <summary>
		/// Builds a fully qualified C# name prefixed with global::, so generated code cannot bind
		/// to a like-named type in the implementation namespace. Generic names drop the arity
		/// suffix and recurse into their arguments; nested types use a dot instead of '+'. Example:
		/// Dictionary&lt;string,List&lt;int&gt;&gt; gives
		/// global::System.Collections.Generic.Dictionary&lt;global::System.String,global::System.Collections.Generic.List&lt;global::System.Int32&gt;&gt;.
		/// </summary>
		internal static string GetTypeName(Type type)
		{
			if  (type == typeof(void)) return "void";

			if (type.IsGenericType)
			{
                string tmpName = type.GetGenericTypeDefinition().FullName;
                tmpName = tmpName.Substring(0, tmpName.LastIndexOf('`'));
                tmpName = tmpName.Replace('+', '.');
				StringBuilder name = new StringBuilder();
				name.Append("global::");
				name.Append(tmpName);
				name.Append("<");
				bool first = true;
				foreach (Type t in type.GetGenericArguments())
				{
					if (!first) name.Append(",");
					name.Append(GetTypeName(t));
					first = false;
				}
				name.Append(">");
				return name.ToString();
			}
			else
			{
				return "global::" + type.FullName.Replace('+', '.');
			}
		}

		//-------------------------------------------------------------------
		private void ImplementMethod(CSCodeGenenrator codeGen, ProcInfo pi)
        {
            // Writes one override. rval is declared before the context using so the final return
            // can read it, including after the retry delegate has run. Array inputs go to the
            // batching writers; otherwise the body builds a stored-procedure command, adds
            // parameters, runs it as the return type selects, copies outputs back and rethrows any
            // error after ctx.ProcessException.
            string returnTypeName = GetTypeName(pi.ReturnType);
            // An interface result such as IEnumerable<T> is built as a List<T>.
            string rvalTypeName = pi.ReturnType.IsInterface && pi.ReturnType.IsGenericType
                ? GetTypeName(typeof(List<>).MakeGenericType(pi.ReturnType.GetGenericArguments())) : returnTypeName;
            // An int result comes from the RETURN_VALUE, a scalar or a row count, never from
            // reading rows, so it does not set hasReturnValue; by-ref parameters force the reader
            // path because they are filled from the first row.
            bool hasInt32ReturnValue = pi.ReturnType == typeof(int);
            bool hasReturnValue = pi.ReturnType != typeof(void) && pi.ReturnType != typeof(int);
            hasReturnValue |= pi.ByRefParams.Count > 0;

            bool hasByRefParams = pi.ByRefParams.Count > 0; 
			
			codeGen.StartMethod(pi.MethodName, returnTypeName, 
				pi.Params, pi.MemberAttributes);

            if (pi.ReturnType != typeof(void))
            {
                // Reference types start as null and value types as new T(), so an int result
                // starts at 0.
                codeGen.DeclareVar(rvalTypeName, "rval");

                if (!pi.ReturnType.IsValueType)
                {
                    codeGen.AssignVar("rval", "null");
                }
                else
                {
                    codeGen.AssignVar("rval", "new " + returnTypeName + "()");
                }
            }

			// With retries the body runs inside an Action<IDatabaseContext> whose parameter is
			// named ctx, so the code emitted below is identical on both paths; ctxOuter stays open
			// around the retry call. Batching methods skip this wrapper.
			if (pi.RetryOnDeadlockAttribute != null && !pi.HasArrayInput)
			{
				codeGen.StartUsing (string.Format("{0} ctxOuter = {0}.GetContext()", DatabaseContextObjectName));				
				codeGen.AssignVar("int retries", "" + pi.RetryOnDeadlockAttribute.Retries);
				codeGen.StartAnonymousDelegate("Action<Brareza.Database.IDatabaseContext> action", "Brareza.Database.IDatabaseContext ctx");
			}
			else
			{
				codeGen.StartUsing (string.Format("{0} ctx = {0}.GetContext()", DatabaseContextObjectName));
			}

			// The batching writers emit no try block; their generated bodies only call the
			// flattened helper, whose own body has one.
			if (!pi.HasArrayInput)
				codeGen.StartTry();		

			// When a list is present and there is no by-params attribute, the delimited-list
			// writer is chosen.
			if ( pi.HasArrayInput )
			{
				Debug.Assert((pi.CallingConventionByDelimitedList == null) ^ (pi.CallingConventionByParams == null));
				if ( pi.CallingConventionByParams != null )
				{
					ImplementByParamMethod(codeGen, pi);
				}
				else
				{					
					ImplementByDelimitedListMethod(codeGen, pi);
				}
			}
			else
			{
				// The procedure name is compiled in as a string literal unless the first argument
				// carries it.
				if (!pi.UseParameterForStoredProcName)
				{
					codeGen.CallMethod("ctx.CreateCommand"
						, "IDbCommand cmd = "
						, ""
						, "\"" + pi.ProcName + "\"");
				}
				else
				{
					codeGen.CallMethod("ctx.CreateCommand"
						, "IDbCommand cmd = "
						, ""
						, pi.Params[0].Name);
				}

				//Always a stored procedure
				codeGen.AssignVar("cmd.CommandType", "CommandType.StoredProcedure");
            
				/// add the defined namvarametrs ... these gets added using attributes before 
				/// adding the actual paramaters from the function definition in case there
				/// are conflicts
				foreach ( DefineParameterAttribute attrib in pi.DefinedParams)
				{
					// This Parameter only supplies the DbType derived from the value's runtime
					// type; the value is written as a literal. Strings are quoted, booleans
					// lowered so True becomes true, and other values use their ToString text, so 5
					// is written as 5.
					Parameter param = new Parameter( attrib.Name, attrib.Value.GetType());
					string valueStr = ".Value = ";
					if ( attrib.Value.GetType() == typeof(string))
					{
						valueStr = valueStr + "\"" + attrib.Value + "\"";
					}
					else if ( attrib.Value.GetType() == typeof(bool))
					{
						valueStr = valueStr + attrib.Value.ToString().ToLowerInvariant() ;
					}
					else
					{
						valueStr = valueStr + attrib.Value;
					}

					codeGen.CallMethod("ctx.AddParameter"
										,""
										,valueStr
										, "cmd"
										, "\"@" + param.Name + "\""
										, "DbType." + Enum.GetName(typeof(DbType), param.DbType));
				}
				
				// Each procedure parameter is named "@" followed by the C# parameter name.
				foreach (var param in pi.ProcParams)
				{
					if (param.IsOutput)
					{
						// Output parameters are kept in locals named <name>OutParam so
						// PopulateParams can copy their values back after execution.
						codeGen.CallMethod("ctx.AddParameter"
							, "IDataParameter " + param.Name + "OutParam =" // declare
							, "" // assign
							, "cmd"
							, "\"@" + param.Name + "\""
							, "DbType." + Enum.GetName(typeof(DbType), param.DbType));

						codeGen.AssignVar(param.Name + "OutParam.Direction", 
							"ParameterDirection.Output");

						if (param.Type == typeof(string))
						{
							// String outputs need a size; 4000 is set through a cast to
							// SqlParameter, so this path relies on the context creating SqlClient
							// parameters.
							codeGen.AssignVar("((System.Data.SqlClient.SqlParameter)" + param.Name + "OutParam).Size", "4000");
						}

					}
					else
					{
						String valueExpr = ".Value = ";

						// Nullable parameters send DBNull.Value for null; both branches are cast
						// to object so the conditional expression compiles.
						if (param.IsTypeNullable)
						{
							valueExpr = valueExpr + param.Name + " == null? (object)DBNull.Value : (object)" + param.Name;
						}
						else
						{
							valueExpr = valueExpr + param.Name;
						}

						String dbType = "DbType." + Enum.GetName(typeof(DbType), param.DbType);

						// NText replaces the DbType mapping, and Text replaces NText when both
						// flags are set.
						if (param.IsNText)
						{
							dbType = "SqlDbType.NText";
						}

						if (param.IsText)
						{
							dbType = "SqlDbType.Text";
						}

						

						codeGen.CallMethod("ctx.AddParameter"
							, ""
							, valueExpr
							, "cmd"
							, "\"@" + param.Name + "\""
							, dbType);
					}
				}

				// Only a Default int return reads the procedure's RETURN_VALUE; SetupReturn moves
				// it into rval after execution.
				if (hasInt32ReturnValue && pi.ReturnValueAttributeType == ReturnValueType.Default)
				{
					codeGen.AssignVar("IDataParameter outputParam", "ctx.AddParameter(cmd, \"RETURN_VALUE\", DbType.Int32)");
					codeGen.AssignVar("outputParam.Direction", "ParameterDirection.ReturnValue");
				}

                bool isDataTable = pi.ReturnType == typeof(DataTable);
				bool isByteArray = pi.ReturnType == typeof(Common.GuidCollection);

				// A GuidCollection result is filled with column 0 of each row, read as a Guid.
				if (isByteArray)
				{
					codeGen.AssignVar("rval", "new GuidCollection()");

					codeGen.StartUsing("IDataReader reader = cmd.ExecuteReader()");

					codeGen.StartWhile("reader.Read()");
					codeGen.CallMethod("rval.Add", "", "", "reader.GetGuid(0)");
					codeGen.EndWhile();

					codeGen.EndUsing();
				}
                else if (isDataTable)
                {
                    // A DataTable result is filled by the context's data adapter from the same
                    // command, taking the first result set's columns and rows.
                    codeGen.AssignVar("rval", "new DataTable()");
					codeGen.AssignVar("DbDataAdapter adapter", "(DbDataAdapter) ctx.CreateDataAdapter(cmd)");
                    codeGen.CallMethod ("adapter.Fill", "", "", "rval");
                }
                else if (hasReturnValue)
                {
                    MethodInfo RecordFactory = pi.RecordFactory;
                    
                    //Always Stored Procedure
                    codeGen.StartUsing("IDataReader reader = cmd.ExecuteReader()");

                    // Only the first row is read, each ref argument from the column with its name;
                    // with no row the ref arguments keep the values passed in.
                    if (hasByRefParams)
                    {
						codeGen.StartIf("reader.Read()");
                        foreach (Parameter param in pi.ByRefParams)
                        {
							string columnIndexExpr = "reader.GetOrdinal(\"" + param.Name + "\")";
							string readerReadExpr = string.Format("reader.{0}({1})", ReaderGetMethodName(param.Type), columnIndexExpr);

							bool isNullable = IsNullable(param.Type);

							if (isNullable)
							{
								codeGen.StartIf("reader.IsDBNull(" + columnIndexExpr + ")");
								codeGen.AssignVar(param.Name, "null");
								codeGen.StartElse();
							}

                            codeGen.AssignWithCast(param.Name, GetTypeName(param.Type), readerReadExpr);

							if (isNullable)
							{
								codeGen.EndIf();
							}
						}
						codeGen.EndIf();
                    }
					else if (pi.IsMultiResultContainer)
					{
						// Each ResultContainer list field takes column 0 of one result set, in field order.
						codeGen.AssignVar("rval", "new " + returnTypeName + "()");
						foreach (FieldInfo fi in pi.ReturnType.GetFields())
						{
							if (!fi.IsDefined(typeof(ResultContainerAttribute), false)) continue;
							// The element type is the field type's first generic argument, and the
							// field is set to a new instance of its own type before rows are
							// added.
							Type elementType = fi.FieldType.GetGenericArguments()[0];
							codeGen.AssignVar("rval." + fi.Name, "new " + GetTypeName(fi.FieldType) + "()");
							codeGen.StartWhile("reader.Read()");
							codeGen.CallMethod("rval." + fi.Name + ".Add", "", "", "(" + GetTypeName(elementType) + ")reader." + ReaderGetMethodName(elementType) + "(0)");
							codeGen.EndWhile();
							codeGen.CallMethod("reader.NextResult");
						}
					}
					else if (!pi.ReturnType.IsGenericType)
					{
						//this is NOT a generic enumarable

						codeGen.AssignVar("bool hasResults", "reader.Read()");
						// Only the first row is read and any further rows are ignored; with no
						// row, rval stays null for nullable types and new T() for other value
						// types.
						bool isNullable = IsNullable(pi.ReturnType);
						if (isNullable)
						{
							codeGen.AssignVar("rval", "null");
						}
						else
						{							
							codeGen.AssignVar("rval", "new " + GetTypeName(pi.ReturnType) + "( )");
						}

						codeGen.StartIf("hasResults");



						if (RecordFactory != null)
						{
							// generate code that calls a special static record factory
							this.GenerateRecordFactoryFieldAssignments(codeGen, RecordFactory, "rval");
						}
						else
						{
							// A known primitive is read from column 0 straight into rval; other
							// types get a fresh instance before their fields are filled.
							if (!IsKnownPrimitiveType(pi.ReturnType))
							{
								codeGen.AssignVar("rval", "new " + returnTypeName + " ()");
							}
							this.GenerateFieldAssignments(codeGen, pi.ReturnType, "rval");						
						}

						codeGen.EndIf();
					}
                    else
                    {
                        // One element per row of the current result set, added in row order;
                        // rvalTypeName makes an interface return such as IList<T> a List<T>.
                        codeGen.AssignVar("rval", "new " + rvalTypeName + " ()");
                        codeGen.StartWhile("reader.Read()");

                        string objectTypeName = GetTypeName(pi.ReturnType.GetGenericArguments()[0]);
                        Type objectType = pi.ReturnType.GetGenericArguments()[0];

                        // With either processor flag the static Read method handles each row and
                        // no o element is declared, so the Add below is skipped.
                        bool readByProcessor = pi.DataProcessor != null && (pi.DataProcessor.Read || pi.DataProcessor.FullRead);
                        if (readByProcessor)
                        {
                            // The processor reads each row: Read returns the element to add, FullRead adds it itself.
                            string read = GetTypeName(pi.DataProcessor.StaticProcessor) + ".Read";
                            if (pi.DataProcessor.Read) codeGen.CallMethod("rval.Add", "", "", read + "(rval, reader)");
                            else codeGen.CallMethod(read, "", "", "rval", "reader");
                        }
                        else if (RecordFactory != null)
                        {
                            // generate code that calls a special static record factory
                            this.GenerateRecordFactoryFieldAssignments(codeGen, RecordFactory, objectTypeName + " o");
                        }
                        else
                        {
                            // A new object is created per row so each list entry is a separate
                            // instance; primitive elements are declared and read from column 0.
                            if (!IsKnownPrimitiveType(objectType))
                            {
                                codeGen.AssignVar(objectTypeName + " o", "new " + objectTypeName + "()");
                            }
                            else
                                codeGen.DeclareVar(objectTypeName, "o");

                            this.GenerateFieldAssignments(codeGen, objectType, "o");
                        }


                        if (!readByProcessor)
                            codeGen.CallMethod("rval.Add", "", "", "o");
                        codeGen.EndWhile();
                    }

					codeGen.EndUsing();
				}
				else 
				{
					// Without a read result the command runs for its effect: Scalar casts the
					// first column of the first row to the return type, RowsAffected stores
					// ExecuteNonQuery's count, and any other case discards that count.
					if (pi.ReturnValueAttributeType == ReturnValueType.Scalar)
					{
						string cast = GetTypeName(pi.ReturnType);
						codeGen.AssignVar("rval", "(" + cast + ")cmd.ExecuteScalar()");
					}
					else if (hasInt32ReturnValue && pi.ReturnValueAttributeType == ReturnValueType.RowsAffected)
					{
						codeGen.AssignVar("rval", "cmd.ExecuteNonQuery()");
					}
					else 
					{
						codeGen.CallMethod("cmd.ExecuteNonQuery");	
					}
				}

				// Emitted after the reader's using block ends; SqlClient output parameter values
				// are only available once the reader is closed.
				PopulateParams(codeGen, pi.ProcParams);

				LocaliseCalculatedColumns(codeGen, pi);
				
				SetupReturn(codeGen, pi, hasInt32ReturnValue);

				// Both endings close the try with a catch that passes the exception to
				// ctx.ProcessException and rethrows it. On the retry path the delegate is then
				// closed and run by PerformWithDeadlockRetry with the retry count, and rval is
				// returned afterwards from the outer method.
				if (pi.RetryOnDeadlockAttribute != null && !pi.HasArrayInput)
				{
					codeGen.StartCatch ("Exception exception");				
					codeGen.CallMethod("ctx.ProcessException", "exception");

					codeGen.Throw();
					codeGen.EndTry();
					codeGen.EndAnonymousDelegate();
					codeGen.CallMethod (DatabaseContextObjectName + ".PerformWithDeadlockRetry", "retries, action");

					CallReturn(codeGen, pi);
					codeGen.EndUsing();
				}
				else
				{
					codeGen.StartCatch ("Exception exception");
					codeGen.CallMethod("ctx.ProcessException", "exception");
					codeGen.Throw();
					codeGen.EndTry();

					CallReturn(codeGen, pi);
					codeGen.EndUsing();
				}

				codeGen.EndMethod();
			}
        }

		/// <summary>
		/// Fills fields marked LocalisedColumnAttribute on list elements with localised strings, in
		/// two passes over the result so every lookup is cached in one call before any field is
		/// assigned.
		/// </summary>
		private void LocaliseCalculatedColumns(CSCodeGenenrator codeGen, ProcInfo pi)
		{
			if (pi.ReturnType.IsGenericType && !IsKnownPrimitiveType(pi.ReturnType.GetGenericArguments()[0]))
			{
				Type dataContainer = pi.ReturnType.GetGenericArguments()[0];
				
				Dictionary<FieldInfo, LocalisedColumnAttribute> localisedFields = new Dictionary<FieldInfo, LocalisedColumnAttribute>();

				foreach (FieldInfo fi in dataContainer.GetFields())
				{
					LocalisedColumnAttribute[] attrs = (LocalisedColumnAttribute[])fi.GetCustomAttributes(typeof(LocalisedColumnAttribute), false);

					if (attrs.Length == 1)
					{
						localisedFields[fi] = attrs[0];
					}
				}

				if (localisedFields.Count == 0)
				{
					return;
				}

				codeGen.AssignVar("List<Brareza.NS.Utilities.BrarezaString> strings", "new List<Brareza.NS.Utilities.BrarezaString>()");

				List<string> guidExpressions = new List<string>();
				List<string> cultureExpressions = new List<string>();
				List<string> stringExpressions = new List<string>();

				int i = 0;
				foreach (KeyValuePair<FieldInfo, LocalisedColumnAttribute> kvp in localisedFields)
				{
					// Each of BaseGuid, Culture and StringRef names either a public field of the
					// element type, read per element as obj1.<field>, or a literal compiled into a
					// local suffixed with the entry's index. Example: StringRef "Title" with a
					// Title field gives obj1.Title; without one it gives stringRef0 holding
					// "Title".
					if (dataContainer.GetField(kvp.Value.BaseGuid) == null)
					{
						codeGen.AssignVar("Guid baseGuid" + i.ToString(), "new Guid(\"" + kvp.Value.BaseGuid + "\")");
						guidExpressions.Add("baseGuid" + i.ToString());
					}
					else
					{
						guidExpressions.Add("obj1." + kvp.Value.BaseGuid);
					}

					// A null culture drops the third argument, so the generated constructor and
					// GetString calls get two arguments.
					if (kvp.Value.Culture == null)
					{
						cultureExpressions.Add(null);
					}
					else if (dataContainer.GetField(kvp.Value.Culture) == null)
					{ 
						codeGen.AssignVar("System.Globalization.CultureInfo cultureInfo" +  i.ToString(), "new System.Globalization.CultureInfo(\"" + kvp.Value.Culture + "\")");
						cultureExpressions.Add("cultureInfo" + i.ToString());
					}
					else
					{
						cultureExpressions.Add("obj1." + kvp.Value.Culture);
					}

					if (dataContainer.GetField(kvp.Value.StringRef) == null)
					{
						codeGen.AssignVar("string stringRef" + i.ToString(), "\"" + kvp.Value.StringRef + "\"");
						stringExpressions.Add("stringRef" + i.ToString());
					}
					else
					{
						stringExpressions.Add("obj1." + kvp.Value.StringRef);
					}

					++i;
				}
				
				codeGen.StartForEach(GetTypeName(dataContainer) + " obj1 in rval");

				i = 0;
				// The three expression lists are indexed in the order used to build them; the
				// dictionary is unchanged between these loops, so entry i always lines up.
				foreach (KeyValuePair<FieldInfo, LocalisedColumnAttribute> kvp in localisedFields)
				{
					string fieldName = "new Brareza.NS.Utilities.BrarezaString(" + guidExpressions[i] + "," + stringExpressions[i] + (cultureExpressions[i] != null ? "," + cultureExpressions[i] : "") + ")";
					
					codeGen.CallMethod("strings.Add", "", "", fieldName);
					++i;
				}

				codeGen.EndForEach();
				
				// Called once with the strings of all elements; the next loop then assigns each
				// localised field from GetString with the same arguments.
				codeGen.CallMethod("Brareza.NS.Utilities.StringManager2.CacheStrings", "", "", "strings");

				codeGen.StartForEach(GetTypeName(dataContainer) + " obj1 in rval");
				
				i = 0;
				foreach (KeyValuePair<FieldInfo, LocalisedColumnAttribute> kvp in localisedFields)
				{
					string expr = "Brareza.NS.Utilities.StringManager2.GetString(" + guidExpressions[i] + "," + stringExpressions[i] + (cultureExpressions[i] != null ? "," + cultureExpressions[i] : "") + ")";

					codeGen.AssignVar("obj1." + kvp.Key.Name, expr);
					++i;
				}

				codeGen.EndForEach();
			}		
		}

		/// <summary>
		/// Maps a NULL return value to 0 and otherwise casts it to int; only emitted for Default
		/// int returns.
		/// </summary>
		private static void SetupReturn(CSCodeGenenrator codeGen, ProcInfo pi, bool hasInt32ReturnValue)
		{
			if (hasInt32ReturnValue && pi.ReturnValueAttributeType == ReturnValueType.Default)
			{
				codeGen.StartIf("DBNull.Value == outputParam.Value");
				codeGen.AssignVar("rval", "0");
				codeGen.StartElse();
				codeGen.AssignWithCast("rval", "int", "outputParam.Value");
				codeGen.EndIf();
			}
		}

		/// <summary>
		/// Emits "return rval" for non-void methods and reports whether it did.
		/// </summary>
		private static bool CallReturn(CSCodeGenenrator codeGen, ProcInfo pi)
		{
			bool rval = false;
			if (pi.ReturnType != typeof(void))
			{
				rval = true;			
				codeGen.CallReturn("rval");
			}
			return rval;
		}

		/// <summary>
		/// Writes the outer method for the delimited-list convention, then the flattened helper.
		/// Elements are encoded into delimited strings, one StringBuilder per element field, and
		/// the helper is called once per batchSize elements plus once for any remainder. Example: 5
		/// elements with batch size 2 give calls for elements 1–2, 3–4 and 5.
		/// </summary>
		private void ImplementByDelimitedListMethod(CSCodeGenenrator codeGen, ProcInfo pi)
		{		
			// recursively call internal method
			foreach (Parameter param in pi.Params)
			{
				// Out parameters get a default first, so they are assigned even when the list is
				// empty and no helper call runs.
				if (param.IsOutput)
				{
					codeGen.AssignVar(param.Name, "default(" + param.TypeName + ")");
				}
			}

			if (pi.HasEmptyDelimiterAttribute)
			{
				// With EmptyDelimiterAttribute the value comes from the marked argument at run
				// time; otherwise the convention attribute's literal is used.
				codeGen.AssignVar("string emptyDelimiter", pi.EmptyDelimiter);
			}
			else
			{
				codeGen.AssignStringVar("string emptyDelimiter", pi.CallingConventionByDelimitedList.EmptyDelimiter);
			}

			codeGen.AssignStringVar("string nullDelimiter", pi.CallingConventionByDelimitedList.NullDelimiter);
			codeGen.AssignStringVar("string delimiter", pi.CallingConventionByDelimitedList.Delimiter);
			codeGen.AssignVar("int batchSize", "" + pi.CallingConventionByDelimitedList.BatchSize);

			// For non-int return types each batch result lands in tempVar and is appended with
			// AddRange, so the return type must offer AddRange; void and int methods emit the
			// helper call as a bare statement.
			if (pi.HasReturnType && pi.ReturnType != typeof(int))
			{
				codeGen.AssignVar("rval", "new " + pi.ReturnTypeName + " ()");
				codeGen.DeclareVar(pi.ReturnTypeName, "tempVar");
			}

			codeGen.AssignVar("int i", "0");

			// One StringBuilder per field of the element type, numbered from 1, each becoming one
			// delimited string argument. A primitive element uses sb1 alone.
			for (int fieldIndex = 1; fieldIndex <= GetDelimitedFieldCount(pi.ListParam.EnclosedType); ++fieldIndex)
			{
				codeGen.AssignVar("StringBuilder sb" + fieldIndex, "new StringBuilder()");
			}

			codeGen.AssignVar("bool isFirst", "true");
		
			string enclosedType = pi.ListParam.Type.GetGenericArguments()[0].ToString();

			codeGen.StartForEach(enclosedType + " element in " + pi.ListParam.Name);
			
			// i counts elements in the current batch and isFirst suppresses the leading delimiter;
			// both are reset when a batch is sent.
			codeGen.AssignVar("i", "i + 1");

			codeGen.StartIf("!isFirst");

			for (int fieldIndex = 1; fieldIndex <= GetDelimitedFieldCount(pi.ListParam.EnclosedType); ++fieldIndex)
			{
				codeGen.CallMethod("sb" + fieldIndex + ".Append", "", "", "delimiter");
			}

			codeGen.EndIf();
			
			string expression = null;			

			if (IsKnownPrimitiveType(pi.ListParam.EnclosedType))
			{
				// Each value passes through Helper.ReplaceDelimiters with the delimiter, empty
				// marker and null marker before it is appended.
				expression = "Brareza.Database.DataAccessLayer.Helper.ReplaceDelimiters(element,delimiter,emptyDelimiter,nullDelimiter)";
				codeGen.CallMethod("sb1.Append", "", "", expression);
			}
			else
			{
                int j = 1;
				// GetFields order numbers the builders sb1, sb2 and so on, the same order
				// GetFlattenedByDelimitedListProcDef and GetDelimitedParams use.
				foreach (FieldInfo fi in pi.ListParam.EnclosedType.GetFields())
				{
					expression = "Brareza.Database.DataAccessLayer.Helper.ReplaceDelimiters(element." + fi.Name + ",delimiter,emptyDelimiter,nullDelimiter)";
                    codeGen.CallMethod("sb" + j + ".Append", "", "", expression);
                    j++;
				}
			}

			

			codeGen.AssignVar("isFirst", "false");			

			codeGen.StartIf("i >= batchSize");
			
			codeGen.AssignVar("i", "0");
			codeGen.AssignVar("isFirst", "true");
			
			if (pi.HasReturnType && pi.ReturnType != typeof(int))
			{				
				codeGen.AssignVar("tempVar", pi.MethodName + "__Flattened(" + GetDelimitedParams(pi) + ")");
				codeGen.StartIf("tempVar != null");			
				codeGen.CallMethod("rval.AddRange", "", "", "tempVar");
				codeGen.EndIf();
			}
			else
			{
				codeGen.OutputLine(pi.MethodName + "__Flattened(" + GetDelimitedParams(pi) + ");");
			}
			
			for (int fieldIndex = 1; fieldIndex <= GetDelimitedFieldCount(pi.ListParam.EnclosedType); ++fieldIndex)
			{
				// Builders are replaced after each batch so the next batch starts empty.
				codeGen.AssignVar("sb" + fieldIndex , "new StringBuilder()");
			}

			codeGen.EndIf();

			codeGen.EndForEach();
			
			// The remainder call runs only when the last batch holds elements, so an empty list
			// makes no call at all.
			codeGen.StartIf("i > 0");

			if (pi.HasReturnType && pi.ReturnType != typeof(int))
			{
				codeGen.AssignVar("tempVar", pi.MethodName + "__Flattened(" + GetDelimitedParams(pi) + ")");
				codeGen.StartIf("tempVar != null");
				codeGen.CallMethod("rval.AddRange", "", "", "tempVar");
				codeGen.EndIf();
			}
			else
			{
				codeGen.OutputLine(pi.MethodName + "__Flattened(" + GetDelimitedParams(pi) + ");");
			}

			codeGen.EndIf();
						
			// Closes the context using opened by ImplementMethod and ends the outer method before
			// the helper is written as a separate member.
			codeGen.EndUsing();
			
			if (pi.HasReturnType && pi.ReturnType != typeof(int))
			{
				codeGen.CallReturn("rval");
			}			
            
			codeGen.EndMethod();
			
			// The helper has no list parameter, so ImplementMethod writes it as an ordinary
			// command method.
			ProcInfo flattenedDef = pi.GetFlattenedByDelimitedListProcDef();

			ImplementMethod(codeGen, flattenedDef);
		}

		/// <summary>
		/// True for enums and for every type in the reader method table, which includes byte[] and
		/// the listed nullable types.
		/// </summary>
		private bool IsKnownPrimitiveType(System.Type type)
		{
			if (type.IsEnum) return true;

			if (this.m_readerGetMethodName == null)
			{
				this.InitGetMethod();
			}

			return this.m_readerGetMethodName.ContainsKey(type);
		}		

		/// <summary>
		/// Number of delimited strings one element needs: one for a primitive, otherwise one per
		/// public field. Example: an element with three public fields needs sb1 to sb3.
		/// </summary>
		private int GetDelimitedFieldCount(System.Type type)
		{
			return IsKnownPrimitiveType(type) ? 1 : type.GetFields().Length;
		}

		/// <summary>
		/// Builds the helper's argument list in Params order, putting the builders' text where the
		/// list was and passing out and ref arguments through. Example: (int id, List&lt;Item&gt;
		/// items, out int n) with a two-field Item gives "id,sb1.ToString(),sb2.ToString(),out n".
		/// </summary>
		private string GetDelimitedParams(ProcInfo pi)
		{
			int fieldIndex = 1;

			StringBuilder sb = new StringBuilder();
            bool first = true;
			foreach (Parameter param in pi.Params)
			{
				if (pi.ListParam == param)
				{
					for (int j = 0; j < GetDelimitedFieldCount(param.EnclosedType); j++)
                    {
                        if (!first) sb.Append(",");

						sb.Append("sb");
						sb.Append(fieldIndex);
						sb.Append(".ToString()");
						
						++fieldIndex;
                        first = false;
					}
				}
				else
				{
                    if (!first) sb.Append(",");

					if (param.IsOutput) sb.Append("out ");
					else if (param.IsByRef) sb.Append("ref ");

					sb.Append(param.Name);
                    first = false;
				}
			}
			return sb.ToString();
		}
       
		/// <summary>
		/// Writes the outer method for the by-params convention, then the flattened helper. The
		/// list is walked in chunks of MaxParams; slots past the end keep their defaults, and
		/// results and outputs are merged through combiners. Example: 7 elements with MaxParams 3
		/// call the helper at i = 0, 3 and 6, the last call with only ids1 set.
		/// </summary>
		private void ImplementByParamMethod(CSCodeGenenrator codeGen, ProcInfo pi)
        {
			DeclareCombiners(codeGen, pi);
			
			codeGen.AssignVar("int i", "0");

			Parameter arr = pi.ListParam;
			
			string enclosedTypeName = GetTypeName(pi.ListParam.Type.GetGenericArguments()[0]);

            Debug.Assert(arr != null);

			codeGen.StartWhile("i < " + arr.Name + ".Count");

			for (int i = 0; i < pi.CallingConventionByParams.MaxParams; ++i)
			{
				// Slot variables are declared inside the loop, so each chunk starts from default
				// values.
				codeGen.AssignVar(enclosedTypeName + " " + arr.Name + (i+ 1), "default(" + enclosedTypeName + ")");
			}

			StringBuilder sb = new StringBuilder();			

			DeclareCombinersVars(codeGen, pi);

			// output params must come before arrays
			bool first = AppendOutputCombinerParams(pi, sb);
						
			for (int i = 0; i < pi.CallingConventionByParams.MaxParams; ++i)
			{
				codeGen.StartIf("i+" + i + "<" + arr.Name + ".Count");
				codeGen.AssignVar(arr.Name + (i+1), arr.Name + "[i+" + i + "]");
				codeGen.EndIf();
				// A comma goes before the first slot only when a non-list argument was written,
				// and between slots. Example: with no other arguments the list is
				// "ids1,ids2,ids3".
				if (first || i > 0)
				{
					sb.Append(",");
				}
				sb.Append(arr.Name + (i+1));
			}

            if (pi.OutputCombinerType != null)
            {
                // tempOut receives the chunk's return value for the return combiner.
                codeGen.AssignVar(GetTypeName(pi.ReturnType) + " tempOut",pi.MethodName + "__Flattened(" + sb.ToString() + ")");
            }
            else
            {
                codeGen.DeclareVar("", pi.MethodName + "__Flattened(" + sb.ToString() + ")");
            }

			if (pi.ReturnType != typeof(void))
			{
				codeGen.AssignVar("rval", "("+ GetTypeName(pi.ReturnType) +")rvalCombiner.Combine(rval,tempOut)");
			}

			// Outputs are merged after each chunk, and the loop stops early once an output
			// combiner reports Completed.
			CombineOutputs(codeGen, pi);
			
			BreakOnCompleted(codeGen, pi);			

			// Advances by a full chunk, whether or not every slot was filled.
			codeGen.AssignVar("i", "i+" + pi.CallingConventionByParams.MaxParams);

			codeGen.EndWhile();	
			codeGen.EndUsing();

			if (pi.ReturnType != typeof(void))
			{
				codeGen.CallMethod("return", "", "", "rval");
			}
            
			codeGen.EndMethod();
								
			ProcInfo flattenedDef = pi.GetFlattenedByParamProcDef();

			ImplementMethod(codeGen, flattenedDef);
        }
		
		/// <summary>
		/// Declares temp&lt;name&gt; for each output parameter to receive one chunk's value.
		/// </summary>
		private void DeclareCombinersVars(CSCodeGenenrator codeGen, ProcInfo pi)
        {
            int i = 1;
			foreach (Parameter param in pi.Params)
			{
				if (param.IsOutput)
				{
					codeGen.DeclareVar(param.TypeName, "temp" + param.Name);
                    i++;
				}
			}
		}

		/// <summary>
		/// Writes the non-list arguments, out parameters as "out temp&lt;name&gt;", and returns
		/// true when at least one was written so the slot list starts with a comma.
		/// </summary>
		private bool AppendOutputCombinerParams(ProcInfo pi, StringBuilder sb)
		{
			bool rval = false;

            int i = 1;
			foreach (Parameter param in pi.Params)
			{
                if (ProcInfo.IsList(param.Type))
                    continue;

                if (i > 1)
                {
					sb.Append(",");
                }

				if (param.IsOutput)
				{
					rval = true;
					sb.Append("out temp" + param.Name);
				}
				else
				{
					rval = true;
					sb.Append(param.Name);
				}

                i++;
			}

			return rval;
		}

		/// <summary>
		/// Combiner numbering follows the output parameters in Params order, as in DeclareCombiners
		/// and CombineOutputs, so combinerK always refers to the same parameter.
		/// </summary>
		private void BreakOnCompleted(CSCodeGenenrator codeGen, ProcInfo pi)
        {
            int i = 1;
			foreach (Parameter param in pi.Params)
			{
				if (param.IsOutput)
				{
					codeGen.StartIf("combiner" + i + ".Completed");
					codeGen.EmitBreak();
					codeGen.EndIf();
					i++;
				}
			}
		}

		/// <summary>
		/// Each output becomes the combination of the chunk's temp value and the running value.
		/// </summary>
		private void CombineOutputs(CSCodeGenenrator codeGen, ProcInfo pi)
        {
            int i = 1;
			foreach (Parameter param in pi.Params)
			{
				if (param.IsOutput)
				{
					codeGen.AssignVar(param.Name, "("+ param.TypeName +")combiner" + i + ".Combine(temp" + param.Name + "," + param.Name +")");
					i++;
				}
			}
		}

        /// <summary>
        /// Declares rvalCombiner and one combinerK per output parameter with their initial values.
        /// A missing combiner type is filled with BatchCombiner's default for that type and stored
        /// on the ProcInfo or Parameter, where it stays.
        /// </summary>
        private void DeclareCombiners(CSCodeGenenrator codeGen, ProcInfo pi)
        {
            string type;
            
			if (pi.ReturnType != typeof(void))
			{
				if (pi.OutputCombinerType == null)
				{
					pi.OutputCombinerType = BatchCombiner.GetDefaultBatchCombiner(pi.ReturnType);
				}

                if (pi.OutputCombinerType != null)
                {
                    type = GetTypeName(pi.OutputCombinerType);

                    codeGen.AssignVar(type + " rvalCombiner", "new " + type + "()");
                    codeGen.AssignVar("rval", "(" + GetTypeName(pi.ReturnType) + ")rvalCombiner.GetInitialValue();");
                }
			}

            int i = 1;
			foreach (Parameter param in pi.Params)
			{
				if (param.IsOutput)
				{
					if (param.BatchCombinerType == null)
					{
						param.BatchCombinerType = BatchCombiner.GetDefaultBatchCombiner(param.Type);
					}

					type = GetTypeName(param.BatchCombinerType);

					codeGen.AssignVar(type + " combiner" + i, "new " + type + "()");
					codeGen.AssignVar(param.Name, "(" + param.TypeName + ") combiner" + i + ".GetInitialValue();");
					i++;
				}
			}
        }

		/// <summary>
		/// Copies each output parameter's value back to its C# argument after execution. A NULL
		/// becomes null for nullable types and makes the generated code throw
		/// ValueTypeIsNullException for other value types.
		/// </summary>
		private static void PopulateParams(CSCodeGenenrator codeGen, ParameterList paramList)
		{
			foreach (Parameter param in paramList)
			{
				if (param.IsOutput)
				{
					codeGen.StartIf(param.Name + "OutParam.Value == DBNull.Value");

					if (IsNullable(param.Type))
					{
						codeGen.AssignVar(param.Name, "null");
					}
					else
					{
						codeGen.ThrowException("ValueTypeIsNullException", string.Format("{0} is a value type and may not be set to null", param.Name));						
					}

					codeGen.StartElse();
					codeGen.AssignVar(param.Name, "(" + GetTypeName(param.Type) + ") " + param.Name + "OutParam.Value");
					codeGen.EndIf();
				}
			}
		}

		/// <summary>
		/// Looks on the returned element type for public static methods returning that type and
		/// marked with RecordFactoryAttribute whose MethodName matches the DAL method or is unset.
		/// When several match, the last one found is kept.
		/// </summary>
		private static MethodInfo GetRecordFactoryMethodInfo(MethodInfo mi, Type returnObjectType)
		{
			MethodInfo rval = null;

			MethodInfo[] ml = returnObjectType.GetMethods(BindingFlags.Static | BindingFlags.Public);
			foreach (MethodInfo info in ml)
			{
				if (info.ReturnType == returnObjectType)
				{
                    object[] attributes = info.GetCustomAttributes(typeof(RecordFactoryAttribute), true);
					foreach (RecordFactoryAttribute factoryAttrib in attributes)
					{
						if (factoryAttrib.MethodName == mi.Name || !factoryAttrib.MethodNameSet)
						{
							rval = info;
						}
					}
				}
			}

			return rval;
		}


		/// <summary>
		/// Generate code that calls a static function that declares an instance of a type and 
		/// populates the field appropriately, as per a RecordFactoryAttribute attrribute 
		/// applied to a function in the owner type of recordFactory.
		/// </summary>
		/// <param name="codeGen">the code generator object</param>
		/// <param name="recordFactory">the MI for a "Factory" function, ie. one that's marked with the RecordFactoryAttribute attribute</param>
		/// <param name="varToAssign">the code text to assign the result of the factory method to, ie. "ret"</param>		
		private void GenerateRecordFactoryFieldAssignments(CSCodeGenenrator codeGen, MethodInfo recordFactory, string varToAssign)
		{
			List<string> parms = new List<string>();
            int numReaderFields = 0;
			// foreach of the parameters of the factory, generate code for it and
			// add an entry into the parameter list of it.
			foreach (ParameterInfo recordFactoryParameter in recordFactory.GetParameters())
			{
				// get field from reader and assign it (handle nulls from db correctly)
				numReaderFields++;
                // Locals p1, p2 and so on are declared per factory parameter and passed in the
                // same order. Example: Create(int id, string name) reads column "id" into p1 and
                // column "name" into p2, then assigns the result of Create(p1,p2).
                string paramName = "p" + numReaderFields;

                Type parameterType = recordFactoryParameter.ParameterType;

                string cast = GetTypeName(parameterType);
                codeGen.DeclareVar(cast, paramName);

				// there must be a column in the resultset that matches
				// exactly one of the fields of the return type, else the 
				// reader.GetOrdinal("colname") will fail with an exception.
				string columnIndex = "reader.GetOrdinal(\"" + recordFactoryParameter.Name + "\")";
				string statement = string.Format("reader.{0}({1})", ReaderGetMethodName(recordFactoryParameter.ParameterType), columnIndex);

				// Nullable parameter types check IsDBNull first; other value types are read
				// directly, and a NULL column then makes the typed reader call throw.
				if (IsNullable(recordFactoryParameter.ParameterType))
				{
					codeGen.StartIf("reader.IsDBNull(" + columnIndex + ")");
					codeGen.AssignVar(paramName, "null");
					codeGen.StartElse();
				}

                codeGen.AssignWithCast(paramName, cast, statement); 

				if (IsNullable(recordFactoryParameter.ParameterType))
				{
					codeGen.EndIf();
				}
				
				// add the parameter name to the parameter list for execution.
                parms.Add(paramName);
			}

			// we generate the code as to call the static function and ASSIGN its result to
			// the variable specified in varToAssign.
			codeGen.CallMethod(
				recordFactory.DeclaringType.Namespace.ToString() + "." + recordFactory.DeclaringType.Name + "." + recordFactory.Name,
				varToAssign + " = ",
				"",
				parms.ToArray());
            
		}

		private static bool IsFieldNullable(FieldInfo fi)
		{
			return IsNullable(fi.FieldType);
		}

		/// <summary>
		/// Reference types and Nullable&lt;T&gt; accept null; other value types do not. Example:
		/// string and int? are nullable, int and DateTime are not.
		/// </summary>
		internal static bool IsNullable(Type type)
		{
			if (!type.IsValueType)
			{
				return true;
			}

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				return true;
			}

			return false;
		}
        
		/// <summary>
		/// Reads the current reader row into the named target. A primitive type reads column 0;
		/// other types fill each public field except localised ones, by ColumnNumberAttribute index
		/// or by field name through GetOrdinal.
		/// </summary>
		private void GenerateFieldAssignments(CSCodeGenenrator codeGen, Type type, string objectName)
        {
			if (IsKnownPrimitiveType(type))
			{
				if (IsNullable(type))
				{
					codeGen.StartIf("reader.IsDBNull(0)");
					codeGen.AssignVar(objectName, "null");					
					codeGen.StartElse();
				}
				
				codeGen.AssignWithCast(objectName, GetTypeName(type), "reader." + ReaderGetMethodName(type) + "(0)");

				if (IsNullable(type))
				{
					codeGen.EndIf();
				}
			}
			else
			{
				foreach (FieldInfo fi in type.GetFields())
				{
					LocalisedColumnAttribute[] localisedColumnAttributes 
						= (LocalisedColumnAttribute[])fi.GetCustomAttributes(typeof(LocalisedColumnAttribute), false);					

					if (localisedColumnAttributes.Length == 1)
					{
						continue;
					}

					ColumnNumberAttribute[] all = (ColumnNumberAttribute[])fi.GetCustomAttributes(typeof(ColumnNumberAttribute), false);

					string id;

					if (all.Length == 1)
					{
						id = all[0].Id.ToString();
					}
					else
					{
						id = string.Format("reader.GetOrdinal(\"{0}\")", fi.Name);
					}

					string statement = string.Format("reader.{0}({1})", ReaderGetMethodName(fi.FieldType), id);
					ColumnNullAttribute[] nullAll = (ColumnNullAttribute[])fi.GetCustomAttributes(typeof(ColumnNullAttribute), false);
										
					// Null handling covers nullable field types and fields with
					// ColumnNullAttribute, whose Value text is emitted as the replacement instead
					// of null.
					if (IsFieldNullable(fi) || nullAll.Length == 1)
					{
						codeGen.StartIf("reader.IsDBNull(" + id + ")");
						codeGen.AssignVar(objectName + "." + fi.Name, nullAll.Length == 1 ? nullAll[0].Value : "null");
						codeGen.StartElse();
					}

					codeGen.AssignWithCast(objectName + "." + fi.Name, GetTypeName(fi.FieldType), statement);

					if (IsFieldNullable(fi) || nullAll.Length == 1)
					{
						codeGen.EndIf();
					}
				}
			}
		}

		/// <summary>
		/// Maps a CLR type to the IDataReader getter named in generated code; built once on first
		/// use.
		/// </summary>
		private Dictionary<Type, string> m_readerGetMethodName = null;
		
		/// <summary>
		/// Enums map through their underlying integer type, so an enum based on byte reads with
		/// GetByte. A type with no mapping is logged as an error and read with GetString.
		/// </summary>
		private string ReaderGetMethodName(Type t)
		{
			this.InitGetMethod();

			if (!m_readerGetMethodName.ContainsKey(t))
			{
				if (t.IsEnum)
				{
					return ReaderGetMethodName(Enum.GetUnderlyingType(t));
				}
				else
				{
					LogError("Missing mapping for type : " + t.Name + " (defaulting to String)");
					return "GetString";
				}
			}

			return m_readerGetMethodName[t];
		}

		/// <summary>
		/// Double-checked under SyncObject so concurrent first calls build the table only once.
		/// </summary>
		private void InitGetMethod()
		{
			if (m_readerGetMethodName == null)
			{
				lock (SyncObject)
				{
					if (m_readerGetMethodName == null)
					{
						m_readerGetMethodName = new Dictionary<Type, string>();

						m_readerGetMethodName[typeof(long)] = "GetInt64";
						m_readerGetMethodName[typeof(int)] = "GetInt32";
						m_readerGetMethodName[typeof(string)] = "GetString";
						m_readerGetMethodName[typeof(bool)] = "GetBoolean";
						m_readerGetMethodName[typeof(Guid)] = "GetGuid";
						m_readerGetMethodName[typeof(DateTime)] = "GetDateTime";
						m_readerGetMethodName[typeof(float)] = "GetFloat";
						m_readerGetMethodName[typeof(double)] = "GetDouble";
						m_readerGetMethodName[typeof(Int16)] = "GetInt16";
						m_readerGetMethodName[typeof(byte)] = "GetByte";
						m_readerGetMethodName[typeof(decimal)] = "GetDecimal";
						// byte[] uses GetValue, whose object result is cast in the generated code.
						m_readerGetMethodName[typeof(byte[])] = "GetValue";
						m_readerGetMethodName[typeof(Nullable<long>)] = "GetInt64";
						m_readerGetMethodName[typeof(Nullable<int>)] = "GetInt32";
						m_readerGetMethodName[typeof(Nullable<bool>)] = "GetBoolean";
						m_readerGetMethodName[typeof(Nullable<Guid>)] = "GetGuid";
						m_readerGetMethodName[typeof(Nullable<DateTime>)] = "GetDateTime";
						m_readerGetMethodName[typeof(Nullable<float>)] = "GetFloat";
						m_readerGetMethodName[typeof(Nullable<double>)] = "GetDouble";
						m_readerGetMethodName[typeof(Nullable<Int16>)] = "GetInt16";
						m_readerGetMethodName[typeof(Nullable<byte>)] = "GetByte";
					}
				}
			}
		}
		
		//------------------------------------
		private static string GetMD5(string filename)        
		{
			// Returns the 16-byte hash as 32 uppercase hex characters; used in the output file
			// name, so any change to the DAL assembly's bytes yields a new name.
			CodeProfiler.AttachFunctionParameter("filename", filename);

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read))
                {
                    byte[] data = md5.ComputeHash(fs);
                    StringBuilder sb = new StringBuilder ();

                    for (int i = 0; i < data.Length; i++)
                    {
				        sb.Append(data[i].ToString ("X2"));
                    }

                    return sb.ToString();
                }
            }
        }
	}

}
