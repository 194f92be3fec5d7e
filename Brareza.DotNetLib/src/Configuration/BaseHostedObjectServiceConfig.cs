/*
 * Holds a service's hosted-object list and stop timeout, loaded from an XML node, with the file
 * path defaulting to ConfigurationFileName under the application's base directory. OnLoadXml reads
 * the stopTimeout attribute, using -1 when it is absent, then fills the collection; OnSaveXml
 * writes only that collection. Merge reconciles a target list against a source list by
 * HostedObjectType: it updates matching entries, drops unmatched ones and appends new ones.
 */
using System;
using System.Xml;
using System.IO;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib.Configuration
{
    public abstract class BaseHostedObjectServiceConfig : BaseXmlConfigurationObject
    {
        private readonly HostedObjectConfigCollection _hostedObjects = new HostedObjectConfigCollection();
		/// <summary>
		/// Stays -1 until OnLoadXml runs, or when the attribute is missing.
		/// </summary>
		private volatile int _stopTimeout = -1;

		protected BaseHostedObjectServiceConfig()
        {
        }

		protected BaseHostedObjectServiceConfig(string filePath) : base(filePath)
        {
        }

		public HostedObjectConfigCollection HostedObjects
		{
			get
			{
				return _hostedObjects;
			}
		}


		public override string DefaultConfigFilePath
		{
			get
			{
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);
			}
		}

		public abstract string ConfigurationFileName { get; }

		internal int StopTimeout
		{
			get
			{
				return _stopTimeout;
			}
		}

		public void Merge(HostedObjectConfigCollection sourceConfig)
		{
			BaseHostedObjectServiceConfig.Merge(sourceConfig, this.HostedObjects);
		}

		/// <summary>
		/// Example: target [A, B] and source [B, C] give target [B, C]. B keeps its object but
		/// takes the source's path and assembly, A is removed and C is appended. targetConfig must
		/// not be null when the source has items, because its Count is read.
		/// </summary>
		public static void Merge(HostedObjectConfigCollection sourceConfig, HostedObjectConfigCollection targetConfig)
		{
            if (sourceConfig == null || sourceConfig.Count <= 0)
            {
                return;
            }

            if (targetConfig.Count <= 0)
            {
                targetConfig.AddRange(sourceConfig);
                return;
            }

            HostedObjectConfigCollection removeList = null;
            HostedObjectConfigCollection mergedList = new HostedObjectConfigCollection();

            foreach (HostedObjectConfig targetConfigItem in targetConfig)
            {
                bool updated = false;
                foreach (HostedObjectConfig sourceConfigItem in sourceConfig)
                {
                    // Types are compared ordinally, so case matters. Only the first matching
                    // source item updates a target item, and it is recorded so it is not appended
                    // later.
                    if (String.CompareOrdinal(targetConfigItem.HostedObjectType, sourceConfigItem.HostedObjectType) == 0)
                    {
                        targetConfigItem.HostedObjectType = sourceConfigItem.HostedObjectType;
                        // A null source path is stored as an empty string.
                        targetConfigItem.ConfigPath = sourceConfigItem.ConfigPath ?? String.Empty;
                        targetConfigItem.HostedObjectAssembly = sourceConfigItem.HostedObjectAssembly;
                        updated = true;
                        mergedList.Add(sourceConfigItem);
                        break;
                    }
                }
                if (!updated)
                {
                    if (removeList == null)
                    {
                        removeList = new HostedObjectConfigCollection();
                    }

                    removeList.Add(targetConfigItem);
                }
            }

            // Removal waits until the loop ends, so targetConfig is not changed while it is being
            // enumerated.
            if (removeList != null)
            {
                foreach (HostedObjectConfig config in removeList)
                {
                    targetConfig.Remove(config);
                }
            }

            // Source items that matched no target item are appended after the kept entries.
            foreach (HostedObjectConfig config in sourceConfig)
            {
                if (!mergedList.Contains(config))
                {
                    targetConfig.Add(config);
                }
            }
		}

		protected override void OnSaveXml(XmlTextWriter wr)
		{
			_hostedObjects.ToXml(wr);
		}

		protected override void OnLoadXml(XmlNode node)
		{
			_stopTimeout = XmlNodeHelper.GetAttrInt(node, "stopTimeout", -1);
			_hostedObjects.FromXml(node);
		}
    }
}
