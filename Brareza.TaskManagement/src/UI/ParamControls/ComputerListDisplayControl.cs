/*
 * Shows a task's computer-list output as HTML, where each resource GUID becomes a link to its
 * dashboard page. The links open in a window named ResourceManager, one per line.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.ParamControls
{
	[System.Runtime.InteropServices.Guid("3dd66c99-3557-4649-a28e-ab212c52d578")]
	public class ComputerListDisplayControl : Literal, ITaskPropertyDisplayCtrl
	{
		private const string ResourceManagerUrlTemplate = @"{0}/Console/Dashboard/DashboardView.aspx?ResourceGuid={1}";

		private const string HtmlTemplate = @"<a href='{0}' target='ResourceManager'>{1}</a>";
		private const string HtmlSeparator = @"<br/>";

		private static string ToHtml(GuidCollection computerResourceGuids, string baseBrarezaUrl)
		{
			if (computerResourceGuids == null)
			{
				throw new ArgumentNullException("computerResourceGuids");
			}

			StringBuilder builder = null;
			
			if (computerResourceGuids.Count > 0)
			{
				// The capacity is a per-GUID estimate of the template, base URL, GUID text and
				// name lengths; it only presizes the buffer.
				builder = new StringBuilder(
					computerResourceGuids.Count
					*(ResourceManagerUrlTemplate.Length + baseBrarezaUrl.Length + 40 + // 40 = GUID text length
					HtmlTemplate.Length + HtmlSeparator.Length + 50));

				int counter = 0;
				foreach (Guid resourceGuid in computerResourceGuids)
				{
					// When no workstation name is found, the GUID text is shown instead. Either
					// way the name is HTML-encoded.
					string displayName = ResourceInfo.GetWrkstaName(resourceGuid);
					if (String.IsNullOrEmpty(displayName))
					{
						// name not found, display guid
						displayName = resourceGuid.ToString();
					}

					// The "B" format writes the GUID in braces in the ResourceGuid query value.
					builder.AppendFormat(HtmlTemplate,
						String.Format(ResourceManagerUrlTemplate, baseBrarezaUrl, resourceGuid.ToString("B")),
						HttpUtility.HtmlEncode(displayName));

					// The separator goes only between links, never after the last one.
					if (++counter < computerResourceGuids.Count)
					{
						builder.Append(HtmlSeparator);
					}
				}
			}

			if (builder == null)
			{
				return String.Empty;
			}
			else
			{
				return builder.ToString();
			}
		}

		public void Initialize(Attribute parameterAttribute, string propertyName, Data.ITaskExecutionInstance instance)
		{
			// The as cast gives null when the property is not a GuidCollection, and ToHtml then
			// throws.
			this.Text = ToHtml(instance.OutputPropertyValues[propertyName] as GuidCollection, Server.BaseBrarezaUrl);
		}

		public bool ShouldDisplay
		{
			// An empty collection leaves Text empty, so nothing is displayed.
			get { return !String.IsNullOrEmpty(this.Text); }
		}
	}
}
