using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// Task parameter values by name.
	/// </summary>
	public class ParameterValueCollection : Dictionary<string, object>
	{
		public ParameterValueCollection()
		{
		}

		public ParameterValueCollection(int capacity)
			: base(capacity)
		{
		}

		public ParameterValueCollection Clone()
		{
			ParameterValueCollection copy = new ParameterValueCollection(Count);
			foreach (KeyValuePair<string, object> item in this)
			{
				copy.Add(item.Key, item.Value);
			}
			return copy;
		}

		/// <summary>
		/// Adds the other collection's values; a name present in both takes the other's value only when
		/// overwrite is set.
		/// </summary>
		public void Merge(ParameterValueCollection other, bool overwrite)
		{
			foreach (KeyValuePair<string, object> item in other)
			{
				if (overwrite || !ContainsKey(item.Key))
				{
					this[item.Key] = item.Value;
				}
			}
		}

		public static ParamInfo SerializeParemeterValue(object value, string name)
		{
			if (value == null)
			{
				return new ParamInfo("null", null);
			}
			try
			{
				string text;
				if (XmlObjectFormatter.TryToText(value, out text))
				{
					return new ParamInfo(XmlObjectFormatter.TypeName(value.GetType()), text);
				}
				return new ParamInfo(XmlObjectFormatter.TypeName(value.GetType()), StringBuilderCache.ToXml(wr => XmlObjectFormatter.ToXml(wr, value)));
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Unable to serialize parameter '" + name + "' of type " + value.GetType().FullName + ".", ex);
			}
		}

		public SerializedParameterCollection ToSerializedParameterCollection()
		{
			return ToSerializedParameterCollection(false);
		}

		/// <summary>
		/// With skipNullValues set, parameters without a value are left out.
		/// </summary>
		public SerializedParameterCollection ToSerializedParameterCollection(bool skipNullValues)
		{
			SerializedParameterCollection result = new SerializedParameterCollection();
			foreach (KeyValuePair<string, object> item in this)
			{
				if (item.Value == null && skipNullValues)
				{
					continue;
				}
				result.Add(item.Key, SerializeParemeterValue(item.Value, item.Key));
			}
			return result;
		}

		public void ToXml(XmlWriter wr, string nodeName)
		{
			ToXml(wr, nodeName, false);
		}

		public void ToXml(XmlWriter wr, string nodeName, bool skipNullValues)
		{
			ToSerializedParameterCollection(skipNullValues).ToXml(wr, nodeName);
		}

		public static ParameterValueCollection FromXml(XmlReader r, string nodeName)
		{
			SerializedParameterCollection serialized = new SerializedParameterCollection();
			serialized.FromXml(r, nodeName);
			return serialized.ToParameterValueCollection();
		}
	}
}
