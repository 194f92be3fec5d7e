using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Microsoft.Win32;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// Provides a way to distinguish versioned items (TaskInstance and TaskTemplate)
	/// from the old TaskManagementItem class. This is important when saving data,
	/// because some settings are different for versioned items vs. non-versioned
	/// (Inherits from Item vs. ManagementItem, pick up generic stuff vs. not, etc.)
	//  The easiest way to test for this is with the hierarchy checks - but
	//  this is quicker and more appropriate.
	/// </summary>
	[System.Runtime.InteropServices.Guid("7F0DE996-E541-47EF-AB1B-39AB50ED52CA")]
	public class VersionItemBase :ManagementItem
	{
		#region registry strings for the type lists.


		private const string TaskManagementKey = @"SOFTWARE\Brareza\eXpress\TaskManagement";
		private const string TypeListValueName = "ShouldSaveUnmodifedVersion";
		private const string NonInterruptableListValueName = "ShouldNotBeInterruptable";
		#endregion

		#region Task Type List
		/// <summary>
		/// Both lists load once in the static initializer, on first use of this class; registry
		/// changes made after that are not seen until the process restarts.
		/// </summary>
		private static readonly ICollection<Guid> TypeClassList = LoadTypesListVerbose (TaskManagementKey, TypeListValueName);
		// version for non-interruptable tasks.
		private static readonly ICollection<Guid> NonInetrruptableTasksTypeClassList = LoadTypesListVerbose (TaskManagementKey, NonInterruptableListValueName);

		/// <summary>
		/// Should this class save every version - or only the versions that were actually modified (using a flag)
		/// </summary>
		/// <value><c>true</c> if save unmodifed version; otherwise, <c>false</c>.</value>
		protected virtual bool ShouldSaveUnmodifedVersion ()
		{
			return IsTypeInClassesList (GetType (), TypeClassList);
		}

		/// <summary>
		/// Check if the task should be non-interruptable.
		/// </summary>
		/// <param name="type">Task type.</param>
		/// <returns> Returns <see cref="true"/> if task should be non-interruptable,
		/// <see cref="false"/> otherwise.</returns>
		internal static bool ShouldBeNonInterruptable(Type type)
		{
			return IsTypeInClassesList(type, NonInetrruptableTasksTypeClassList);
		}

		/// <summary>
		/// Determines if the class is supposed to be in the given ClassList.
		/// Goes up the inheritance chain to look for base types matching the list.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="typeClassList">Type class list.</param>
		/// <returns><c>true</c> if is type in classes list the specified type typeClassList; otherwise, <c>false</c>.</returns>
		internal static bool IsTypeInClassesList (Type type, ICollection<Guid> typeClassList)
		{
			// A null list means the registry value was missing or unreadable, so no type matches.
			if (typeClassList == null)
				return false;

			while (type != null)
			{
				// Type.GUID comes from a GuidAttribute when the type has one, so listing a base
				// class's GUID in the registry covers every class derived from it.
				if (typeClassList.Contains (type.GUID))
					return true;

				// The loop ends once it has passed System.Object, whose BaseType is null.
				type = type.BaseType;
			}

			return false;
		}

		private static ICollection<Guid> LoadTypesListVerbose (string subKeyName, string typeListValueName)
		{
			ICollection<Guid> list = LoadTypesList (subKeyName, typeListValueName);
			// debug
			if (!EventLog.IsProfile)
				return list;

			if (list == null)
				EventLog.ReportProfile ("No applicable records found for [" + subKeyName + "], value name: " + typeListValueName, "VersionItemBase");
			else
			{
				// string concat does not optimize too well
				StringBuilder sb = new StringBuilder (128 + Math.Min (10, list.Count) * 40);
				sb.AppendLine ("Loaded " + list.Count + " class types from registry [" + subKeyName + "], value name: " + typeListValueName + ". Guids: ");
				bool first = true;
				// Only the first ten GUIDs are logged so the message stays short; the count on the
				// line above still shows the full total.
				foreach (Guid guid in System.Linq.Enumerable.Take (list, 10))
				{
					if (!first)
						sb.Append (",");
					else
						first = false;
					sb.Append (guid);
				}
				if (list.Count > 10)
					sb.Append (" ...");
				EventLog.ReportProfile (sb.ToString (), "VersionItemBase");
			}
			return list;
		}

		internal static ICollection<Guid> LoadTypesList (string subKeyName, string typeListValueName)
		{
			// load internal saved types
			try
			{
				// A null or empty key name yields null without opening the registry, the same
				// result as a missing key.
				if (string.IsNullOrEmpty (subKeyName))
					return null;
				RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey (subKeyName, false);
				if (settingsKey == null)
					return null;

				object valueObject;
				// read the type list
				RegistryValueKind valueType = settingsKey.GetValueKind (typeListValueName);
				// must be of type list in our registry key
				if (valueType != RegistryValueKind.MultiString)
					return null;
				// GetValue returns a string array for a MultiString value, which the cast below
				// accepts.
				valueObject = settingsKey.GetValue (typeListValueName);
				var strings = valueObject as IEnumerable<string>;
				if (strings == null)
					return null;

				Set<Guid> guidSet = new Set<Guid> (4);

				// go through all string list values to read the type guid list
				foreach (string s in strings)
				{
					// A malformed entry is skipped on its own, so one bad line does not discard
					// the other GUIDs, and a repeated GUID is stored once.
					try
					{
						//Will only add a GUID if it is new in the Set, and valid
						guidSet.Add (new Guid (s));
					}
					catch (FormatException)
					{
					}
				}
				// When every entry is malformed this returns an empty set, not null, and the two
				// are logged differently.
				return guidSet;
			}
			catch (ThreadAbortException)
			{
				// ThreadAbortException is rethrown here so the general handler below does not
				// swallow it; the runtime would raise it again anyway.
				throw;
			}
			catch (Exception exc)
			{
				if (EventLog.IsProfile)
					EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Failed to load type list [" + subKeyName + "], value name: " + typeListValueName, exc);
			}
			// Any registry failure, such as denied access, ends here and acts like an absent list.
			return null;
		}
		#endregion
	}
}
