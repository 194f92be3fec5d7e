/*
 * Rewrites SqlCommand objects by applying every loaded rule whose trigger matches. The rules file
 * path comes from an install path in the registry. TranslateCommand reloads the XML through
 * PeriodicUpdate and LoadRules at most every 15 seconds, and only when the file's write time
 * advances, then applies the rules outside the lock. A reload builds a new dictionary and swaps it
 * in, so a caller still enumerating the old one is not disturbed.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.IO;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;

namespace Brareza.Profiling.SQLProfiling
{
	//--------------------------------------------------------------------------------------------------

	public class SqlCommandTranslator
	{
		public SqlCommandTranslator ()
		{
			try
			{
				// If the key or value is missing or empty, or the registry read throws,
				// rulesFilePath stays null and TranslateCommand does nothing.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\eXpress\Notification Server\", false))
				{
					if (key != null)
					{
						string installPath = key.GetValue("InstallPath", null) as string;
						if (installPath != null && installPath.Length > 0)
						{
							rulesFilePath = installPath + Path.DirectorySeparatorChar + "SQLTranslationRules.xml";
						}
					}
				}
			}
			catch {}
		}

		//--------------------------------------------------------------------------------------------------

		protected virtual IDictionary LoadRules (XmlDocument document, IDictionary existingRules)
		{
			Hashtable newRules = new Hashtable();

			XmlNodeList ruleNodes = document.SelectNodes("/Rules/Rule");
			foreach (XmlNode ruleNode in ruleNodes)
			{
				string ruleID = GetStringAttribute(ruleNode, "id", null, true);

				// A rule already loaded under the same id is reused unchanged, so only new ids are
				// constructed. Ids absent from the file drop out because only newRules is
				// returned.
				SqlCommandTranslationRule rule = existingRules[ruleID] as SqlCommandTranslationRule;

				if (rule == null)
				{
					// The type defaults to regex when the attribute is missing or empty, and
					// lowercasing lets Code match code.
					string ruleType = GetStringAttribute(ruleNode, "type", "regex", false).ToLower();
					switch (ruleType)
					{
						case "regex":
						{
							string trigger = GetStringNode(ruleNode, "Trigger", null, true);
							string commandText = GetStringNode(ruleNode, "CommandText", null, true);

							rule = new SqlCommandTranslationRuleRegex(ruleID, trigger, commandText);

							break;
						}

						case "code":
						{
							string trigger = GetStringNode(ruleNode, "Trigger", null, true);
							string translator = GetStringNode(ruleNode, "Translator", null, true);

							rule = new SqlCommandTranslationRuleCode(ruleID, trigger, translator);

							break;
						}

						default:
						{
							// One bad rule aborts the whole load; PeriodicUpdate logs the error
							// and keeps the previous rules.
							throw new XmlException("Invalid rule type '" + ruleType + "' on node '" + ruleNode.Name + "'.");
						}
					}
				}

				// A later Rule element with the same id replaces an earlier one.
				newRules[ruleID] = rule;
			}

			return newRules;
		}

		//--------------------------------------------------------------------------------------------------

		private string[] GetStringArrayNode (XmlNode node, string collectionName, string elementName)
		{
			XmlNode collectionNode = node.SelectSingleNode("./" + collectionName);
			if (collectionNode == null)
				return new string[0];

			XmlNodeList childNodes = collectionNode.SelectNodes("./" + elementName);
			if (childNodes == null || childNodes.Count == 0)
				return new string[0];

			string[] strings = new string[childNodes.Count];

			for (int i = 0; i < strings.Length; ++i)
				strings[i] = childNodes[i].InnerText;

			return strings;
		}

		private bool GetBooleanAttribute (XmlNode node, string attributeName, bool defaultValue, bool required)
		{
			XmlAttribute attribute = node.Attributes[attributeName];

			try
			{
				// Only a case-insensitive true gives true; any other non-empty value gives false,
				// and a missing or empty attribute falls through to required or the default.
				if (attribute != null && attribute.Value.Length > 0)
					return attribute.Value.ToLower() == "true";
			}
			catch
			{
			}

			if (required)
				throw new XmlException("Expected attribute '" + attributeName + "' on node '" + node.Name + "'.");

			return defaultValue;
		}

		private string GetStringAttribute (XmlNode node, string attributeName, string defaultValue, bool required)
		{
			XmlAttribute attribute = node.Attributes[attributeName];

			try
			{
				// An empty attribute counts as missing, unlike GetStringNode, which returns an
				// empty element's empty text.
				if (attribute != null && attribute.Value.Length > 0)
					return attribute.Value;
			}
			catch
			{
			}

			if (required)
				throw new XmlException("Expected attribute '" + attributeName + "' on node '" + node.Name + "'.");

			return defaultValue;
		}

		private string GetStringNode (XmlNode node, string elementName, string defaultValue, bool required)
		{
			XmlNode element = node.SelectSingleNode("./" + elementName);

			try
			{
				if (element != null)
					return element.InnerText;
			}
			catch
			{
			}

			if (required)
				throw new XmlException("Expected element '" + elementName + "' below element '" + node.Name + "'.");

			return defaultValue;
		}

		//--------------------------------------------------------------------------------------------------

		private void PeriodicUpdate ()
		{
			try
			{
				lock (syncRoot)
				{
					DateTime now = DateTime.Now;

					if (lastPeriodicUpdate != DateTime.MinValue)
					{
						// The first call always passes because of MinValue. With a last check at
						// 10:00:00, a call at 10:00:10 returns at once, and one at 10:00:16 goes
						// on to look at the file.
						if ((now - lastPeriodicUpdate).TotalSeconds <= 15)
							return;
					}

					lastPeriodicUpdate = now;

					if (!File.Exists(rulesFilePath))
					{
						// Resetting lastFileModified makes a file that reappears load even if its
						// write time is old.
						lastFileModified = DateTime.MinValue;
						rules = new Hashtable();
						return;
					}

					DateTime fileModified = File.GetLastWriteTime(rulesFilePath);
					if (lastFileModified != DateTime.MinValue && fileModified <= lastFileModified)
						return;

					// This is recorded before parsing, so a file that fails to load is not retried
					// until it is written again.
					lastFileModified = fileModified;

					XmlDocument document = new XmlDocument();
					document.Load(rulesFilePath);

					IDictionary newRules;
					using (CodeProfiler.StartProfilingNamedSubOperation("SQLTranslator", "LoadRules"))
						newRules = LoadRules(document, rules);

					rules = newRules;
				}
			}
			catch (Exception x)
			{
				LogSupport.Write(LogSeverity.ProfilerEnhanced, "Failed to load SQL translation rules: " + x.Message);
			}
		}

		//--------------------------------------------------------------------------------------------------

		public virtual void TranslateCommand (SqlCommand command)
		{
			try
			{
				if (rulesFilePath == null)
					return;

				ICollection ruleList;
				lock (syncRoot)
				{
					// PeriodicUpdate takes the same lock again, which Monitor allows on the same
					// thread.
					PeriodicUpdate();
					// Values is captured under the lock. Reloads replace the dictionary rather
					// than change it, so this collection stays stable after the lock is released.
					ruleList = Rules.Values;
				}

				if (ruleList.Count == 0)
					return;

				using (CodeProfiler.StartProfilingNamedSubOperation("SQLTranslator", "TranslateCommand"))
				{
					// Rules run in Hashtable order, not file order, so the outcome must not depend
					// on which rule fires first.
					foreach (SqlCommandTranslationRule rule in ruleList)
					{
						// A failing rule is logged and skipped, and the remaining rules still run.
						try
						{
							if (rule.IsTriggered(command))
								rule.ApplyTranslation(command);
						}
						catch (Exception x)
						{
							LogSupport.Write(LogSeverity.ProfilerEnhanced, "Failed to apply SQL translation rule '" + rule.ID + "': " + x.Message);
						}
					}
				}
			}
			catch { }
		}

		//--------------------------------------------------------------------------------------------------

		protected IDictionary Rules
		{
			get { return rules; }
		}

		//--------------------------------------------------------------------------------------------------
		#region Instance Variables

		private string rulesFilePath;

		private DateTime lastPeriodicUpdate = DateTime.MinValue;
		private DateTime lastFileModified = DateTime.MinValue;

		private object syncRoot = new object();
		/// <summary>
		/// Volatile because the reference is replaced under syncRoot while Rules can be read
		/// without it.
		/// </summary>
		private volatile IDictionary rules = new Hashtable();

		#endregion
		//--------------------------------------------------------------------------------------------------
	}

	//--------------------------------------------------------------------------------------------------
}
