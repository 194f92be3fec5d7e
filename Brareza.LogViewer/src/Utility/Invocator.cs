/*
 * Reflection helpers for calling methods and reading or writing members by name. Methods are found
 * case-insensitively on a type and all its base types. The first one whose parameter count matches
 * and whose parameter types accept the arguments' runtime types is invoked, and errors from the
 * target are rethrown unwrapped. Get and Set accept dotted paths, resolving each segment on the
 * runtime type of the value found before it, and try a property before a field.
 */
namespace Brareza.LogViewer.Utility {
    using System;
    using System.Reflection;
    using System.Collections;
    using System.Collections.Generic;

    public static class Invocator {
        #region filter
        private static bool filterNameNoCase(MemberInfo mi, object oCriteria) {
            // The comparison ignores case and uses the current culture.
            return string.Compare(mi.Name, (string)oCriteria, true) == 0;
        }
        #endregion
        #region Members
        /// <summary>
        /// This field is public and writable. FindMembers, Get and the two short Set overloads all
        /// read it, so changing it changes what they can see. IgnoreCase makes property and field
        /// names in Get and Set case-insensitive.
        /// </summary>
        public static BindingFlags DefaultBindingFlags =
            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        #region FindMembers
        public static IEnumerable<MemberInfo> FindMembers(Type t, MemberTypes mt, string name) {
            // Walks BaseType explicitly, so an inherited member can be yielded once for each level
            // it is visible from.
            for(var tt=t;tt!=null;tt=tt.BaseType)
                foreach(var r in tt.FindMembers(mt, DefaultBindingFlags, filterNameNoCase, name))
                    yield return r;
        }
        #endregion
        #region InvokeTypeMethod
        public static object InvokeTypeMethod(Type oType, object oObject, bool bThrow, string sName, params object[] arParams) {
            try {
				// With no type given, the object's runtime type is used, so a caller can pass just
				// an instance.
				if (oType == null && oObject != null)
	                oType = oObject.GetType();
                var mi = FindBestMatchMember(oType, sName, null, arParams);
                if (mi == null){
                    if (bThrow)
                        throw new NotImplementedException($"{oType.Name}.{sName}: no method found");
                    return null;
                }
                if (!(mi is MethodInfo)) {
                    if (bThrow)
                        throw new NotImplementedException($"{oType.Name}.{sName}: is not method");
                    return null;
                }
                return ((MethodInfo) mi).Invoke(oObject, arParams);
            } catch(TargetInvocationException tie) {
                throw tie.InnerException ?? tie;
            }
        }
        /// <summary>
        /// Takes the first candidate with no ranking. A null argument matches any parameter, and
        /// every other argument must be assignable to its parameter. So ("x", 5) fits both
        /// Foo(string, int) and Foo(object, object), whichever is found first. A params array is
        /// not expanded, so argument and parameter counts must be equal.
        /// </summary>
        private static MemberInfo FindBestMatchMember(Type t, string name, object o, params object[] arParams) {
            foreach(MethodInfo mi in FindMembers(t, MemberTypes.Method, name)) {
                var pis = mi.GetParameters();
                if (arParams.Length == 0 && pis.Length == 0)
                    return mi;
                if (arParams.Length != pis.Length) continue;
                bool bNotMatch = false;
                for (var i = 0; i < pis.Length && !bNotMatch; i++) {
                    if (arParams[i] == null) 
						continue; // null - SUCCESS
					var tParam = arParams[i].GetType();
                    // The parameter type must accept the argument type, including interfaces it
                    // implements.
                    if (!pis[i].ParameterType.IsAssignableFrom(tParam))
                        bNotMatch = true;
                }
                if (bNotMatch) continue;
                return mi;
            }
            return null;
        }
        /// <summary>
        /// Throws NotImplementedException when no method matches.
        /// </summary>
        public static object InvokeTypeMethod(Type oType, object oObject, string sName, params object[] arParams) {
            return InvokeTypeMethod(oType, oObject, true, sName, arParams);
        }
        #endregion InvokeTypeMethod
        #region InvokeObjectMethod
        public static object InvokeObjectMethod(object oObject, bool bThrow, string sName, params object[] arParams) {
            return InvokeTypeMethod(oObject.GetType(), oObject, bThrow, sName, arParams);
        }
        public static object InvokeObjectMethod(object oObject, string sName, params object[] arParams) {
            return InvokeObjectMethod(oObject, true, sName, arParams);
        }
        #endregion InvokeObjectMethod
        #region GetProperty
        public static object GetProperty(object oObject, string sName) {
            var t = oObject.GetType();
            // Type.GetProperty without flags sees only public properties and matches the name
            // case-sensitively, unlike Get.
            var pi = t.GetProperty(sName);
            if (pi == null)
                return null;
            return pi.GetValue(oObject, null);
        }
        #endregion
        #region Invoke, Call
        public static object Invoke(MethodInfo pi, object o, params object[] arParams) {
            // A TargetInvocationException from the target is not unwrapped here.
            return pi.Invoke(o, arParams);
        }
        #endregion
        #region Get, Set Invoke functions
        public static object Get(Type t, object o, out bool found, string sName) {
            found = false;
            if (t != null) {
                // For "A.B.C", each segment is resolved on the runtime type of the previous value.
                // found false means a segment name was not found. A null value along the path
                // returns null with found still true. A leading dot is not treated as a path.
                if (sName.IndexOf('.') > 0) {
                    foreach(string n in sName.Split('.')) {
                        o = Get(t, o, out found, n);
                        if (!found || o == null)
                            return null;
                        t = o.GetType();
                    }
                    return o;
                }
                var pi = t.GetProperty(sName, DefaultBindingFlags);
                if (pi != null) {
                    found = true;
                    return pi.GetValue(o, null);
                }
                var fi = t.GetField(sName, DefaultBindingFlags);
                if (fi != null) {
                    found = true;
                    return fi.GetValue(o);
                }
            }
            return null;
        }
        /// <summary>
        /// Sets a static property or field, since no instance is passed.
        /// </summary>
        public static bool Set(Type t, string sName, object v) {
            return Set(null, sName, v, t, DefaultBindingFlags, false);
        }
        /// <returns>true if property or field targetObject was set</returns>
        public static bool Set(object o, string sName, object v) {
            if(o!=null) {
                var t = o.GetType();
                return Set(o, sName, v, t, DefaultBindingFlags, false);
            }
            return false;
        }
        public static bool Set(object o, string sName, object v, Type t, BindingFlags flags, bool noConvert) {
            // All segments but the last are read with Get, and the last one is set on the object
            // they lead to. A missing segment or a null value on the way returns false.
            if (sName.IndexOf('.') > 0) {
                var ar = sName.Split('.');
                bool found = true;
                for (var i = 0; i < ar.Length - 1; i++) {
                    o = Get(t, o, out found, ar[i]);
                    if (!found || o == null) 
                        return false;
                    t = o.GetType();
                }
                sName = ar[ar.Length-1];
            }
            var pi = t.GetProperty(sName, flags);
            if (pi != null) {	// propertyInfo exists
                // Unless noConvert is set, the value goes through Convert.ChangeType with the
                // current culture, so "42" can set an int property. A value that cannot be
                // converted throws.
                pi.SetValue(o, noConvert ? v : Convert.ChangeType(v, pi.PropertyType), null);
                return true;
            }
            var fi = t.GetField(sName, flags);
            if (fi != null) {
                fi.SetValue(o, noConvert ? v : Convert.ChangeType(v, fi.FieldType));
                return true;
            }
            return false;
        }
        #endregion
        #endregion Members
    }
}
