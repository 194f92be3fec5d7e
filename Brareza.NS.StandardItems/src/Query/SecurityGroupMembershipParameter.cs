/*
 * Supplies a parameter whose value is the comma-separated list of security groups a user belongs
 * to, resolved at the moment a trustee name is assigned. The named-argument constructors assign
 * the current authenticated name, so the value starts as the current user's groups. Resolving
 * clears the prompt flag. ToXml wraps the inherited XML content in a parameter element tagged with
 * this type.
 */
using System;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Used when passing in a value as a parameter and will assume it won't change
	/// during a session.
	/// </summary>
	[Serializable]
	[Guid("F6491154-C6E0-4cc3-A96B-87C1BC403853")]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class SecurityGroupMembershipParameter : PromptableParameter
	{
		private string m_trusteeName = String.Empty;

		public SecurityGroupMembershipParameter(string name, string prompt, string defaultValue):base(name, prompt, defaultValue)
		{
			// By default, assume the security group membership is for the current user
			TrusteeName = SecurityContextManager.GetAuthenticationNameFromContext();
		}

		public SecurityGroupMembershipParameter(string name):base(name)
		{
			// By default, assume the security group membership is for the current user
			TrusteeName = SecurityContextManager.GetAuthenticationNameFromContext();
		}

		/// <summary>
		/// The trustee name stays empty and Value stays as the base class leaves it.
		/// </summary>
		public SecurityGroupMembershipParameter()
		{
		}

		public override string DisplayString
		{
			get
			{
				return Value;
			}
		}

		public override string ParameterType
		{
			get
			{
				return "securitygroupmembership";
			}
		}

		public override string ParameterTypeDescription
		{
			get
			{
				return "Security Group Membership";
			}
		}

		public string TrusteeName
		{
			get
			{
				return m_trusteeName;
			}
			set
			{
                // Null or empty names are ignored, leaving both the name and Value unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    m_trusteeName = value;
                    // Passing null makes the lookup use the current user's memberships instead of
                    // searching for a user by name.
                    if ( m_trusteeName == SecurityContextManager.GetAuthenticationNameFromContext() )
                    {
                        Value = GetTrusteeMemberships(null);
                    }
                    else
                    {
                        Value = GetTrusteeMemberships(m_trusteeName);
                    }
                }
			}
		}

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type",ParameterType);
			ToXmlContent(xw);
			xw.WriteEndElement();
		}

        // Returns trustee membership in the format GROUP,GROUP,GROUP
        private string GetTrusteeMemberships(string trusteeName)
        {
            string membership = String.Empty;

            try
            {
                string[] memberships = null;
                if (trusteeName == null)
                {
                    memberships = SecurityTrusteeManager.GetCurrentUserMemberships();
                }
                else
                {
                    // If no user trustee is found, memberships stays null and the result is the
                    // empty string.
                    Trustee trustee = SecurityTrusteeManager.GetTrustee(TrusteeType.User, trusteeName);
                    if (trustee != null)
                    {
                        memberships = SecurityTrusteeManager.GetUserMemberships(trustee.Identity);
                    }
                }

                if (memberships != null)
                {
                    // For groups Admins and Users this gives "Admins,Users", and an empty array
                    // gives an empty string.
                    membership = String.Join(",", memberships);
                }
            }
            catch(Exception e)
            {
                // Failures are logged rather than thrown, and membership is still empty at this
                // point, so Value becomes the empty string.
                string error = String.Format("Unable to set the default value for the SecurityGroupMembershipsParamater. {0}", e.Message);
                EventLog.ReportError(error);
            }

            // This runs on success and on failure alike, so assigning any non-empty trustee name
            // clears the prompt flag.
            Prompt = false;

            return membership;
        }
	}
}
