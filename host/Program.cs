// Stands in for the server's object host service (a Windows service, not in this project), as web/serve
// stands in for IIS: it creates the hosted objects its configuration lists, starts each with its configPath,
// and stops them when it is ended (Enter, the end of its input or Ctrl+C). The WCF endpoints the objects open are in App.config.
// It also publishes the Core's hosted objects of CoreHostedObjects.config over .NET remoting (the channel is in App.config).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib.Configuration;
using Brareza.NS;
using Brareza.NS.Installation;
using Brareza.TaskManagement.Common.Configuration;

namespace ObjectHost
{
	static class Program
	{
		static int Main(string[] args)
		{
			var exit = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; exit.Set(); };
			List<object> hosted = Start(args.Length > 0 ? new SellarixHostConfiguration(args[0]) : new SellarixHostConfiguration());
			if (hosted.Count == 0)
				return 1;
			Publish();
			Console.WriteLine("Enter, the end of input or Ctrl+C stops them");
			new Thread(() => { Console.ReadLine(); exit.Set(); }) { IsBackground = true }.Start();
			exit.WaitOne();
			Stop(hosted);
			return 0;
		}

		/// <summary>
		/// Loads the hosted-objects configuration (by default Sellarix.Host.config beside the program), creates each
		/// object from its type and assembly and calls its Start(configPath).
		/// </summary>
		static List<object> Start(BaseHostedObjectServiceConfig config)
		{
			config.Load();
			var hosted = new List<object>();
			foreach (HostedObjectConfig item in config.HostedObjects)
			{
				object obj = Activator.CreateInstance(item.HostedObjectAssembly, item.HostedObjectType).Unwrap();
				obj.GetType().GetMethod("Start", new[] { typeof(string) }).Invoke(obj, new object[] { item.ConfigPath });
				hosted.Add(obj);
				Console.WriteLine("started " + item.HostedObjectType);
			}
			if (hosted.Count == 0)
				Console.WriteLine("no hosted objects in " + config.ConfigFilePath);
			return hosted;
		}

		/// <summary>
		/// Creates each object of CoreHostedObjects.config (in the server's config folder) and publishes it on the remoting
		/// channel of App.config (TCP 4010) under the address BrireRenActivator gives its alias. A sponsor keeps each one published while the host runs.
		/// </summary>
		static void Publish()
		{
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			var doc = new XmlDocument();
			doc.Load(Path.Combine(InstallationHelper.ConfigPath, "CoreHostedObjects.config"));
			var sponsor = new ClientSponsor();
			foreach (XmlElement elem in doc.SelectNodes("//hostedObjects/hostedObject"))
			{
				string qualifiedName = elem.GetAttribute("qualifiedName");
				string uri = BrireRenActivator.HostedObjectUri(elem);
				var obj = (MarshalByRefObject)Activator.CreateInstance(typeof(BrireRenActivator).Assembly.GetType(qualifiedName, true), true);
				RemotingServices.Marshal(obj, uri);
				sponsor.Register(obj);
				Console.WriteLine("published " + qualifiedName + " at " + uri);
			}
		}

		/// <summary>
		/// Stops the objects in the reverse order of their start.
		/// </summary>
		static void Stop(List<object> hosted)
		{
			for (int i = hosted.Count - 1; i >= 0; i--)
			{
				hosted[i].GetType().GetMethod("Stop", Type.EmptyTypes).Invoke(hosted[i], null);
				Console.WriteLine("stopped " + hosted[i].GetType().FullName);
			}
		}
	}
}
