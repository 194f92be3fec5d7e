/*
 * Takes status XML posted over HTTP and forwards it to the data loader service. The whole request
 * body is read as UTF-8 text and sent unparsed as the statusCollection argument of a
 * ReportStatusXml request. Failures reach the caller as FaultExceptions carrying an
 * OperationFaultCode. An unreachable loader is logged at most once per ten minutes across all
 * instances.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
	public class ReportTaskData : BaseRemoteTsXmlHttpHandler
	{
		public override bool IsReusable => true;

		private static readonly object SyncObjWarn = new object();
		private static long _dataLoaderUnreachedNextWarnInTicks;
		
		/// <summary>
		/// Rechecks the static next-warning time inside the lock, so when threads fail together
		/// only the first moves it ten minutes ahead and logs. A failure at time t logs; failures
		/// before t+10 min return early.
		/// </summary>
		private static void WarnDataLoaderUnreached(Exception e)
		{
			DateTime now = DateTime.UtcNow;
			long ticksNow = now.Ticks;
			if (_dataLoaderUnreachedNextWarnInTicks > ticksNow)
				return;

			lock (SyncObjWarn)
			{
				if (_dataLoaderUnreachedNextWarnInTicks > ticksNow)
					return;

				long nextWarnInTicks = now.AddMinutes(10.0).Ticks;
				Thread.MemoryBarrier();
				_dataLoaderUnreachedNextWarnInTicks = nextWarnInTicks;
			}

			SellarixLog.ReportWarning(
				SellarixLog.ExceptionMessage(
					"Failed report task data, could not contact the service 'Brareza Client Task Data Loader'. Please make sure that service is started and functional.",
					e));
		}


		private void LoadStatusXmlStream()
		{
			StreamReader sr = new StreamReader(Request.InputStream, Encoding.UTF8);
			string statusCollection = sr.ReadToEnd();

			var arguments = new Hashtable { { "statusCollection", statusCollection }, };

			try
			{
				RemotingProxy.GetRemotingRequestService(ServiceName.DataLoader).SendRequest("ReportStatusXml", arguments);
			}
			catch (FaultException<OperationFaultDetails>)
			{
				throw;
			}
			catch (EndpointNotFoundException e)
			{
				WarnDataLoaderUnreached(e);
				// The caller gets the FailedServerIsUnreachable code, while the log is throttled by
				// WarnDataLoaderUnreached.
				throw new FaultException<OperationFaultDetails>(new OperationFaultDetails {Code = OperationFaultCode.FailedServerIsUnreachable}, "Client Task Data Loader is unreachable.");
			}
			catch (Exception e)
			{
				SellarixLog.ReportException(e, "Failed report task data.");
				throw new FaultException<OperationFaultDetails>(new OperationFaultDetails {Code = OperationFaultCode.UnspecifiedFatalException});
			}
		}

		/// <summary>
		/// Nothing is written to wr, so success returns an empty body.
		/// </summary>
		protected override void WriteResponse(XmlTextWriter wr)
		{
			LoadStatusXmlStream();
		}
	}
}
