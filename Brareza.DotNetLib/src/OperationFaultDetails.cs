using System.Runtime.Serialization;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// The WCF fault detail. Code identifies the fault, and InnerException carries text rather than
	/// an exception object.
	/// </summary>
	[DataContract]
	public class OperationFaultDetails
	{
		[DataMember]
		public OperationFaultCode Code { get; set; }

		[DataMember]
		public OperationFaultLogLevel LogLevel { get; set; }

		[DataMember]
		public string InnerException { get; set; }
	}

    internal static class OperationFaultDetailsExtensions
    {
        /// <summary>
        /// Walks the InnerException chain from e itself and returns the first FaultException whose
        /// detail has the given code. Returns null when there is none or when e is null.
        /// </summary>
        public static
            System.Exception FirstFault( this System.Exception e, OperationFaultCode code )
        {
            for ( System.Exception detail = e; detail != null; detail = detail.InnerException )
            {
                var fault = detail as System.ServiceModel.FaultException<OperationFaultDetails>;
                if( fault != null )
                {
                    if( fault.Detail.Code == code )
                    {
                        return fault;
                    }
                }
            }

            return null;
        }

        public static
            bool IsFault( this System.Exception e, OperationFaultCode code )
        {
            // Returns false for a null exception, because the loop in FirstFault does not run.
            return ( null != FirstFault( e, code ) );
        }
    }
}
