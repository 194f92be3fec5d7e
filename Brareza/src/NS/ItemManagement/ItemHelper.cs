/*
 * Registers item classes and runs SQL from installation XML against the admin database. For
 * classes, ImportClassNodes reads each class element's attributes and calls the full RegisterClass
 * overload. That overload may check the type by reflection, then writes the class, replication and
 * hierarchy rows. It rebuilds the ClassInterface and ClassBaseClass rows, from reflection or from
 * the element's child XML, before committing. SQL import reads the serialization context to decide
 * whether it is installing and whether to reset connection options, then runs each applicable
 * statement under deadlock retry; failures go into ExceptionData entries that HandleImportFailures
 * logs or throws once the batch ends. ImportSqlObjectNodes picks a sqlObject's statements by
 * whether the named object already exists and passes them to the same statement importer.
 */
namespace Brareza.NS.ItemManagement
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Brareza.NS.ItemManagement.DataAccessLayer;
    using Diagnostics.Logging;
    using EventLog = Brareza.NS.Logging.EventLog;
    using Diagnostics.Utility;
	using NS.ContextManagement;
    using NS.Exceptions;
    using NS.Serialization;
    using Database;
	using NS.Utilities;
	using NS.DataAccessLayer;
    using NS.Installation;
    using NS.Installation.Bulk.Installers.Core;
    using System.Runtime.CompilerServices;
    using Profiling.CodeProfiling;

    #endregion

    public partial class ItemHelper
    {
        /// <summary>
        /// Pairs a failure with the SQL text or node label it came from, so HandleImportFailures
        /// can report both after the batch has finished.
        /// </summary>
        private class ExceptionData
        {
            public readonly Exception Ex;

            /// <summary>
            /// Holds either the failing SQL statement or an "Invalid node:" label built from the
            /// node's name attribute.
            /// </summary>
            public readonly string Data;

            public ExceptionData(Exception ex, string data)
            {
                this.Ex = ex;
                this.Data = data;
            }
        }

        /// <summary>
        /// ConnectionSettings reset sql
        /// </summary>
        static readonly string ResetConnectionSettingsSql =
            @"SET QUOTED_IDENTIFIER ON
SET ARITHABORT ON
SET NUMERIC_ROUNDABORT OFF
SET ANSI_WARNINGS ON
SET ANSI_PADDING ON
SET ANSI_NULLS ON
SET CONCAT_NULL_YIELDS_NULL ON
";

        /// <summary>
        /// Log category
        /// </summary>
        private static string LogCategory = "PlatformInterface.ItemHelper";


        #region XmlNode helpers
        /// <summary>
        /// An explicit prodGuid wins; otherwise the guid is parsed from the node's productGuid or
        /// solutionGuid child. If neither gives a guid, the classes are skipped with no log entry,
        /// and child text that is not a guid throws from the Guid constructor.
        /// </summary>
        public static void ImportClasses(XmlNode itemNode, Guid? prodGuid = null)
        {
            XmlNodeList nodes = itemNode.SelectNodes("classes/class");

            if ((nodes != null) && (nodes.Count > 0))
            {
                if (prodGuid == null)
                {
                    XmlNode node = GetProductGuidNode(itemNode);

                    if (node != null)
                        prodGuid = new Guid(node.InnerText);
                }

                if (prodGuid != null)
                {
                    // Installation itself is handed to CoreInstaller; this method only resolves
                    // which product the classes belong to.
                    CoreInstaller.InstallClassNodes(nodes, prodGuid.Value);
                }
            }
        }

        internal static XmlNode GetProductGuidNode(XmlNode itemNode)
        {
            // productGuid is preferred, solutionGuid is read only when no productGuid child
            // exists, and null comes back when neither is present.
            return (itemNode.SelectSingleNode("productGuid") ?? itemNode.SelectSingleNode("solutionGuid"));
        }
        #endregion



        #region Class registration
        /// <summary>
        /// Uses Guid.Empty as the product, so RegisterClass writes no replication row and
        /// invalidates no cached item.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void ImportClassNodes( XmlNodeList nodes)
        {
            ImportClassNodes(nodes, Guid.Empty);
        }

        /// <summary>
        /// Each class element is handled on its own. A missing guid, assembly or type logs a
        /// warning and skips the element. An exception while parsing one element is logged, and the
        /// loop moves on to the next. Only a null list throws out of the method.
        /// </summary>
        public static void ImportClassNodes(XmlNodeList nodes, Guid productGuid)
        {
            if (nodes == null)
            {
                EventLog.ReportError("The specified nodes parameter is null", LogCategory);
                throw new ArgumentNullException("nodes", "The specified nodes parameter is null");
            }

            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection attributeCollection = node.Attributes;
                // Nodes without an attribute collection, such as text or comment nodes in the
                // list, are passed over with no log entry.
                if (attributeCollection != null)
                {
                    try
                    {
                        // get all of the class definition properties
                        string guid = "";
                        string assembly = "";
                        string type = "";
                        string autoConfigure = "";
                        string replicable = "";
                        // Stays 0 when hierarchyDirection is absent or holds a word other than the
                        // four matched below; RegisterClass writes a direction only for the four
                        // enum values.
                        int hierarchy = 0;

                        foreach (XmlAttribute attr in attributeCollection)
                        {
                            switch (attr.Name)
                            {
                                case "guid":
                                    guid = attr.Value;
                                    break;
                                case "assembly":
                                    assembly = attr.Value;
                                    break;
                                case "type":
                                    type = attr.Value;
                                    break;
                                case "autoConfigure":
                                    autoConfigure = attr.Value;
                                    break;
                                case "replicable":
                                    replicable = attr.Value;
                                    break;
                                case "hierarchyDirection":
                                    // Matching is case-insensitive, so "Up" and "UP" both map to
                                    // MigrateUp.
                                    switch (attr.Value.ToLower())
                                    {
                                        case "notsupported":
                                            hierarchy = (int)HierarchyDirections.NotSupported;
                                            break;
                                        case "up":
                                            hierarchy = (int)HierarchyDirections.MigrateUp;
                                            break;
                                        case "down":
                                            hierarchy = (int)HierarchyDirections.MigrateDown;
                                            break;
                                        case "both":
                                            hierarchy = (int)HierarchyDirections.BothDirections;
                                            break;
                                    }
                                    break;
                            }
                        }

                        if ((guid.Length == 0) || (assembly.Length == 0) || (type.Length == 0))
                        {
                            EventLog.ReportWarning("The specified class element is invalid:\n" + node.OuterXml, "ImportHelper");
                            continue;
                        }

                        // A missing replicable attribute means replicable. A value bool.Parse
                        // rejects, such as "yes", throws, and the whole element is logged as
                        // failed.
                        if (string.IsNullOrEmpty(replicable))
                            replicable = "true";

                        // create a new class
                        Guid guidClass = new Guid(guid);

                        // See if we should do auto configuration
                        if (string.IsNullOrEmpty(autoConfigure))
                        {
                            // A null parentNode is fine here because the reflection path never
                            // reads it. Only the "false" branch passes the element, and then its
                            // interfaces and baseClasses children supply the rows instead of
                            // reflection.
                            RegisterClass(guidClass, assembly, type, true, null, productGuid, bool.Parse(replicable), hierarchy);
                        }
                        else if (autoConfigure.ToLower() == "false")
                        {
                            //register class with no base types or interfaces
                            RegisterClass(guidClass, assembly, type, false, node, productGuid, bool.Parse(replicable), hierarchy);
                        }
                        else
                        {
                            // Any autoConfigure value other than "false" in some casing, including
                            // "no" or "0", behaves like a missing attribute and turns reflection
                            // on.
                            RegisterClass(guidClass, assembly, type, true, null, productGuid, bool.Parse(replicable), hierarchy);
                        }
                    }
                    catch (Exception ex)
                    {
                        // RegisterClass logs its own failures, so this catch sees errors from
                        // reading the element, such as an invalid guid string or replicable value.
                        EventLog.ReportException(EventLog.SEVERITY_ERROR, "Failed to register item class:\n" + node.OuterXml, LogCategory, ex);
                    }
                }
            }
        }


        /// <summary>
        /// Shortest overload: reflection on, no product, replicable, hierarchy direction 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(Guid classGuid, string assembly, string type)
        {
            RegisterClass(classGuid, assembly, type, true, null, Guid.Empty, true, 0);
        }

        /// <summary>
        /// Reflection on with a product and replication flag; the hierarchy direction passed is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(Guid classGuid, string assembly, string type, Guid productGuid, bool replicable)
        {
            RegisterClass(classGuid, assembly, type, true, null, productGuid, replicable, 0);
        }

        /// <summary>
        /// No product, so no replication row is written; with autoConfigure false, parentNode must
        /// carry the interfaces and baseClasses children.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(Guid classGuid, string assembly, string type, bool autoConfigure, XmlNode parentNode)
        {
            RegisterClass(classGuid, assembly, type, autoConfigure, parentNode, Guid.Empty, true, 0);
        }

        /// <summary>
        /// Same as the full overload with 0 passed as the hierarchy direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(Guid classGuid, string assembly, string type, bool autoConfigure, XmlNode parentNode, Guid productGuid, bool replicable)
        {
            RegisterClass(classGuid, assembly, type, autoConfigure, parentNode, productGuid, replicable, 0);
        }

        /// <summary>
        /// All writes happen inside one admin database context, and Commit is reached only if every
        /// step before it succeeds. Any exception, including the validation failures thrown below,
        /// is caught and logged at error severity and not rethrown, so a failed registration still
        /// returns normally.
        /// </summary>
        public static void RegisterClass(Guid classGuid, string assembly, string type, bool autoConfigure, XmlNode parentNode, Guid productGuid, bool replicable, int hierarchyDirection)
        {
            try
            {
                // Guid.Empty counts as a missing class guid, the same as an empty assembly or type
                // string.
                if (String.IsNullOrEmpty(assembly)
                    || String.IsNullOrEmpty(type)
                    || classGuid == Guid.Empty)
                {
                    throw new BrireRenException(string.Format("Invalid class definition : {0}, {1} {2}", classGuid, assembly, type));
                }

                // see if we are doing auto configuration
                if (autoConfigure)
                {

                    // Loads the assembly by looking for it in the following locations in the specified order: 
                    //	1.	In the directory from which the application was loaded. 
                    //	2.	In the current directory.
                    //	3.	In directories specified by the DEVPATH environment variable.
                    // NOTE: If the assembly is in the GAC, it should be in the strong name format, to activate binding redirects from config file (hence GAC binding redirects)
                    Assembly classAssembly = Assembly.Load(assembly);

                    // Handle ThrowOnError situation for these methods internally
                    if (classAssembly == null)
                    {
                        throw new BrireRenException("Assembly is not found: " + assembly);
                    }

                    // Passing false makes GetType return null instead of throwing, so a missing
                    // type reaches the check below with a message naming the type and assembly.
                    Type classType = classAssembly.GetType(type, false);
                    if (classType == null)
                    {
						throw new BrireRenException("Type is not found: " + type + ", assemby=" + assembly);
                    }
                    // The guid being registered must equal the GUID the loaded type reports, so
                    // XML and code cannot disagree about a class's identity.
                    if (classType.GUID != classGuid)
                    {
                        throw new BrireRenException("Type GUID is different from the specified GUID for registration: " + type + ", assembly=" + assembly);
                    }
                }

                // The data access calls and the nested interface and base class imports all run
                // while this context is open; the final Commit makes their work part of one
                // registration.
                using (AdminDatabaseContext context = AdminDatabaseContext.GetContext(true))
                {
                    // update the class for the solution
                    ItemDataAccessLayer.Instance.spClassInsUpd(Guid: classGuid, Type: type, Assembly: assembly);

                    // The profile message is built only when profiling is on, which avoids the
                    // string concatenation otherwise.
                    if (EventLog.IsProfile)
                        EventLog.ReportProfile("Class registered: classGuid[" + classGuid.ToString() 
                        + "], assembly[" + assembly 
                        + "], type[" + type 
                        + "], replicable[" + replicable.ToString()
                        + "], hierarchyDirection[" + hierarchyDirection.ToString()
                        + "]");

                    // update the replication info for the solution class
                    if (productGuid != Guid.Empty)
                    {
                        // Replication info is written only for product-bound registrations. The
                        // product's cached Item is then removed, so its next load reads from
                        // storage instead of the cache.
                        ItemDataAccessLayer.Instance.spClassProductReplicationInsUpd(ClassGuid: classGuid, ProductGuid: productGuid, Replicable: replicable);

                        // need to invalidate any existing cached items in the cache for the product object
                        Item.InvalidateCachedItem(productGuid);
                    }

                    // A value outside these four enum members skips the direction write.
                    // NotSupported is stored as 0 and the others as their enum value.
                    if (hierarchyDirection == (int)HierarchyDirections.NotSupported
                        || hierarchyDirection == (int)HierarchyDirections.MigrateUp
                        || hierarchyDirection == (int)HierarchyDirections.MigrateDown
                        || hierarchyDirection == (int)HierarchyDirections.BothDirections)
                    {
                        ItemDataAccessLayer.Instance.spHierarchyClassDirectionInsUpd(ClassGuid: classGuid, Direction: hierarchyDirection == (int)HierarchyDirections.NotSupported ? 0 : hierarchyDirection);
                    }

                    // Interfaces are rebuilt before base classes. Both methods rethrow failures
                    // wrapped in BrireRenException, which lands in the catch below and skips
                    // Commit.
                    ImportClassInterfaces(assembly, type, autoConfigure, parentNode);
                    ImportClassBaseClasses(assembly, type, autoConfigure, parentNode);

                    context.Commit();
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException(EventLog.SEVERITY_ERROR, "Failed to register item class:\n class=" + classGuid.ToString() + ", assembly=" + assembly + ", type=" + type, LogCategory, ex);
            }
        }

        /// <summary>
        /// Takes the guid, assembly full name and type full name from the type itself, with no
        /// product and hierarchy direction 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(System.Type type)
        {
            RegisterClass(type.GUID, type.Assembly.FullName,
                type.FullName, true, null);
        }

        /// <summary>
        /// With autoConfigure false, parentNode supplies the interface and base class rows and the
        /// assembly is not loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void RegisterClass(System.Type type, bool autoConfigure, XmlNode parentNode)
        {
            RegisterClass(type.GUID, type.Assembly.FullName,
                type.FullName, autoConfigure, parentNode);
        }
        #endregion

        #region Base class logging
        /// <summary>
        /// Reflection-based overload: loads the type and needs no XML node.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void ImportClassBaseClasses(string strClassAssembly, string strClassType)
        {
            ImportClassBaseClasses(strClassAssembly, strClassType, true, null);
        }

        /// <summary>
        /// Replaces every ClassBaseClass row for the class in a single batch: one delete, then one
        /// insert per base type. Any failure is rethrown wrapped in BrireRenException.
        /// </summary>
        public static void ImportClassBaseClasses(string strClassAssembly, string strClassType, bool autoConfigure, XmlNode parentNode)
        {
            try
            {
                // One command text holds the delete and every insert, so the whole replacement
                // reaches the server in a single ExecuteNonQuery call; 2048 is only the builder's
                // starting capacity.
                StringBuilder query = new StringBuilder(2048);

                // first delete all of the previous entries for this class
                query.Append("delete from [ClassBaseClass] where [ClassGuid]=@ClassGuid ");

                if (autoConfigure)
                {
                    // Loads the assembly by looking for it in the following locations in the specified order: 
                    //	1.	In the directory from which the application was loaded. 
                    //	2.	In the current directory.
                    //	3.	In directories specified by the DEVPATH environment variable.
                    // NOTE: If the assembly is in the GAC, it should be in the strong name format, to activate binding redirects from config file (hence GAC binding redirects)
                    Type classType = Assembly.Load(strClassAssembly).GetType(strClassType);

                    // Rows are keyed by the GUID reflection reports for the loaded class, not by a
                    // guid passed to RegisterClass.
                    Guid classGuid = classType.GUID;
                    // The walk starts at the class itself, so depth 0 is its own row. For C
                    // deriving from B deriving from object, it writes C at 0, B at 1 and
                    // System.Object at 2.
                    Type baseType = classType;

                    int depth = 0;

                    using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
                    using (SqlCommand command = (SqlCommand)db.CreateCommand())
                    {
                        // Ends once BaseType returns null, which is after System.Object has been
                        // written.
                        while (baseType != null)
                        {
                            // Types whose namespace starts with "System" are exempt from the
                            // GuidAttribute warning, and the warning never stops the row from
                            // being written.
                            if (!baseType.Namespace.StartsWith("System"))
                            {
                                if (!IsGuidCustomAttribute(baseType))
                                {
                                    // Create Warning
									EventLog.ReportWarning(string.Format("{0} class definition does not have the custom Guid attribute defined. It must be defined!", baseType.FullName));
                                }
                            }

                            // Each depth gets its own parameter name, such as @BaseClassGuid0 and
                            // @BaseClassGuid1, so the inserts in one batch do not collide.
                            string refClassGuid = String.Format(@"@BaseClassGuid{0}", depth);

                            // now create new entries
                            query.Append(string.Format(
                                "insert into [ClassBaseClass] ([ClassGuid], [BaseClassGuid], [Depth]) values (@ClassGuid, {0}, {1}) ", refClassGuid, depth));

                            // add a parameter for the base class guid
                            command.Parameters.Add(refClassGuid, SqlDbType.UniqueIdentifier).Value = baseType.GUID;
                            baseType = baseType.BaseType;
                            depth++;
                        }

                        // before executing the entire query, add the class guid as a param
                        command.Parameters.Add("@ClassGuid", SqlDbType.UniqueIdentifier).Value = classGuid;

                        // The text is complete only here, after the loop has appended every insert
                        // and added the shared @ClassGuid parameter.
                        command.CommandText = query.ToString();

                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Without reflection the element must have a baseClasses child. If it is
                    // missing, SelectSingleNode returns null and the resulting exception is
                    // wrapped by the catch below.
                    XmlNodeList nodes = parentNode.SelectSingleNode("baseClasses").SelectNodes("./baseClass");

                    // The class guid comes from the element's guid attribute instead of a loaded
                    // type.
                    Guid classGuid = new Guid(parentNode.Attributes["guid"].Value);

                    using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
                    using (SqlCommand command = (SqlCommand)db.CreateCommand())
                    {
                        // Depths come from each baseClass element and must be distinct, because a
                        // repeated depth adds a second parameter with the same name. With no
                        // baseClass elements only the delete runs, leaving the class with no rows.
                        foreach (XmlNode baseNode in nodes)
                        {
                            // A depth that is not an integer makes Int32.Parse throw before
                            // anything is executed, so the existing rows stay.
                            int depth = Int32.Parse(baseNode.Attributes["depth"].Value);
                            Guid baseClassGuid = new Guid(baseNode.Attributes["guid"].Value);

                            string refClassGuid = String.Format(@"@BaseClassGuid{0}", depth);

                            // now create new entries
                            query.Append(string.Format(
                                "insert into [ClassBaseClass] ([ClassGuid], [BaseClassGuid], [Depth]) values (@ClassGuid, {0}, {1}) ", refClassGuid, depth));

                            // add a parameter for the base class guid
                            command.Parameters.Add(refClassGuid, SqlDbType.UniqueIdentifier).Value = baseClassGuid;
                        }

                        command.Parameters.Add("@ClassGuid", SqlDbType.UniqueIdentifier).Value = classGuid;

                        command.CommandText = query.ToString();

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Loading, parsing and SQL errors all surface as BrireRenException, with the
                // original exception as the inner one.
                throw new BrireRenException("Unable to update entries into the ClassBaseClass table", ex);
            }
        }

        /// <summary>
        /// Returns true when the attribute check throws an BrireRenException, so no warning is raised in
        /// that case.
        /// </summary>
        private static bool IsGuidCustomAttribute(Type baseType)
        {
            try
            {
                // Passing false excludes inherited attributes, so each type in the chain must
                // carry its own GuidAttribute to avoid the warning.
                var attribute = baseType.GetCustomAttributes(typeof(GuidAttribute), false);

                return (attribute.Length > 0);
            }
            catch (BrireRenException aeEx)
            {
                EventLog.ReportException("Failed to get Base Type attribute for: " + baseType, aeEx);
            }

            return true;
        }
        #endregion

        #region Interface logging
        /// <summary>
        /// Reflection-based overload: loads the type and needs no XML node.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static void ImportClassInterfaces(string strClassAssembly, string strClassType)
        {
            ImportClassInterfaces(strClassAssembly, strClassType, true, null);
        }

        /// <summary>
        /// Unlike the base class import, this runs a delete and then one prepared insert per
        /// interface as separate commands. The insert reuses the same two parameter objects,
        /// changing their values between executions.
        /// </summary>
        public static void ImportClassInterfaces(string strClassAssembly, string strClassType, bool autoConfigure, XmlNode parentNode)
        {
            try
            {
                Type[] interfaceTypes = null;
                Guid classGuid;
                ArrayList arrayEngInstanceInterface = null;

                if (autoConfigure)
                {
                    // Loads the assembly by looking for it in the following locations in the specified order: 
                    //	1.	In the directory from which the application was loaded. 
                    //	2.	In the current directory.
                    //	3.	In directories specified by the DEVPATH environment variable.
                    // NOTE: If the assembly is in the GAC, it should be in the strong name format, to activate binding redirects from config file (hence GAC binding redirects)
                    Type classType = Assembly.Load(strClassAssembly).GetType(strClassType);
                    classGuid = classType.GUID;

                    // GetInterfaces also returns interfaces inherited from base types and from
                    // other interfaces, so each one is stored directly against this class.
                    interfaceTypes = classType.GetInterfaces();
                }
                else
                {
                    // Needs an interfaces child, and every interface element needs a guid
                    // attribute. A bad or missing value throws while building the list, before any
                    // database work, so the existing rows stay.
                    XmlNodeList nodes = parentNode.SelectSingleNode("interfaces").SelectNodes("./interface");
                    classGuid = new Guid(parentNode.Attributes["guid"].Value);

                    arrayEngInstanceInterface = new ArrayList();

                    foreach (XmlNode interfaceNode in nodes)
                    {
                        arrayEngInstanceInterface.Add(new Guid(interfaceNode.Attributes["guid"].Value));
                    }
                }

                using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
                {
                    // The delete runs first, so registering the same class again replaces its
                    // interface rows instead of adding duplicates.
                    SqlCommand command = (SqlCommand)db.CreateCommand("delete from [ClassInterface] where [ClassGuid]=@ClassGuid");
                    command.Parameters.Add("@ClassGuid", SqlDbType.UniqueIdentifier).Value = classGuid;
                    // remove the existing entries for the class
                    command.ExecuteNonQuery();

                    // update the class for the solution
                    SqlCommand command2 = (SqlCommand)db.CreateCommand(@"
							insert into [ClassInterface] ([ClassGuid], [InterfaceGuid])
								values (@ClassGuid, @InterfaceGuid) ");
                    SqlParameter guidClassParam = command2.Parameters.Add("@ClassGuid", SqlDbType.UniqueIdentifier);
                    SqlParameter interfaceGuidParam = command2.Parameters.Add("@InterfaceGuid", SqlDbType.UniqueIdentifier);

                    // Prepare runs once after both parameters are declared; only their values
                    // change on later executions.
                    command2.Prepare();

                    // The class guid is the same for every insert; only interfaceGuidParam changes
                    // in the loops below.
                    guidClassParam.Value = classGuid;

                    if (autoConfigure)
                    {
                        // from the collection of interfaces, add any interface types we have already defined as an engine instance type
                        foreach (Type interfaceType in interfaceTypes)
                        {
                            interfaceGuidParam.Value = interfaceType.GUID;

                            command2.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // An empty interfaces element leaves the class with no ClassInterface rows
                        // after the delete.
                        foreach (Guid interfaceItem in arrayEngInstanceInterface)
                        {
                            interfaceGuidParam.Value = interfaceItem;

                            command2.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure surfaces as BrireRenException, with the original exception as the
                // inner one.
                throw new BrireRenException("Unable to update entries into the ClassInterface table", ex);
            }
        }
        #endregion

        #region Sql import
        /// <summary>
        /// Runs the fixed SET statements declared at the top of the class on the current
        /// connection, restoring session options such as ANSI_NULLS and QUOTED_IDENTIFIER. The
        /// callers run it only when the serialization context has the
        /// SqlObjectResetConnectionSettings parameter.
        /// </summary>
        private static void ResetConnectionSettings()
        {
            DatabaseAbilities.ExecuteNonQuery(ResetConnectionSettingsSql);
        }

        /// <summary>
        /// delayedFailures is passed by ref because the list is created on first use here. With
        /// forceException or suppression on, the exception joins the delayed list for
        /// HandleImportFailures; otherwise it is only logged as a warning.
        /// </summary>
        static void LogInvalidSqlNode(XmlNode node, string prefix, bool forceException, ref List<ExceptionData> delayedFailures)
        {
            var message = prefix + ": [" + node.NodeType.ToString() + "]";
            // Adds the install operations in progress, one per line, so the message shows where
            // the bad node came from.
            var currentOps = InstallOperationContext.CurrentOperations("\n ");
            if (!String.IsNullOrEmpty(currentOps))
                message += currentOps;

            var exception = new BrireRenItemImportException(message);
            if (forceException || ProductConfigurationWorker.SuppressSqlExceptions)
            {
                if (delayedFailures == null)
                    delayedFailures = new List<ExceptionData>(4);

                // The label names the node by its name attribute, falling back to the element
                // name.
                delayedFailures.Add(new ExceptionData(exception, "Invalid node: " + XmlHelper.GetAttr(node, "name", node.Name)));
            }
            else
            {
                EventLog.ReportException(EventLog.SEVERITY_WARNING, message, exception);
            }
        }

        /// <summary>
        /// installing is true only in Install or Upgrade mode, and the connection reset only when
        /// the SqlObjectResetConnectionSettings key is present; with no serialization context both
        /// are false.
        /// </summary>
        public static void ImportSqlNodes(XmlNodeList nodes)
        {
            // A non-null empty list returns before the context is read.
            if ((nodes != null) && (nodes.Count <= 0))
                return;

            SerializationContext sc = SerializationContext.GetContext();
            bool installing =
                   (sc != null)
                && ((sc.Mode == SerializationMode.Install)
                    || (sc.Mode == SerializationMode.Upgrade));

            // #RS-72166 additional reset may skewing formerly set connection settings
            bool resetConnection = ((sc != null) && sc.Parameters.ContainsKey("SqlObjectResetConnectionSettings"));

            ImportSqlNodes(nodes, installing, resetConnection);
        }

        /// <summary>
        /// Returns the first CDATA child and ignores any text or elements around it; gives null for
        /// a null node or one without CDATA.
        /// </summary>
        static private XmlCDataSection GetCdata(XmlNode node)
        {
            if (node == null)
                return null;

            foreach (XmlNode childNode in node.ChildNodes)
            {
                XmlCDataSection cdata = childNode as XmlCDataSection;
                if (cdata != null)
                    return cdata;
            }

            return null;
        }

        /// <summary>
        /// Runs each statement node in its own deadlock-retried transaction, all inside one shared
        /// admin context. Empty statements are always delayed. Execution errors are rethrown at
        /// once unless installing with SQL exceptions suppressed, and then they are delayed too.
        /// HandleImportFailures logs or throws everything delayed, and the finally block reports
        /// the counts either way.
        /// </summary>
        internal static void ImportSqlNodes(XmlNodeList nodes, bool installing, bool resetConnection)
        {
            using (var profiler = CodeProfiler.StartProfiling(LogCategory, "ImportSqlNodes"))
            {
                // The null check lets profiling be off without attaching anything.
                if (profiler != null)
                {
                    profiler.AttachCount("nodes", nodes);
                    profiler.AttachTrue("installing", installing);
                    profiler.AttachTrue("resetConnection", resetConnection);
                }

                if ((nodes != null) && (nodes.Count <= 0))
                    return;

                var startTime = DateTime.UtcNow;
                int invalidCount = 0;
                int skippedCount = 0;
                string logComponent = LogCategory + ".ImportSqlNodes";

                // Created on first failure; it stays null when nothing fails, which
                // HandleImportFailures treats as no failures.
                List<ExceptionData> delayedFailures = null;

                try
                {
                    EventLog.ReportInfo("Operation started: Importing sql nodes: # " + (nodes != null ? nodes.Count : 0).ToString()
                        + ", installing=" + installing.ToString(), logComponent);

                    using (DatabaseContext<AdminDatabaseContext>.GetContext())
                    {
                        foreach (XmlNode node in nodes)
                        {
                            // Nodes that IsApplicable rejects are counted as skipped and logged,
                            // not treated as failures.
                            if (!DatabaseAbilities.IsApplicable(node))
                            {
                                EventLog.ReportWarning("Non-applicable node passed for SQL node import: \n" + NsResponseOps.SafeMax(node.OuterXml, 1024, true), logComponent);
                                ++skippedCount;
                                continue;
                            }

                            // try to get CDATA, if exists ignore other children and fallback
                            string sql = GetCdata(node)?.Data.Trim() ?? node.InnerText.Trim();
                            // sql comes from the first CDATA child when there is one, otherwise
                            // from all inner text. Both are trimmed, so a whitespace-only node
                            // counts as empty.
                            if (string.IsNullOrEmpty(sql))
                            {
                                // Passing true forces the node into the delayed failures. The
                                // batch keeps going, but at the end it fails on that node unless
                                // installing with suppression on.
                                LogInvalidSqlNode(node, "Invalid or empty node passed for SQL node import", true, ref delayedFailures);
                                ++invalidCount;
                                continue;
                            }

                            try
                            {
                                // #RS-72166 additional reset may skewing formerly set connection settings
                                // it would be 'better' to have all sql isolated
                                // but it will add unexpected effects to Upgrade or ApplyUpdate
                                // I think something like 'best practice' like reset connection setting before significant sql objects delivery will do
                                if (resetConnection)
                                    ResetConnectionSettings();

                                if (EventLog.IsProfile)
                                    EventLog.ReportProfile("Executing SQL: \n" + NsResponseOps.SafeMax(sql, 1024, true), logComponent);

                                // Each statement runs in its own transaction and is retried on
                                // deadlock. The lambda does not use the supplied context and runs
                                // the SQL through DatabaseAbilities directly.
                                AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                                    DatabaseAbilities.ExecuteNonQuery(sql), "Importing SQL node.", logComponent);
                            }
                            catch (Exception ex)
                            {
                                // Outside install or upgrade, or with suppression off, the first
                                // execution error propagates at once and the remaining nodes are
                                // not run; the finally block still logs the counts.
                                if (!installing || !ProductConfigurationWorker.SuppressSqlExceptions)
                                    throw;

                                if (delayedFailures == null)
                                    delayedFailures = new List<ExceptionData>(1);

                                delayedFailures.Add(new ExceptionData(ex, sql));
                            }
                        }

                        // Reached only when the loop finishes; during install with suppression on,
                        // it just logs each delayed failure and returns.
                        HandleImportFailures(delayedFailures, installing);
                    }
                }
                finally
                {
                    // Three nodes where one is not applicable, one is empty and one fails while
                    // installing with suppression report skipped=1, invalid=1, failed=2. The
                    // failed count includes every delayed entry, the empty node among them.
                    EventLog.ReportInfo("Operation completed: Importing sql nodes: # " + nodes.Count.ToString()
                        + ", invalid=" + invalidCount.ToString()
                        + ", skipped=" + skippedCount.ToString()
                        + ", failed=" + (delayedFailures?.Count ?? 0).ToString()
                        + ", total time=" + (DateTime.UtcNow - startTime).ToString(), logComponent);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="failures"></param>
        private static void HandleImportFailures(List<ExceptionData> failures, bool installing)
        {
            // Only logs when installing with suppression on. Otherwise a single failure is
            // rethrown with its exception as the inner one, and several are merged into one
            // message.
            if (failures == null || failures.Count <= 0)
                return;

            if (installing && ProductConfigurationWorker.SuppressSqlExceptions)
            {
                foreach (var failure in failures)
                    EventLog.ReportException("*** SQL Failure Suppressed ***", failure.Ex);

                return;
            }

            // The failed SQL or node label is added to the message, and the original exception
            // becomes the inner one.
            if (failures.Count == 1)
                throw new BrireRenItemImportException("A failure occurred while importing SQL nodes. Failed sql:" + failures[0].Data, failures[0].Ex);

            //
            // create log entry for failures
            StringBuilder sb = new StringBuilder("Multiple failures occurred while importing SQL nodes: \n");

            // Failures are numbered from 1, and each block lists the SQL and the full exception
            // text, because the exception thrown below has no inner exception.
            int n = 0;
            foreach (var failure in failures)
            {
                sb.AppendLine("Failure " + (++n).ToString() + ":");
                sb.AppendLine("Failed sql:" + failure.Data);
                sb.AppendLine(failure.Ex.ToString());
                sb.AppendLine();
            }

            throw new BrireRenItemImportException(sb.ToString());
		}

		public static void ImportSql(XmlNode itemNode)
        {
            // sqlObject entries whose postImport attribute is not "true", including those without
            // it, are installed before the plain database/sql statements.
            CoreInstaller.InstallSqlObjectNodes(itemNode.SelectNodes("sqlObjects/sqlObject[@postImport != 'true' or not(@postImport)]"));

            CoreInstaller.InstallSqlNodes(itemNode.SelectNodes("database/sql"));
        }

        /// <summary>
        /// Counts rows with a matching name in the table named by the node's systable attribute,
        /// with sysobjects passed as the fallback. The table name is concatenated into the command
        /// text, so it may hold only letters, digits, underscores, dots and square brackets, as in
        /// "sys.objects" or "[dbo].[t1]". Anything else throws before a query runs.
        /// </summary>
        private static bool IsExistingSqlObjectImpl(XmlNode node, string name)
        {
            var systable = XmlHelper.GetAttr(node, "systable", "sysobjects");

            if (systable == null || !Regex.IsMatch(systable, @"^[A-Za-z0-9_\.\[\]]+$"))
                throw new BrireRenException("Invalid system table name: " + systable);

            // The name goes in as the @name parameter, and the object counts as existing when at
            // least one row matches.
            return (DatabaseAbilities.ExecuteScalarInt("select count(*) from " + systable + " where name = @name", 0, "@name", name) > 0);

        }

        public static bool IsExistingSqlObject(XmlNode node, string name)
        {
            // Retries the lookup on deadlock through PerformWithDeadlockRetry and returns its
            // result.
            return AdminDatabaseContext.PerformWithDeadlockRetry(ctx =>
                IsExistingSqlObjectImpl(node, name), "Checking SQL object existense", LogCategory + ".IsExistingSqlObject");
        }

        /// <summary>
        /// For each applicable, named sqlObject, picks which sqlStatement children to run from the
        /// object's exists attribute and a live existence check. It passes them to ImportSqlNodes
        /// with the same installing and reset flags. Errors are logged per object and the loop goes
        /// on, so a failure thrown by the statement importer stops only that object's remaining
        /// statements.
        /// </summary>
        public static void ImportSqlObjectNodes(XmlNodeList nodes)
        {
            using (var profiler = CodeProfiler.StartProfiling(LogCategory, "ImportSqlObjectNodes"))
            {
                if (profiler != null)
                    profiler.AttachCount("nodes", nodes);

                // Same flag rules as the public ImportSqlNodes: install or upgrade mode, and the
                // presence of the reset parameter key.
                SerializationContext sc = SerializationContext.GetContext();
                bool installing =
                       (sc != null)
                    && ((sc.Mode == SerializationMode.Install)
                        || (sc.Mode == SerializationMode.Upgrade));

                // #RS-72166 additional reset may skewing formerly set connection settings
                bool resetConnection = (sc != null) && sc.Parameters.ContainsKey("SqlObjectResetConnectionSettings");

                using (var dbContext = DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    foreach (XmlNode sqlObjNode in nodes)
                    {
                        if (!DatabaseAbilities.IsApplicable(sqlObjNode))
                        {
                            EventLog.ReportWarning("Non-applicable node passed fow SQL node import: \n" + NsResponseOps.SafeMax(sqlObjNode.OuterXml, 1024, true),
                                LogCategory + ".ImportSqlNodes");
                            continue;
                        }

                        var name = XmlHelper.GetAttr(sqlObjNode, "name", string.Empty);
                        // The name is required because the existence check queries by it.
                        if (string.IsNullOrEmpty(name))
                        {
                            EventLog.ReportWarning("The SQL node does not have name and will be skipped: \n" + NsResponseOps.SafeMax(sqlObjNode.OuterXml, 1024, true),
                                LogCategory + ".ImportSqlObjectNodes");
                            continue;
                        }

                        try
                        {
                            // When reset is on, the settings are reset here and again by
                            // ImportSqlNodes before each statement.
                            if (resetConnection)
                                ResetConnectionSettings();

                            XmlNodeList statementNodes;
                            var exists = XmlHelper.GetAttr(sqlObjNode, "exists", string.Empty);
                            // exists="both" on the object runs every sqlStatement without querying
                            // the database. Otherwise an existing object runs statements marked
                            // exists "true" or "both", and a missing one runs those marked "false"
                            // or "both". Statements without an exists attribute are chosen only in
                            // the "both" case.
                            if (exists == "both")
                                statementNodes = sqlObjNode.SelectNodes("./sqlStatement");
                            else if (IsExistingSqlObject(sqlObjNode, name))
                                statementNodes = sqlObjNode.SelectNodes("./sqlStatement[@exists='true' or @exists='both']");
                            else
                                statementNodes = sqlObjNode.SelectNodes("./sqlStatement[@exists='false' or @exists='both']");

                            // A sqlObject whose statements all fail to match is skipped silently;
                            // the warning is only for an object with no sqlStatement children at
                            // all.
                            if ((statementNodes == null) || (statementNodes.Count <= 0))
                            {
                                if (sqlObjNode.SelectSingleNode("./sqlStatement") == null)
                                {
                                    EventLog.ReportWarning("Xml node with no sqlStatement(s) passed for the import: \n" + NsResponseOps.SafeMax(sqlObjNode.OuterXml, 1024, true),
                                        LogCategory + ".ImportSqlObjectNodes");
                                }
                                continue;
                            }

                            // The nested call starts its own profiler and context inside the one
                            // opened above and applies its own failure handling to these
                            // statements.
                            ImportSqlNodes(statementNodes, installing, resetConnection);
                        }
                        catch (Exception ex)
                        {
                            // Logged without rethrowing, so the import continues with the next
                            // sqlObject.
                            EventLog.ReportException(EventLog.SEVERITY_ERROR, "Error while importing SQL object: " + name, ex);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
