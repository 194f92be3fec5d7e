/*
 * Holds one SQL command (its text, CommandType, positional parameter values and creation time) and
 * moves it to and from XML. ToXml writes text, commandType, date and params children under one
 * element. FromXml, also used by the XmlTextReader constructor, reads them back in that same
 * order, because each step moves the reader to the next expected node.
 * SqlCommandDefinitionCollection keeps several definitions in a typed list.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;


namespace Brareza.TaskManagement.Common.ClientTask.Data
{
    [Obsolete("Obsoleted in 7.5. Will be made internal or removed at all.")]
    public class SqlCommandDefinition
	{
		protected object[] m_paramTypeValue = null;

		public object[] ParamTypeValue
		{
			get
			{
				return m_paramTypeValue;
			}
			set
			{
				m_paramTypeValue = value;
			}
		}
		
		protected CommandType m_type;

		public CommandType Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		protected string m_command;

		public string Command
		{
			get
			{
				return m_command;
			}
			set
			{
				m_command = value;
			}
		}

		protected DateTime m_requestTime;

        /// <summary>
        /// The key argument is accepted but not stored, so the object matches one built by the
        /// constructor without it.
        /// </summary>
        [Obsolete("Please, use constructor witout key parameter.")]
		public SqlCommandDefinition(string command, CommandType type, Guid key, params object[] paramTypeValue)
		{
			m_command = command;
			m_type = type;
			m_paramTypeValue = paramTypeValue;
			m_requestTime = DateTime.UtcNow;
		}

        public SqlCommandDefinition(string command, CommandType type, params object[] paramTypeValue)
        {
            m_command = command;
            m_type = type;
            m_paramTypeValue = paramTypeValue;
            m_requestTime = DateTime.UtcNow;
        }

        /// <summary>
        /// All fields, including the request time, come from the reader. Nothing is set before
        /// FromXml runs.
        /// </summary>
        public SqlCommandDefinition(System.Xml.XmlTextReader r, string nodeName)
		{
			FromXml(r, nodeName);
		}

        [Obsolete("Not used any more.")]
        public void Validate(Guid key)
        {
        }

		public void ToXml(System.Xml.XmlTextWriter wr, string nodeName)
		{
			ElementWriter w = new ElementWriter(wr, nodeName);

			// sql text
			try
			{
				wr.WriteElementString("text", m_command);

				wr.WriteElementString("commandType", m_type.ToString());

				// The time goes out as the tick count of its UTC value, written as a plain integer
				// string.
				wr.WriteElementString("date", m_requestTime.ToUniversalTime().Ticks.ToString());

				// parameters
				int i = 0;
				// Parameters are keyed by position as strings, so values (5, "x") become "0"→5 and
				// "1"→"x". FromXml uses these keys to rebuild the array in the same order.
				ParameterValueCollection paramValue = new ParameterValueCollection();
				foreach (object paramVal in m_paramTypeValue)
				{
					paramValue.Add(i.ToString(), paramVal);
					++i;
				}
				paramValue.ToXml(wr, "params");
			}
			finally
			{
				if(w != null)
					w.Dispose();
			}
		}

		public void FromXml(XmlTextReader r, string nodeName)
		{
			XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);
			XmlTextReaderHelper.MoveToExpectedNode(r, "text");
			m_command = r.ReadElementString();

			XmlTextReaderHelper.MoveToExpectedNode(r, "commandType");
			// Parsing ignores case, so both the name ToXml writes and a lower-case spelling are
			// accepted. An unknown name throws.
			m_type = (CommandType)Enum.Parse(typeof(CommandType), r.ReadInnerXml(), true);

			XmlTextReaderHelper.MoveToExpectedNode(r, "date");
			// The ticks come back as an unspecified DateTime, which ToLocalTime treats as UTC, so
			// m_requestTime ends up in local time.
			m_requestTime = new DateTime(Int64.Parse(r.ReadInnerXml())).ToLocalTime();

			ParameterValueCollection paramValue = ParameterValueCollection.FromXml(r, "params");
			m_paramTypeValue = new object[paramValue.Count];
			for (int i=0; i<paramValue.Count; i++)
			{
				m_paramTypeValue[i] = paramValue[i.ToString()];
			}

		}
	}
		
	[Obsolete("Will be made internal or removed at all.")]
    public class SqlCommandDefinitionCollection : System.Collections.CollectionBase
	{
		public SqlCommandDefinitionCollection()
		{
		}

		public SqlCommandDefinition this[int index]
		{
			get
			{
				return ((SqlCommandDefinition)(InnerList[index]));
			}
			set
			{
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Returns the index at which the definition was stored.
		/// </summary>
		public int Add(SqlCommandDefinition def)
		{
			return InnerList.Add(def);
		}
	}
}
