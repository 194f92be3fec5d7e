/*
 * Runs software delivery tasks and decides which text is reported when such a task fails. The two
 * exception overrides map the licensing exception types to localized resource strings. A
 * client-supplied message, kept under the output property "FM", is used in place of the text the
 * base class would build. Two internal flags are true only when certain input parameters are
 * present. The derived "Ex" class adds nothing beyond calling the base constructor.
 */
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement;

using System.Data;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Common;

namespace Brareza.SoftwareManagement.ClientTasks.Data
{
	/// <summary>
	/// Execution Instance for a software delivery Task
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("e91fd366-1ef6-444c-80a7-5277e9a25450")]
	public class DeliverSoftwareExecutionInstance : ClientTaskExecutionInstance
    {
        /// <summary>
        /// Resource lookup scoped to this type; GetExceptionMessage uses the exception-type
        /// constants below as the resource keys.
        /// </summary>
        private static readonly BrarezaResourceManager ResMgr = BrarezaResourceManager.GetResourceManager(typeof(DeliverSoftwareExecutionInstance));
        /// <summary>
        /// Each of these values is matched against the incoming exception type and is also used as
        /// the resource key, so renaming one changes both.
        /// </summary>
        internal const string NameLicensingNotAllowedException = "licensingnotallowedexception";
        internal const string NameLicenseExeededException = "licenseexeededexception";
        /// <summary>
        /// Name of the output property that carries the client's own error text.
        /// </summary>
        private const string NameClientException = "FM";
        #region Task Output Error Handeling

        /// <summary>
        /// Included since there is an intercept in the infra.
        /// </summary>
        public override bool IsTaskOutputRequiredToBuildExceptionMessage
	    {
	        // Always true, telling the base class that task output is needed to build the message;
	        // both overrides below read OutputPropertyValues.
	        get { return true; }
	    }

        /// <summary>
        /// For example, exceptionType "licenseexeededexception" returns the localized resource text
        /// and ignores exceptionText. The FM case reads this instance's OutputPropertyValues, not
        /// the outputProperties argument.
        /// </summary>
        protected override string GetExceptionMessage(string exceptionType, string exceptionText, ParameterValueCollection outputProperties)
        {
            object txt;
            switch (exceptionType)
            {
                case NameLicensingNotAllowedException:
                    return ResMgr.GetString(NameLicensingNotAllowedException);
                case NameLicenseExeededException:
                    return ResMgr.GetString(NameLicenseExeededException);
                case NameClientException:
                    if (OutputPropertyValues.TryGetValue(NameClientException, out txt))
                    {
                        return txt.ToString();
                    }
                    // With no FM value present, control reaches the final base call, which gives
                    // the same result as the default case.
                    break;
                default:
                    return base.GetExceptionMessage(exceptionType, exceptionText, outputProperties);
            }
            return base.GetExceptionMessage(exceptionType, exceptionText, outputProperties);
        }


        /// <summary>
        /// When the client text exists it wins outright and the base builder is never called.
        /// </summary>
        protected override void BuildExceptionMessage()
        {
            object txt;
            if (OutputPropertyValues.TryGetValue(NameClientException, out txt))
            {
                m_exceptionMessage = txt.ToString();
            }
            else
            {
                base.BuildExceptionMessage();
            }
        }

        #endregion

        #region Reading input values
        /// <summary>
        /// If @UrgentDownload is set at the child job level, then the task must
        /// go once per minute.
        /// </summary>
        internal bool UrgentDelivery
        {
            // Only the key's presence counts: the value is never read, so any value, even empty,
            // turns this on.
            get { return InputParameterValues.ContainsKey("@UrgentDownload"); }
        }

        /// <summary>
        /// get whether this job was launched from the portal.
        /// </summary>
        internal bool PortalDelivery
        {
            // Like UrgentDelivery, this tests only whether the key is present.
            get { return InputParameterValues.ContainsKey("@PortalDelivery"); }
        }

        #endregion

    }

    /// <summary>
    /// Extra extension
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("ee568098-5d80-4a6a-a18a-cc9c1e1bdfc1")]
    public class DeliverSoftwareExExecutionInstance : DeliverSoftwareExecutionInstance
    {
        /// <summary>
        /// Adds no state or behaviour of its own.
        /// </summary>
        public DeliverSoftwareExExecutionInstance() : base()
        {
        }
    }
}
