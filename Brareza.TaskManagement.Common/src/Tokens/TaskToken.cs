/*
 * A serializable holder for a token name, which can be set through the constructor or the
 * TokenName property.
 */
using System;

namespace Brareza.TaskManagement.Common.Tokens {
	[Serializable()]
    public class TaskToken {
        protected string m_tokenName;
        public string TokenName
        {
            get { return m_tokenName; }
            set { m_tokenName = value; }
        }

		public TaskToken() { }

		public TaskToken(string name)
        {
            m_tokenName = name;
        }
    }
}
