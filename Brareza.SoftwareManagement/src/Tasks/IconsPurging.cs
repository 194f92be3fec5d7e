/*
 * Scheduled clean-up of software component icon files. OnSchedule first deletes uploaded icons
 * last written more than 24 hours ago. It then deletes image files in the icons directory that are
 * neither referenced by a software component in the database nor one of the built-in default
 * icons. An exception escaping either pass is logged and ends the run. A failed delete of a single
 * file is logged as a warning and the loop moves on.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.Diagnostics.Logging;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Resources;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// IconsPurging class.
    /// </summary>
    [Serializable]
    [Guid("B1227980-2A76-4884-B0B4-BCF4BD56B31F")]
    public class IconsPurging : Item, IItemScheduling
    {
        public override void OnSchedule(string identifier)
        {
            try
            {
                PurgeUploadsDir();

                PurgeIconsDir();
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unexpected Exception occured during purging software components icons", ex);
            }
        }

        private void PurgeIconsDir()
        {
            EventLog.ReportInfo("Starting purging not used software components' icons");
            // Creates the directory if needed, so that listing it below does not fail on a missing
            // directory.
            SoftwareComponentResource.EnsureAppIconsDirExists();

            StringCollection usedFiles = GetUsedIcons();
            string[] imageExtensions = new [] {".bmp", ".jpg", ".jpeg", ".jfif", ".gif", ".png"};
            
            // Only files whose lower-cased name ends in one of these image extensions are
            // candidates; all other files are left in place.
            foreach (string fileName in Directory.GetFiles(SoftwareComponentResource.AppIconsDirectory)
                                        .Where(file => imageExtensions.Any(file.ToLower().EndsWith)))
            {
                string onlyFileName = Path.GetFileName(fileName);

                // StringCollection.Contains compares case-sensitively, so a file on disk is kept
                // only if its name matches a stored name in exact case.
                if (!usedFiles.Contains(onlyFileName))
                {
                    try
                    {
                        File.Delete(fileName);
                        if (EventLog.IsProfile)
                            EventLog.ReportProfile("Deleted unused uploaded icon " + fileName);
                    }
                    catch (Exception exc)
                    {
                        EventLog.ReportException(EventLog.SEVERITY_WARNING, "Unable to delete file " + fileName, exc);
                    }
                }
            }

            EventLog.ReportInfo("Finished purging icons directory");
        }

        private StringCollection GetUsedIcons()
        {
            const string query = @"select distinct im.ImageUrl
				from 
				Inv_Software_Image im
				join vRM_Software_Component comp
				on im._ResourceGuid = comp.Guid";
			
	    	var allIcons = DatabaseAbilities.ExecuteStringList(query, 100, true);

	        var usedFiles = new StringCollection();

	        foreach (var allIcon in allIcons)
	        {
                
	            // Keeps only the part after the last '/'; for example, '/images/app.png' gives
	            // 'app.png'. With no '/' the index is -1 and the whole string is kept.
	            int lstIdx = allIcon.LastIndexOf('/');
	            
                // A URL ending in '/' has no file name. An empty string also lands here, because
                // both the index and Length - 1 are -1.
                if (lstIdx == allIcon.Length - 1)
	                continue;
	            
                var fileName = allIcon.Substring(lstIdx + 1);
	            if (string.IsNullOrEmpty(fileName)) continue;
                usedFiles.Add(fileName);
	        }

			//default icons
            usedFiles.Add("Service Pack.gif");
            usedFiles.Add("service pack.png");

            usedFiles.Add("Software Component.gif");
            usedFiles.Add("software component.png");

            usedFiles.Add("Software Release.gif");
            usedFiles.Add("software release.png");
            
            usedFiles.Add("Software Update.gif");
            usedFiles.Add("software update.png");

            return usedFiles;
        }

        private void PurgeUploadsDir()
        {
            EventLog.ReportInfo("Starting purging icons upload directory");

            SoftwareComponentResource.EnsureUploadsDirExists();

            foreach (string fileName in Directory.GetFiles(SoftwareComponentResource.UploadIconsDirectory))
            {
                var fileInfo = new FileInfo(fileName);

                // Files last written 24 hours ago or less, measured in local time, are kept; only
                // older ones are deleted.
                if (DateTime.Now - fileInfo.LastWriteTime <= new TimeSpan(24, 0, 0))
                    continue;

                try
                {
                    File.Delete(fileName);
                    if (EventLog.IsProfile)
                        EventLog.ReportProfile("Deleted unused uploaded icon " + fileName);
                }
                catch (Exception exc)
                {
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Unable to delete file " + fileName, exc);
                }
            }

            EventLog.ReportInfo("Finished purging icons upload directory");
        }
    }
}
