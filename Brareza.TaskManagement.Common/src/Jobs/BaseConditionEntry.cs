using System;
using System.Xml;
using System.Collections.Generic;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.Jobs
{
    /// <summary>
    /// This class manage the condition parameters.
    /// </summary>
    public class BaseConditionEntry
    {
        #region Protected members
        protected string m_output;									//The parameter name.
        protected ConditionLineType m_condition;					//The parameter Key.
        protected string m_value;									//The parameter Value.
        protected ConditionOperator m_operator;						//The operator
        #endregion

        #region Public properties
        /// <summary>
        /// This property returns the output of the parameter.
        /// </summary>
        public string Output
        {
            get { return m_output; }
            set { m_output = value; }
        }
        /// <summary>
        /// This property returns the condition used in the parameter.
        /// </summary>
        public ConditionLineType Condition
        {
            get { return m_condition; }
            set { m_condition = value; }
        }
        /// <summary>
        /// This property returns the parameter value.
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
        /// <summary>
        /// This property returns the operator used in the parameter.
        /// </summary>
        public ConditionOperator Operator
        {
            get { return m_operator; }
            set { m_operator = value; }
        }
        #endregion

        //---------------------------------------------------------------------------------------------------------------
        #region Constructors

        public BaseConditionEntry() { }

        public BaseConditionEntry(string output, ConditionLineType conditionType, ConditionOperator oper, string val)
        {
            m_output = output;
            m_condition = conditionType;
            m_value = val;
            m_operator = oper;
        }
        #endregion

        //---------------------------------------------------------------------------------------------------------------
        #region Xml Serialiation Methods

        public static BaseConditionEntry FromXml(XmlReader r, string nodeName)
        {
            // All four fields are read from attributes of the current element; a missing condition
            // or operator attribute makes Enum.Parse throw, while missing outputProperty or value
            // leave null.
            BaseConditionEntry conditionEntry = new BaseConditionEntry();

            XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

            // Parsing ignores case, so "equals" and "Equals" both load; ToXml writes the enum name
            // as declared.
            conditionEntry.m_condition = (ConditionLineType)Enum.Parse(typeof(ConditionLineType), r.GetAttribute("condition"), true);

            conditionEntry.m_output = r.GetAttribute("outputProperty");
            
            conditionEntry.m_operator = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), r.GetAttribute("operator"), true); 
            conditionEntry.m_value = r.GetAttribute("value");
			
            return conditionEntry;
        }

        public void ToXml(XmlTextWriter wr, string nodeName)
        {
            // Attribute names here must match the ones read in FromXml, or saved conditions will
            // not load back.
            using (new ElementWriter(wr, nodeName))
            {
                wr.WriteAttributeString("condition", m_condition.ToString());
                wr.WriteAttributeString("outputProperty", m_output);
                wr.WriteAttributeString("operator", m_operator.ToString());
                wr.WriteAttributeString("value", m_value);
            }
	    }
        #endregion

        //---------------------------------------------------------------------------------------------------------------
        #region Methods
        /// <summary>
        /// This method verify if a partameter can be casted as Int32;
        /// </summary>
        /// <param name="val">Parameter Value</param>
        /// <param name="intVal">>Parameter Int32 value</param>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
        protected bool CheckIntValue(Object val, out Int32 intVal)
        {
            // Returns false, with intVal left at 0, for any value Convert.ToInt32 rejects, such as
            // "abc" or a number beyond Int32 range.
            intVal = 0;
            bool ret = false;
            try
            {
                intVal = Convert.ToInt32(val);
                ret = true;
            }
            catch (Exception)
            { }
            return ret;
        }

        /// <summary>
        /// This method check if a condition is fulfill and returns true or false.
        /// </summary>
        public bool Evaluate(ParameterValueCollection inputParameterValues)
        {
            //A variable can be .ex:@variable so we need to replace the . with _ because in our inputParameterValues variables cannot have . in the name  it creates a new key that is not in our inputParameterValues list
            var outputVar = m_output.Replace('.', '_');
            // A missing key is an error, but a key present with a null value makes the condition
            // false rather than throwing.
            if (!inputParameterValues.ContainsKey(outputVar))
                throw new Exception("The parameter name '"+ outputVar + "' is not in our input list and this condition cannot be evaluated");
            Object val = inputParameterValues[outputVar];
            if (val == null)
                return false;
            
            // Every operator compares text, so a value is judged by its ToString form.
            string valOut = val.ToString();

            switch (m_operator)
            {
                case ConditionOperator.Equals:
                    {
                        // Equality ignores case, so "TRUE" equals "true".
                        return (string.Compare(valOut, m_value, StringComparison.OrdinalIgnoreCase) == 0);
                    }
                case ConditionOperator.NotEqual:
                    {
                        return (string.Compare(valOut, m_value, StringComparison.OrdinalIgnoreCase) != 0);
                    }
                case ConditionOperator.Contains:
                    {
                        // Both sides are lowered with the current culture before the substring
                        // test, so matching ignores case.
                        return (valOut.ToLower().Contains(m_value.ToLower()));
                    }
                case ConditionOperator.NotContain:
                    {
                        return (!valOut.ToLower().Contains(m_value.ToLower()));
                    }
                case ConditionOperator.GreaterThan:
                    {
                        //if string.compare()<0 then a<b ex abcd cannot be alphabetically smaller than bcde because they begin with another character, `comparison obj1, obj2`, less than zero if obj1 earlier than obj2, greater than zero if obj1 later then obj2
                        Int32 intVal, val2;
                        // Numbers compare as numbers only when both sides parse as Int32; "10" >
                        // "9" is true here, but as text it would be false. If either side fails,
                        // such as "10.5", text order is used instead.
                        if (Int32.TryParse(valOut, out intVal) && Int32.TryParse(m_value, out val2))
                        {
                            return (intVal > val2);
                        }
                        else
                        {
                            return (string.Compare(valOut, m_value, StringComparison.OrdinalIgnoreCase) > 0);
                        }
                    }
                // Any operator not listed above also falls through to this "smaller than" test.
                case ConditionOperator.SmallerThan:
                default:
                    {
                        //checks if value is number or not first, if it is then it compares them as ints
                        Int32 intVal, val2;
                        // As in GreaterThan: both sides must parse as Int32, else ordinal text
                        // order ignoring case decides, so "abc" < "B" is true.
                        if (Int32.TryParse(valOut, out intVal) && Int32.TryParse(m_value, out val2))
                        {
                            return (intVal < val2);
                        }
                        else
                        {
                            return (string.Compare(valOut, m_value, StringComparison.OrdinalIgnoreCase) < 0);
                        }
                    }
            }
        }

        #endregion
    }

    /// <summary>
    /// This class contents a list of ParmaterObj.
    /// </summary>
    public class BaseConditionEntryList : List<BaseConditionEntry>
    {
        public void ToXml(XmlTextWriter wr, string nodeName)
        {
            using (new ElementWriter(wr, nodeName))
            {
                foreach (BaseConditionEntry conditionEntry in this)
                {
                    // Each entry is written as a "parameter" element, the name FromXml expects for
                    // every child.
                    conditionEntry.ToXml(wr, "parameter");
                }
            }
        }

        /// <summary>
        /// Reads every child of the named element as a "parameter" entry; an element with no
        /// children gives an empty list.
        /// </summary>
        public static BaseConditionEntryList FromXml(XmlReader r, string nodeName)
        {
            Brareza.DotNetLib.Xml.XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

            BaseConditionEntryList listObj = new BaseConditionEntryList();
            XmlNodeSetReader readerNS = new XmlNodeSetReader(r);

            while (readerNS.Next())
            {
                listObj.Add(BaseConditionEntry.FromXml(r, "parameter"));
            }
            return listObj;
        }
    }
}
