using System;
using System.IO;
using System.Xml;
using Brareza.SoftwareManagement;
using Brareza.NS.Configuration;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.SoftwareManagement.Tasks;
using Xunit;

namespace Brareza.Tests
{
	public class IconsPurgingTests
	{
		[Fact]
		public void UploadsOlderThanADayArePurgedAndIconsStayWithoutTheDatabase()
		{
			string root = Path.Combine(Path.GetTempPath(), "brareza-icons-" + Guid.NewGuid().ToString("N"));
			object oldInstallPath = Core.Settings["InstallPath"];
			Core.Settings["InstallPath"] = root;
			try
			{
				SoftwareComponentResource.EnsureUploadsDirExists();
				string stale = Path.Combine(SoftwareComponentResource.UploadIconsDirectory, "stale.png");
				string fresh = Path.Combine(SoftwareComponentResource.UploadIconsDirectory, "fresh.png");
				string icon = Path.Combine(SoftwareComponentResource.AppIconsDirectory, "unused.png");
				File.WriteAllText(stale, "x");
				File.WriteAllText(fresh, "x");
				File.WriteAllText(icon, "x");
				File.SetLastWriteTime(stale, DateTime.Now.AddDays(-2));

				new IconsPurging().OnSchedule(null);

				Assert.False(File.Exists(stale));
				Assert.True(File.Exists(fresh));
				// The list of icons in use comes from SQL Server, absent here: that step fails and deletes nothing.
				Assert.True(File.Exists(icon));
			}
			finally
			{
				Core.Settings["InstallPath"] = oldInstallPath;
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void LocalDownloadReadsBackAsItWasSet()
		{
			SoftwareDeliveryItem item = new SoftwareDeliveryItem { LocalDownload = true };
			Assert.True(item.LocalDownload);
			item.LocalDownload = false;
			Assert.False(item.LocalDownload);
		}

		[Fact]
		public void InstallationOptionsLoadedFromTheSameXmlAreEqual()
		{
			string xml = "<options><option guid='5a5b3f2e-7c1d-4e8a-9f00-1234567890ab' value='/qn' /></options>";
			SoftwareInstallationOptions[] read = { new SoftwareInstallationOptions(), new SoftwareInstallationOptions() };
			foreach (SoftwareInstallationOptions options in read)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				options.FromXml(doc.DocumentElement);
			}
			Assert.True(read[0].Equals(read[1]));
		}
	}
}
