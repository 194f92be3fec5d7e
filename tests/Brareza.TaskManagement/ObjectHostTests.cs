using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading;
using Brareza.DotNetLib;
using Brareza.NS.PowerManagement;
using Xunit;

namespace Brareza.Tests
{
	public class ObjectHostTests
	{
		// The object host (host/) starts the three hosted objects of its Sellarix.Host.config: their start-up
		// against the absent database must not end it, the tickle host answers over the endpoint of its
		// ObjectHost.exe.config, and the end of the host's input stops all three.
		[Fact]
		public void HostStartsTheHostedObjectsServesTheTickleHostAndStopsThem()
		{
			using (Process host = StartHost())
			{
				Assert.Equal("started Brareza.TaskManagement.ServerTasks.ServerTaskManager", host.StandardOutput.ReadLine());
				Assert.Equal("started Brareza.TaskManagement.ClientTask.Tickle.ClientTaskTickleHost", host.StandardOutput.ReadLine());
				Assert.Equal("started Brareza.TaskManagement.ClientTask.Data.LocalClientTaskReporting", host.StandardOutput.ReadLine());
				Assert.Equal("published Brareza.NS.PowerManagement.PowerManager at Core/PowerManager", host.StandardOutput.ReadLine());
				host.StandardOutput.ReadLine();

				var factory = new ChannelFactory<IRemotingRequestService>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8731/Brareza/ClientTaskTickleHost");
				Hashtable answer = factory.CreateChannel().HandleRequest("RefreshTaskInstances", new Hashtable());
				factory.Abort();
				Assert.Empty(answer);
				Assert.False(host.HasExited);

				host.StandardInput.Close();
				Assert.Equal("stopped Brareza.TaskManagement.ClientTask.Data.LocalClientTaskReporting", host.StandardOutput.ReadLine());
				Assert.Equal("stopped Brareza.TaskManagement.ClientTask.Tickle.ClientTaskTickleHost", host.StandardOutput.ReadLine());
				Assert.Equal("stopped Brareza.TaskManagement.ServerTasks.ServerTaskManager", host.StandardOutput.ReadLine());
				Assert.True(host.WaitForExit(30000));
				Assert.Equal(0, host.ExitCode);
			}
		}

		// The host publishes the power manager of CoreHostedObjects.config on TCP 4010: PowerManager.Interface, from this
		// process, reaches it there, and the run it hands back is the host's, which ends at the absent database.
		[Fact]
		public void HostPublishesThePowerManagerWherePowerManagerInterfaceFindsIt()
		{
			using (Process host = StartHost())
			{
				while (!host.StandardOutput.ReadLine().StartsWith("Enter"))
				{
				}
				PowerManagerThreadWorker run = PowerManager.Interface.RunCommands(Guid.NewGuid(), Commands.WOL);
				Assert.True(RemotingServices.IsTransparentProxy(run));
				Assert.Equal(Commands.WOL, run.PMCommands);
				for (int i = 0; i < 150 && run.PMStatus != PowerManagerThreadWorker.Status.eThreadExiting; i++)
					Thread.Sleep(200);
				Assert.Equal(PowerManagerThreadWorker.Status.eThreadExiting, run.PMStatus);

				host.StandardInput.Close();
				Assert.True(host.WaitForExit(30000));
			}
		}

		static Process StartHost()
		{
			return Process.Start(new ProcessStartInfo("mono", "ObjectHost.exe")
			{
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			});
		}
	}
}
