/*
 * Turns a comma- or semicolon-separated token definition into a text input token, and that token
 * into property metadata for a text edit control. Parse splits the text, uppercases the name,
 * reads the optional minimum length, maximum length and localized string guid, and passes them to
 * the constructor. GetTaskPropertyInfo later packs those values into a
 * TextParamPresentationAttribute with a display order and returns a TaskPropertyInfo keyed by
 * TokenName.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common.Tokens;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.Tokens
{
    [Serializable]
    public class TaskInputToken : TaskToken
    {
        protected int m_maxTextLength;
        protected int m_minTextLength;
        protected Guid m_localizedStringGuid;

        public Guid LocalizedStringGuid
        {
            get { return m_localizedStringGuid; }
            set { m_localizedStringGuid = value; }
        }

        public int MinTextLength
        {
            get { return m_minTextLength; }
            set { m_minTextLength = value; }
        }
        public int MaxTextLength
        {
            get { return m_maxTextLength; }
            set { m_maxTextLength = value; }
        }

        public TaskInputToken()
        {}
		public TaskInputToken(string name, Guid localizedStringGuid, int minTextLength, int maxTextLength)
            : base(name)
		{
			m_localizedStringGuid = localizedStringGuid;
            m_minTextLength = minTextLength;
			m_maxTextLength = maxTextLength;
		}

        /// <summary>
        /// Format:   TOKENNAME,MINLENGTH,MAXLENGTH,LOCALIZEDSTRINGGUID
        /// 
        /// MINLENGTH, MAXLENGTH and LOCALIZEDSTRINGGUID are optional.
        /// </summary>
        /// <param name="tokenText"></param>
        /// <returns></returns>
        public static TaskInputToken Parse(string tokenText)
        {
            // Either separator is accepted and they can be mixed, so "NAME;5,20" yields the fields
            // "NAME", "5" and "20".
            string[] splitValues = tokenText.Split(new char[] { ',', ';' });
            if (splitValues.Length < 1)
                throw new Exception("Must have at least the token name");
            // The name is uppercased but not trimmed, so "task , 5" gives the name "TASK ".
            string name = splitValues[0].ToUpper();
            Guid localizedStringGuid = Guid.Empty;
            // -1 marks a length that was not given or did not parse as an integer; for example,
            // "NAME,abc,10" gives a minimum of -1 and a maximum of 10.
            int maxLength = -1;
            int minLength = -1;
            int temp;
            if (splitValues.Length > 1)
            {
                if (Int32.TryParse(splitValues[1].Trim(), out temp))
                    minLength = temp;
            }
            if (splitValues.Length > 2)
            {
                if (Int32.TryParse(splitValues[2].Trim(), out temp))
                    maxLength = temp;
            }
            // A non-empty fourth field that is not a valid guid makes the Guid constructor throw a
            // FormatException.
            if (splitValues.Length > 3)
            {
                // The emptiness check runs on the trimmed text, so a field holding only spaces
                // leaves the guid empty.
                if (!String.IsNullOrEmpty(splitValues[3].Trim()))
                    localizedStringGuid = new Guid(splitValues[3].Trim());
            }

            // Any fields after the fourth are ignored.
            return new TaskInputToken(name, localizedStringGuid, minLength, maxLength);
        }

        public TaskPropertyInfo GetTaskPropertyInfo(int displayOrder)
        {
            // The control guid is read from TextParamEditCtrl's type GUID, so the edit control is
            // identified by the Guid attribute on that class.
            var presentationAttrib =
                new TextParamPresentationAttribute(
                    LocalizedStringGuid,
                    typeof (TextParamEditCtrl).GUID,
                    MinTextLength,
                    MaxTextLength);
                    
            // The attribute constructor takes no display order, so it is set afterwards.
            presentationAttrib.DisplayOrder = displayOrder;

            return new TaskPropertyInfo(
                TokenName,
                TextDisplayType.DisplayTypeItemGuid,
                new Attribute[] { presentationAttrib });
        }
    }
}
