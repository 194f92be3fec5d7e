using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// Filter and subscriber registrations (tables NSMessageFilter and NSMessageFilterSubscriberBinding)
	/// and delivery of a raised message to the subscribers of every filter that accepts it.
	/// </summary>
	public static class NSMessaging
	{
		private const string LogCategory = "NSMessaging";

		public static void RegisterNSMessageFilter(Guid filterGuid, Guid messageTypeGuid, string source)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"update [NSMessageFilter] set [NSMessageTypeGuid] = @type, [NSMessageSource] = @source, [ModifiedDate] = getdate() where [FilterGuid] = @filter" + Environment.NewLine +
				"if @@rowcount = 0 insert into [NSMessageFilter] ([FilterGuid], [NSMessageTypeGuid], [NSMessageSource], [CreatedDate], [ModifiedDate]) values (@filter, @type, @source, getdate(), getdate())",
				"@filter", filterGuid, "@type", messageTypeGuid, "@source", string.IsNullOrEmpty(source) ? (object)DBNull.Value : source.ToLower());
		}

		public static void UnRegisterNSMessageFilter(Guid filterGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"delete from [NSMessageFilterSubscriberBinding] where [FilterGuid] = @filter delete from [NSMessageFilter] where [FilterGuid] = @filter",
				"@filter", filterGuid);
		}

		public static void UnRegisterNSMessageSubscriber(Guid subscriberGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"delete from [NSMessageFilterSubscriberBinding] where [SubscriberGuid] = @subscriber", "@subscriber", subscriberGuid);
		}

		public static void RegisterNSMessageFilterSubscriberBinding(Guid filterGuid, Guid subscriberGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"if not exists (select 1 from [NSMessageFilterSubscriberBinding] where [FilterGuid] = @filter and [SubscriberGuid] = @subscriber)" +
				" insert into [NSMessageFilterSubscriberBinding] ([FilterGuid], [SubscriberGuid], [CreatedDate]) values (@filter, @subscriber, getdate())",
				"@filter", filterGuid, "@subscriber", subscriberGuid);
		}

		public static void UnregisterNSMessageFilterSubscriberBinding(Guid filterGuid, Guid subscriberGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"delete from [NSMessageFilterSubscriberBinding] where [FilterGuid] = @filter and [SubscriberGuid] = @subscriber",
				"@filter", filterGuid, "@subscriber", subscriberGuid);
		}

		/// <summary>
		/// Binds each &lt;nsMessageFilterSubscriberBinding filterGuid=".." subscriberGuid=".."/&gt; of a product's installation XML.
		/// </summary>
		public static void ImportNSMessageFilterSubscriberBindingsInternal(XmlNodeList bindingNodes)
		{
			foreach (KeyValuePair<Guid, Guid> binding in ReadBindings(bindingNodes))
				RegisterNSMessageFilterSubscriberBinding(binding.Key, binding.Value);
		}

		public static void DeleteNSMessageFilterSubscriberBindingsInternal(XmlNodeList bindingNodes)
		{
			foreach (KeyValuePair<Guid, Guid> binding in ReadBindings(bindingNodes))
				UnregisterNSMessageFilterSubscriberBinding(binding.Key, binding.Value);
		}

		private static List<KeyValuePair<Guid, Guid>> ReadBindings(XmlNodeList bindingNodes)
		{
			var bindings = new List<KeyValuePair<Guid, Guid>>();
			if (bindingNodes == null)
				return bindings;
			foreach (XmlNode node in bindingNodes)
			{
				var element = node as XmlElement;
				if (element == null)
					continue;
				bindings.Add(new KeyValuePair<Guid, Guid>(new Guid(element.GetAttribute("filterGuid")), new Guid(element.GetAttribute("subscriberGuid"))));
			}
			return bindings;
		}

		/// <summary>
		/// Hands the message to the subscribers bound to each filter registered for its type (or for every type) that accepts it.
		/// A failing filter or subscriber is logged and the others still run.
		/// </summary>
		public static void RaiseNSMessage(INSMessage message)
		{
			var bindings = DatabaseAbilities.ExecuteContainer(
				"select b.[FilterGuid], b.[SubscriberGuid] from [NSMessageFilter] f join [NSMessageFilterSubscriberBinding] b on b.[FilterGuid] = f.[FilterGuid]" +
				" where f.[NSMessageTypeGuid] = @type or f.[NSMessageTypeGuid] = 0x0 order by b.[FilterGuid]",
				new List<KeyValuePair<Guid, Guid>>(), (reader, list) => list.Add(new KeyValuePair<Guid, Guid>(reader.GetGuid(0), reader.GetGuid(1))),
				"@type", message.GetType().GUID);

			var accepted = new Dictionary<Guid, bool>();
			var delivered = new HashSet<Guid>();
			foreach (KeyValuePair<Guid, Guid> binding in bindings)
			{
				bool accepts;
				if (!accepted.TryGetValue(binding.Key, out accepts))
				{
					try
					{
						var filter = Item.GetItem(binding.Key) as INSMessageFilter;
						accepts = filter != null && filter.EvaluateNSMessage(message);
					}
					catch (Exception ex)
					{
						EventLog.ReportException("Message filter " + binding.Key.ToString("B") + " failed.", LogCategory, ex);
						accepts = false;
					}
					accepted[binding.Key] = accepts;
				}
				if (!accepts || !delivered.Add(binding.Value))
					continue;
				try
				{
					var subscriber = Item.GetItem(binding.Value) as INSMessageSubscriber;
					if (subscriber != null)
						subscriber.OnNSMessage(message);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Message subscriber " + binding.Value.ToString("B") + " failed.", LogCategory, ex);
				}
			}
		}
	}
}
