/*
 * An item that can also be driven as a service, with start, stop, pause, continue and shutdown
 * commands and read-only flags stating which of them it accepts.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Hosting
{
	/// <summary>
	/// IHostedService
	/// </summary>
	[Guid("07a023e3-96f4-4218-8fa0-bdaa44306535")]
	public interface IHostedService: IItem
	{
		/// <exclude/>
		ServiceControl ServiceControl
		{
			get;
		}

		bool CanStop
		{
			get;
		}

		bool CanPauseAndContinue
		{
			get;
		}

		bool CanShutdown
		{
			get;
		}

		void Start();

		void Stop();

		void Pause();

		void Continue();

		void Shutdown();
	}
}
