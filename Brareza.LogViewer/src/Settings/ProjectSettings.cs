/*
 * Resolves and caches the folder the program works from, and gives static access to one shared
 * SettingsAccessHelper. StartupPath tries a sequence of sources: the registry, the ClickOnce data
 * directory, then folders that depend on whether the process runs elevated. The settings wrappers
 * forward to a helper that is created on first use from MainForm.SettingsLocation, so that
 * location is read only once. ResetValueNode is the only wrapper that adds behaviour: it clears
 * the node it gets back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Microsoft.Win32;
using Brareza.LogViewer.UI.Controls;
using System.IO;
using System.Deployment.Application;
using Brareza.LogViewer.UI.Forms;
using System.Windows.Forms;
using Brareza.LogViewer.Utility;
using System.Diagnostics;
using System.Reflection;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;

#pragma warning disable 1591

namespace Brareza.LogViewer.Settings
{
    public static class ProjectSettings
    {
        #region Adjust settings
        [DebuggerNonUserCode]
        public static Boolean IsClickOnce
        {
            // Both conditions must hold: a network deployment alone is not enough if no current
            // deployment object is available.
            get { return (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment != null); }
        }

        /// <summary>
        /// Null or empty means not yet resolved, so the getter repeats the whole lookup on each
        /// read until it finds a non-empty path.
        /// </summary>
        static private String _startupPath;

        [DebuggerNonUserCode]
        public static String StartupPath
        {
            get 
            {
                if (!String.IsNullOrEmpty(_startupPath))
                    return (_startupPath);

                // A configured registry value takes priority over every other source. A value that
                // names a missing directory is reported and cleared, so the fallbacks below still
                // run.
                _startupPath = StringOps.ToString(RegistryOps.GetValue(@"SOFTWARE\Brareza\LogViewer\StartupPath", String.Empty));

                if (!String.IsNullOrEmpty(_startupPath))
                {
                    if (!Directory.Exists(_startupPath))
                    {
                        DialogBase.ShowExternal("Startup path wrong: " + _startupPath); 
                        _startupPath = String.Empty;
                    }
                }


                if(String.IsNullOrEmpty(_startupPath))
                {
                    try
                    {
                        // Type-load failures are reported separately, and any other exception is
                        // shown too. In both cases the path stays empty and the next fallback is
                        // tried.
                        _startupPath = ClickOnceDataDirectory();
                    }
                    catch (TypeLoadException)
                    {
                        // ClickOnce exists on Windows only; Mono's System.Deployment is empty.
                        DialogBase.ShowExternal("ClickOnce: not available.");
                    }
                    catch (Exception E)
                    {
                        DialogBase.ShowExternal(E);
                    }

                    if (String.IsNullOrEmpty(_startupPath))
                    {
                        // An elevated process first uses the application's startup folder, then
                        // the current directory if that is also empty.
                        if (EntryPoint.IsStartedAsAdministrator)
                        {
                            if (String.IsNullOrEmpty(_startupPath)) _startupPath = Application.StartupPath;
                            if (String.IsNullOrEmpty(_startupPath)) _startupPath = Directory.GetCurrentDirectory();
                        }
                    }

                    if (String.IsNullOrEmpty(_startupPath))
                    {
                        // A non-elevated process falls back to a fixed subfolder of the per-user
                        // application data folder, creating it if it is absent. An elevated
                        // process whose earlier sources were all empty uses the folder of the
                        // executing assembly.
                        if (!EntryPoint.IsStartedAsAdministrator)
                        {
                            _startupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Alvovio\Diagnostics");
                            if (!Directory.Exists(_startupPath)) Directory.CreateDirectory(_startupPath);
                        }
                        else
                        {
                            _startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        }
                    }
                }

                // Reached only when the cached value was empty on entry, so the path is traced
                // once for each resolution, not on every read.
                Trace.WriteLine("[LV2 " + ProfilingPerformance.ProcessId +  "] Startup path: " + _startupPath);

                return (_startupPath); 
            }

            set { }
        }

        #endregion

        #region Settings

        static private SettingsAccessHelper _projectSettings;

        /// <summary>
        /// Returns null when the program is not network-deployed or has no current deployment. An
        /// InvalidDeploymentException is shown to the user and also ends in null.
        /// </summary>
        private static String ClickOnceDataDirectory()
        {
            try
            {
                if (ApplicationDeployment.CurrentDeployment != null && ApplicationDeployment.IsNetworkDeployed)
                {
                    return ApplicationDeployment.CurrentDeployment.DataDirectory;
                }
            }
            catch (InvalidDeploymentException)
            {
                DialogBase.ShowExternal("ClickOnce: not deployed.");
            }
            return null;
        }

        static public SettingsAccessHelper Settings
        {
            // The helper is built on the first access and reused after that. Later changes to
            // MainForm.SettingsLocation therefore do not affect it.
            get { return (_projectSettings ?? (_projectSettings = new SettingsAccessHelper(MainForm.SettingsLocation))); }
        }

        static public String SettingsSnapshot
        {
            get { return (Settings.SettingsSnapshot); }
            set { Settings.SettingsSnapshot = value; }
        }


        static public void SetValue(String sXPath, Object v)
        {
            Settings.SetValue(sXPath, v);
        }

        static public void SetValues(XmlNode node, System.Collections.IEnumerable iEnum)
        {
            Settings.SetValues(node, iEnum);
        }

        static public void SetValues(String sXPath, System.Collections.IEnumerable iEnum)
        {
            Settings.SetValues(sXPath, iEnum);
        }

        static public String GetValue(String sXPath, Object d)
        {
            // The default is passed on as text: a null default becomes an empty string, and other
            // values use their ToString form.
            return (Settings.GetValue(sXPath, (d != null) ? d.ToString() : String.Empty));
        }


        static public XmlNode ValueNode(String sXPath, Boolean bAllowCreate)
        {
            return (Settings.ValueNode(sXPath, bAllowCreate));
        }

        static public XmlNode ResetValueNode(String sXPath)
        {
            // Asking with creation allowed means a missing node is created first.
            // XmlNode.RemoveAll then strips both child nodes and attributes, so callers get an
            // empty node they can refill.
            XmlNode node = Settings.ValueNode(sXPath, true);
            node.RemoveAll();
            return (node);
        }

        static public List<string> GetValues(String sXPath)
        {
            return (Settings.GetValues(sXPath));
        }

        static public List<string> GetValues(XmlNode node)
        {
            return (Settings.GetValues(node));
        }

        static public int GetInt(String sXPath, Int32 d)
        {
            return (Settings.GetInt(sXPath, d));
        }

        static public Guid GetGuid(String sXPath)
        {
            return (Settings.GetGuid(sXPath));
        }

        static public int GetInt(String sXPath)            { return (Settings.GetInt(sXPath)); }


        static public bool GetBool(String sXPath, Boolean d)
        {
            return (Settings.GetBool(sXPath, d));
        }

        static public bool GetBool(String sXPath)
        {
            return (Settings.GetBool(sXPath));
        }

        static public Point GetPoint(String sXPath, Int32 x, Int32 y)
        {
            return (Settings.GetPoint(sXPath, x, y));
        }

        static public Point GetPoint(String sXPath)
        {
            return (Settings.GetPoint(sXPath));
        }

        static public void GetPosition(String sXPath, Form f)
        {
            Settings.GetPosition(sXPath, f);
        }

        static public void GetSize(String sXPath, Control c, Point oldScreen)
        {
            Settings.GetSize(sXPath, c, oldScreen);
        }

        static public void SetSize(String sXPath, Control c)
        {
            Settings.SetSize(sXPath, c);
        }

        static public void SetPoint(String sXPath, Point p)
        {
            Settings.SetPoint(sXPath, p);
        }

        static public void SetPosition(String sXPath, Form f)
        {
            Settings.SetPosition(sXPath, f);
        }

        static public void SaveSettings()
        {
            Settings.SaveSettings();
        }

        #endregion
    }
}
