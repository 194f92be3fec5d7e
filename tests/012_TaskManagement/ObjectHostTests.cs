using System;
using System.Collections;
using System.Diagnostics;
using System.ServiceModel;
using Brareza.DotNetLib;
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
			var start = new ProcessStartInfo("mono", "ObjectHost.exe")
			{
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			using (Process host = Process.Start(start))
			{
				Assert.Equal("started Brareza.TaskManagement.ServerTasks.ServerTaskManager", host.StandardOutput.ReadLine());
				Assert.Equal("started Brareza.TaskManagement.ClientTask.Tickle.ClientTaskTickleHost", host.StandardOutput.ReadLine());
				Assert.Equal("started Brareza.TaskManagement.ClientTask.Data.LocalClientTaskReporting", host.StandardOutput.ReadLine());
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
	}
}
