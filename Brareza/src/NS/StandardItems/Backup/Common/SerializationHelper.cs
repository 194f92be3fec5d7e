/*
 * Converts lists of backup provider groups and item task progress to indented XML strings, and
 * reads them back from XML nodes. The group writer emits a backupGroups root, and the reader
 * searches for backupGroups/backupGroup beneath the node it is given, so that node must be the
 * parent of backupGroups. ProviderDataDescription writes and reads each provider element itself.
 * Both task progress methods take an optional callback so callers can add and read extra elements
 * inside progress.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ItemTaskManagement;

namespace Brareza.NS.StandardItems.Backup.Common {
	internal static class SerializationHelper {
		/// <summary>
		/// creationTime is stored as decimal Windows file time. ToFileTime converts the local
		/// DateTime to UTC ticks counted from 1601.
		/// </summary>
		internal static string SerializeProvidersContent(List<ProvidersGroupDescription> collectedProviders) {
			using (var stringWriter = new StringWriter()) {
				using (var xmlTextWriter = new XmlTextWriter(stringWriter) {Formatting = Formatting.Indented}) {
					xmlTextWriter.WriteStartElement("backupGroups");
					foreach (var providersGroupDescription in collectedProviders) {
						xmlTextWriter.WriteStartElement("backupGroup");
						xmlTextWriter.WriteAttributeString("groupId", providersGroupDescription.GroupGuid.ToString());
						xmlTextWriter.WriteAttributeString("creationTime", providersGroupDescription.CreationTime.ToFileTime().ToString());
						xmlTextWriter.WriteStartElement("providers");
						foreach (var pdd in providersGroupDescription.ProviderDataDescriptions) {
							pdd.ToXml(xmlTextWriter);
						}
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteEndElement();
					}
					xmlTextWriter.WriteEndElement();
					return stringWriter.ToString();
				}
			}
		}

		internal static List<ProvidersGroupDescription> FromXMLProvidersContent(XmlNode node) {
			var result = new List<ProvidersGroupDescription>();
			var nlGroups = node.SelectNodes("backupGroups/backupGroup");
			if (nlGroups == null) {
				return result;
			}

			foreach (XmlNode xn in nlGroups) {
				long fileTime;
				// A missing or unparsable creationTime becomes the current time instead of making
				// the load fail.
				if (!long.TryParse(XmlHelper.GetAttr(xn, "creationTime", System.DateTime.UtcNow.ToFileTime().ToString()), out fileTime)) {
					fileTime = System.DateTime.UtcNow.ToFileTime();
				}

				// FromFileTime returns local time, which mirrors the ToFileTime call in the
				// writer. Guid.Empty is passed as the default for groupId.
				var item = new ProvidersGroupDescription {
					GroupGuid = XmlHelper.GetAttrGuid(xn, "groupId", System.Guid.Empty),
					CreationTime = System.DateTime.FromFileTime(fileTime)
				};
				var nlProviders = xn.SelectNodes("providers/provider");
				if (nlProviders != null) {
					foreach (XmlNode x in nlProviders) {
						item.ProviderDataDescriptions.Add(ProviderDataDescription.FromXml(x));
					}
				}

				result.Add(item);
			}

			return result;
		}

		internal static string SerializeTaskProgress(ItemTaskState itemTaskState, System.Action<XmlTextWriter> additionalSectionInserter) {
			using (var stringWriter = new StringWriter()) {
				using (var xmlTextWriter = new XmlTextWriter(stringWriter) {Formatting = Formatting.Indented}) {
					xmlTextWriter.WriteStartElement("progress");
					// done is True for any status other than Running and StartPending.
					xmlTextWriter.WriteElementString("done", itemTaskState.Status != ItemTaskStatus.Running && itemTaskState.Status != ItemTaskStatus.StartPending ? "True" : "False");
					xmlTextWriter.WriteElementString("status", itemTaskState.Status.ToString());
					// Without a Progress object, name and statusMessage are written empty and
					// percentCompleted as 0. These match the defaults that FromXMLTaskProgress
					// reads with.
					xmlTextWriter.WriteElementString("name", itemTaskState.Progress != null ? itemTaskState.Progress.Name : string.Empty);
					xmlTextWriter.WriteElementString("percentCompleted", itemTaskState.Progress != null ? itemTaskState.Progress.PercentCompleted.ToString() : "0");
					xmlTextWriter.WriteElementString("statusMessage", itemTaskState.Progress != null ? itemTaskState.Progress.StatusMessage : string.Empty);
					// The callback runs after the standard children and before progress is closed,
					// so anything it writes lands inside the progress element.
					if (additionalSectionInserter != null) {
						additionalSectionInserter(xmlTextWriter);
					}

					xmlTextWriter.WriteEndElement();
					return stringWriter.ToString();
				}
			}
		}

		/// <summary>
		/// Returns null when node has no progress child. Otherwise it fills the m_progress and
		/// m_status fields directly.
		/// </summary>
		internal static ItemTaskState FromXMLTaskProgress(XmlNode node, System.Action<XmlNode> additionalSectionLoader) {
			var nodeProgress = node.SelectSingleNode("progress");
			if (nodeProgress == null) {
				return null;
			}

			var result = new ItemTaskState {
				m_progress = new Brareza.NS.ContextManagement.Progress()
			};

			ItemTaskStatus parsedStatus;
			// A missing status, or text that Enum.TryParse rejects, is read as Error.
			result.m_status = System.Enum.TryParse(XmlHelper.GetChild(nodeProgress, "status", ItemTaskStatus.Error.ToString()), out parsedStatus) ? parsedStatus : ItemTaskStatus.Error;

			result.Progress.Name = XmlHelper.GetChild(nodeProgress, "name", string.Empty);
			result.Progress.PercentCompleted = XmlHelper.GetChildInt(nodeProgress, "percentCompleted", 0);
			result.Progress.StatusMessage = XmlHelper.GetChild(nodeProgress, "statusMessage", string.Empty);

			if (additionalSectionLoader != null) {
				// The loader receives the progress element, not the node passed in.
				additionalSectionLoader(nodeProgress);
			}

			return result;
		}
	}
}
