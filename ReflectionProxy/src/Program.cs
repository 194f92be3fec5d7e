/*
 * Hosts the ReflectionProxy service on a local named pipe and keeps the process alive only while
 * it is in use. Main opens the host, writes "ready" to the console, warms up NS data-access types
 * in InitializeDAL, then sets Proxy.Initialized so requests held in Proxy.AfterReceiveRequest can
 * proceed. Proxy sets LifeEvent while any request is in flight and resets it after the last reply.
 * Main's loop exits and the host closes once LifeEvent stays unset for LifeTime milliseconds.
 */
using Brareza.Diagnostics.Logging;
using Alvovio.Installation.Helpers;
using System;
using System.ServiceModel;
using System.Net.Sockets;
using System.Diagnostics;
using System.Data;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Licensing;
using Alvovio.Installation.PlatformInterface;
using System.Reflection;
using Microsoft.Win32;
using Alvovio.Installation.PlatformInterface.Licensing;
using AppDomainManager = Alvovio.Installation.Helpers.AppDomainManager;

namespace ReflectionProxy
{
    class Program
    {
        /// <summary>
        /// Shared with Proxy: set while requests are being served, reset when their count returns
        /// to zero. It starts unset, so a process that never receives a request stops after one
        /// LifeTime.
        /// </summary>
        public static ManualResetEvent LifeEvent = new ManualResetEvent(false);

        /// <summary>
        /// Idle period in milliseconds (120000 = two minutes) with no request in flight before Main
        /// shuts the host down.
        /// </summary>
        const int LifeTime = 120000;

        static void Main(string[] args)
        {
            Brareza.Diagnostics.Logging.EventLog.Logger = new Alvovio.Installation.Helpers.EventLog();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // create and run the service host
            try
            {
                using (var serviceHost = new ServiceHost(typeof(ReflectionProxy), new Uri("net.pipe://localhost/D055EEF9-A23C-40DA-A219-F952E630109F")))
                {
                    // Buffers near int.MaxValue and 60-minute send and receive timeouts let large
                    // results and long backup, restore or install calls complete without hitting
                    // the binding's default limits.
                    serviceHost.AddServiceEndpoint(
                        typeof(IReflectionProxy),
                        new NetNamedPipeBinding
                        {
                            MaxBufferSize = int.MaxValue - 1,
                            MaxReceivedMessageSize = int.MaxValue - 1,
                            SendTimeout = TimeSpan.FromMinutes(60),
                            ReceiveTimeout = TimeSpan.FromMinutes(60)
                        },
                        "ReflectionProxy");
                    serviceHost.Open();
                    System.Console.WriteLine("ready");

                    try
                    {
                        Brareza.Diagnostics.Logging.EventLog.ReportVerbose("ReflectionProxy was started.");
                    }
                    catch { }

                    // Runs after Open, so early clients can already connect, but their requests
                    // block in Proxy until Initialized is set below or their one-minute wait ends.
                    InitializeDAL();

                    Proxy.Initialized.Set();

                    try
                    {
                        Brareza.Diagnostics.Logging.EventLog.ReportVerbose("ReflectionProxy was initialized.");
                    }
                    catch { }
               

                    // WaitOne returns true at once while LifeEvent is set, so the loop polls every
                    // 500 ms during activity; it returns false only after 120000 ms with no
                    // request in flight.
                    while (LifeEvent.WaitOne(LifeTime))
                    {
                        Thread.Sleep(500);
                    }

                    serviceHost.Close();
                }

            }
            catch (Exception ex)
            {
                // Startup or host failures are printed, and the stop message below is still
                // logged.
                System.Console.WriteLine(ex);
            }

            Brareza.Diagnostics.Logging.EventLog.ReportVerbose("ReflectionProxy was stopped.");
        }

        /// <summary>
        /// Makes NS static state initialize before the first request by reading static properties
        /// and discarding their values, since reading them runs their getters and type
        /// initializers. Null checks skip steps whose type or property is absent, and any exception
        /// is swallowed so startup continues.
        /// </summary>
        static void InitializeDAL()
        {
            AppDomainManager.ExecuteInAppDomain(delegate
            {
                try
                {
                    var brarezaNS = Utils.BrarezaNS;
                    if (brarezaNS != null)
                    {
                        PropertyInfo prop;

                        var appIdentityType = brarezaNS.GetType("Brareza.NS.Utilities.AppIdentity");
                        if (appIdentityType != null)
                        {
                            prop = appIdentityType.GetProperty("SID", BindingFlags.Static | BindingFlags.NonPublic);
                            if (prop != null)
                            {
                                prop.GetValue(null);
                            }
                        }

                        var itemDALType = brarezaNS.GetType("Brareza.NS.ItemManagement.DataAccessLayer.ItemDataAccessLayer");
                        if (itemDALType != null && itemDALType.BaseType != null)
                        {
                            prop = itemDALType.BaseType.GetProperty("Instance");
                            if (prop != null)
                            {
                                prop.GetValue(null);
                            }
                        }

                        var dbUtilType = brarezaNS.GetType("Brareza.NS.Utilities.DbUtils");
                        // Calendar serializers are touched only when IsNSDatabaseReady reports
                        // true, after Convert.ToBoolean converts its boxed result.
                        if (Convert.ToBoolean(dbUtilType.GetMethod("IsNSDatabaseReady", BindingFlags.Static | BindingFlags.Public).Invoke(null, null)))
                        {
                            var calendarSerializerFactoryType = brarezaNS.GetType("Brareza.NS.Scheduling.CalendarSerializerFactory");
                            if (calendarSerializerFactoryType != null)
                            {
                                prop = calendarSerializerFactoryType.GetProperty("Serializers");
                                if (prop != null)
                                {
                                    prop.GetValue(null, null);
                                }
                            }
                        }


                    }
                }
                catch { }
            }, false);
        }

        /// <summary>
        /// Last-chance handler: writes the exception to the console first, then tries the event log
        /// and ignores any logging failure.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Console.WriteLine(e.ExceptionObject);
            try
            {
                Brareza.Diagnostics.Logging.EventLog.ReportError("Unhandled exception in ReflectionProxy." + Environment.NewLine + e.ExceptionObject);
            }
            catch { }
        }
    }
}
