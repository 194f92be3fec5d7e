/*
 * Reads settings from an XML file at a fixed path under the machine-wide application data folder,
 * loading it lazily and reloading it after it is written. Document loads the XML, starts a
 * FileSystemWatcher whose handler sets the shared _changed flag, and builds a key-to-node map from
 * the root's customSetting elements. GetValue and GetDefault reach that map through Map, so the
 * first lookup, and the first after a change, triggers a load. Lookups return the caller's default
 * when anything is missing, fails to convert or throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Constructs
	{
	internal static class CoreSettings
		{
		/// <summary>
		/// Cached FileExist result; once set it is not recomputed, so a file created later is not
		/// seen.
		/// </summary>
		private static bool? _exist;
		/// <summary>
		/// Set by the watcher thread and by failed loads; volatile so the unlocked fast-path checks
		/// in Document and Map see it.
		/// </summary>
		private static volatile bool _changed;
		private static string _location;
		private static XmlDocument _xml;
		private static NullableDictionary<string, XmlNode> _map;
		private static FileSystemWatcher _watcher;

		private static bool FileExist
			{
			get
				{
				if (_exist.HasValue)
					{
					return _exist.Value;
					}

				lock (typeof(CoreSettings))
					{
					if (_exist.HasValue)
						{
						return _exist.Value;
						}

					bool exist = FileLocation != string.Empty;

					Thread.MemoryBarrier();

					_exist = exist;

					return exist;
					}
				}
			}

		public static string FileLocation
			{
			get
				{
				if (_location != null)
					{
					return _location;
					}

				lock (typeof(CoreSettings))
					{
					if (_location != null)
						{
						return _location;
						}

					string location = DiscoverFileLocation();

					// The barrier keeps the discovery work ordered before the store to _location,
					// which other threads read without taking the lock.
					Thread.MemoryBarrier();

					_location = location;

					return location;
					}
				}
			}


		private static string DiscoverFileLocation()
			{
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Alvovio\SMP\Settings\CoreSettings.config");

			if (!File.Exists(file))
				{
				return string.Empty;
				}

			return file;
			}

		public static XmlDocument Document()
			{
			if ((_xml != null) && !_changed)
				{
				return _xml;
				}

			if (!FileExist)
				{
				return null;
				}

			// Up to five tries; after each failure it waits attempts × 100 (100, 200, … 500) while
			// still holding the lock.
			for (int attempts = 1; attempts <= 5; attempts++)
				{
				lock (typeof(CoreSettings))
					{
					if ((_xml != null) && !_changed)
						{
						return _xml;
						}

					// Cleared before loading so a change event that arrives during the load sets
					// it again and forces a later reload.
					_changed = false;

					try
						{
						var document = new XmlDocument();

						document.Load(FileLocation);

						SetupWatcher(FileLocation);
						ParseMap(document);

						_xml = document;

						return document;
						}
					catch (ThreadAbortException)
						{
						throw;
						}
					catch
						{
						// Marks the cache stale so the next attempt, or the next caller, tries the
						// load again.
						_changed = true;
						}

					ProfilingPerformance.Sleep(attempts * 100, true);
					}
				}

			return null;
			}


		private static void ParseMap(XmlDocument doc)
			{
			var map = new NullableDictionary<string, XmlNode>(512);

			if (doc.DocumentElement != null)
				{
				XmlNodeList nodes = doc.DocumentElement.SelectNodes("customSetting");

				if (nodes != null)
					{
					foreach (XmlNode node in nodes)
						{
						// A later customSetting with the same key replaces the earlier one.
						map[node.GetAttr("key")] = node;
						}
					}
				}

			_map = map;
			}

		private static void SetupWatcher(string file)
			{
			SafeOps.SafeDispose(ref _watcher);

			_changed = false;

			// Creation errors are ignored; without a watcher, later writes to the file are not
			// noticed.
			try
				{
				_watcher =
					new FileSystemWatcher(Path.GetDirectoryName(file), Path.GetFileName(file))
						{
							IncludeSubdirectories = false,
							NotifyFilter = NotifyFilters.LastWrite
						};

				_watcher.Changed += OnFileChanged;
				_watcher.EnableRaisingEvents = true;
				}
			catch
				{
				}
			}

		private static void OnFileChanged(object sender, FileSystemEventArgs args)
			{
			_changed = true;
			}

		private static NullableDictionary<string, XmlNode> Map()
			{
			if ((_map != null) && !_changed)
				{
				return _map;
				}

			XmlDocument doc = Document();

			if (doc == null)
				{
				return null;
				}

			return _map;
			}

		public static T GetDefault<T>(string name, T def)
			{
			try
				{
				return GetDefault(Map(), name, def);
				}
			catch
				{
				}

			return def;
			}

		public static T GetValue<T>(string name, T def)
			{
			try
				{
				return GetValue(Map(), name, def);
				}
			catch
				{
				}

			return def;
			}

		private static T GetValue<T>(NullableDictionary<string, XmlNode> map, string name, T def)
			{
			if (map == null)
				{
				return def;
				}

			XmlNode node = map[name];

			if (node == null)
				{
				return def;
				}

			// A missing type means local; matching ignores case, and unknown types yield def.
			string type = node.GetAttr("type", "local");

			switch (type.ToLower())
				{
				case "registry":
					return GetRegistryValue(node, name, def);
				case "local":
					return GetLocalValue(node, def);
				default:
					return def;
				}
			}

		private static T GetLocalValue<T>(XmlNode node, T def)
			{
			// value wins over defaultValue: with value="abc" and T int, conversion fails and def
			// is returned, not defaultValue.
			var s = node.GetAttr("value", null);

			if (s != null)
				{
				return SafeConvert(s, def);
				}

			s = node.GetAttr("defaultValue", null);

			return SafeConvert(s, def);
			}

		private static T SafeConvert<T>(object s, T def)
			{
			if (s != null)
				{
				try
					{
					return (T) Convert.ChangeType(s, typeof(T));
					}
				catch
					{
					}
				}

			return def;
			}

		private static T GetRegistryValue<T>(XmlNode node, string name, T def)
			{
			// The regKey attribute, or a default subkey, goes under a fixed SOFTWARE key with the
			// setting name as the last segment; a missing registry value falls back to
			// defaultValue, then def.
			string regKey = Path.Combine(@"SOFTWARE\Brareza\eXpress\", node.GetAttr("regKey", @"Notification Server"));
			string path = Path.Combine(regKey, name);

			object value = RegistryOps.Get<object>(path, null);
			if (value == null)
				{
				string defv = node.GetAttr("defaultValue", null);
				return SafeConvert(defv, def);
				}

			return SafeConvert(value, def);
			}

		private static T GetDefault<T>(NullableDictionary<string, XmlNode> map, string name, T def)
			{
			if (map == null)
				{
				return def;
				}

			XmlNode node = map[name];

			if (node == null)
				{
				return def;
				}

			string defaultValue = node.GetAttr("defaultValue", null);

			if (defaultValue == null)
				{
				return def;
				}

			return SafeConvert(defaultValue, def);
			}
		}
	}
