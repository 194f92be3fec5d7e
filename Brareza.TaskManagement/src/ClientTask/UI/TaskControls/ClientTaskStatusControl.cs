/*
 * Shows a client task's run history in the grid. GetDataProvider returns a
 * ClientTaskStatusControlGridProvider that is built from the current task and the chosen view.
 * AddGridColumns lays out the columns whose templates read the extra fields that provider adds to
 * each row. The base CreateChildControls calls AddGridColumns, and any member that reads Task
 * throws until a task has been set.
 */
namespace Brareza.TaskManagement.ClientTask.UI.TaskControls
{
	using System;
	using System.Data;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Web;

	using Brareza.TaskManagement.UI.TaskControls;
	using Brareza.NS.Utilities;
	using Brareza.DotNetLib.Logging;

	/// <summary>
	///	Summary description for ClientTaskStatusControl.
	/// </summary>
	[Guid("b98bf195-8de9-4cd7-99c8-50c3d2623992")]
	public class ClientTaskStatusControl : 
		TaskStatusControl
	{
		private static readonly BrarezaResourceManager _rm =
			BrarezaResourceManager.GetResourceManager(typeof (ClientTaskStatusControl));
		
		
		protected override Brareza.TaskManagement.UI.Controls.Grid.IGridDataTableProvider GetDataProvider()
		{
			// Task throws until SetTaskInstance, SaveTaskValues or ResetControl has stored a task.
			// UseHierarchyData is true whenever the view drop-down is on any entry but the first,
			// which ResetControl fills as "current".
			return new ClientTaskStatusControlGridProvider(Task, UseHierarchyData);
		}

		/// <summary>
		/// Gets called when the user selects a task in the foldertree
		/// </summary>
		/// <param name="task"></param>
		public override void ResetControl(IBaseTask task)
		{
			EnsureChildControls();
			// The base stores the task, then refills the view drop-down with its current and
			// archive entries.
			base.ResetControl (task);
		}
	
		/// <summary>
		/// Adds component grid columns
		/// </summary>
		protected override void AddGridColumns()
		{
			// The base adds the TaskInstanceGuid column first, so every column below follows it.
			base.AddGridColumns ();

			// The template is used as a format pattern whose {0} receives a text field's name.
			// Each date column is bound to its raw field but shows the matching "...Text" field.
			string htmlPreFormattedTemplateWithFixedSmallDate = DefaultDataTemplate;

			Options.AddColumn(String.Empty,			"TaskVersionGuid",	String.Empty,				150,		false, false, false);
			Options.AddColumn(_rm.GetString("createTime"),	"CreateTime",	String.Empty,									100,		false, false, false);
			Options.AddColumn(_rm.GetString("endtime"),		"EndTime",		String.Format(htmlPreFormattedTemplateWithFixedSmallDate, "EndTimeText"),	100,		false, false, false);
			Options.AddColumn(_rm.GetString("notStarted"),	"NotStarted",	String.Empty,									90,			false, false, false);
			Options.AddColumn(_rm.GetString("started"),		"Started",		String.Empty,									90,			false, false, false);
			Options.AddColumn(_rm.GetString("completedSuccess"),	"CompletedSuccess",	String.Empty,								90,			false, false, false);
			Options.AddColumn(_rm.GetString("completedFailed"),	"CompletedFail",	String.Empty,												90,			false, false, false);
			Options.AddColumn(_rm.GetString("stopRequested"),		"StopRequested",	String.Empty,		90,			false, false, false);
			Options.AddColumn(_rm.GetString("startDate"),			"StartDate",		String.Format(htmlPreFormattedTemplateWithFixedSmallDate, "StartDateText"),						100,		false, false, true);   
			Options.AddColumn(_rm.GetString("endDate"),				"EndDate",			String.Format(htmlPreFormattedTemplateWithFixedSmallDate, "EndDateText"),						100,		false, false, true);

			// The template is filled with the row's two icon fields and its instance name, so the
			// description column shows both icons before the name.
			String taskResourceIconAndTextTemplate = String.Format(TwoIconAndTextTemplate, 
										"StatusIcon", "Icon", "InstanceName");

			Options.AddColumn(_rm.GetString("taskdesc"),			"InstanceName",			taskResourceIconAndTextTemplate,			250,	true, false, true);
			Options.AddColumn(_rm.GetString("starttime"),			"StartTime",		String.Format(htmlPreFormattedTemplateWithFixedSmallDate, "StartTimeText"),						160,	true, false, false);
			Options.AddColumn(_rm.GetString("startedby"),			"ExecutedBy",			String.Empty,									160,		false, false, true);
			Options.AddColumn(_rm.GetString("computers"),			"Total",			String.Empty,										75,			true, false, true);

			string barFormatString, forMultiColorBar;
			// The placeholders are passed in as literal field tokens, such as
			// "{PercentSucceeded}", in the same form as the base's "{TaskInstanceGuid}". The grid
			// fills them from each row. PercentOther, StatusBarDisplay and StatusTextDisplay only
			// exist because the grid provider's UpdateData adds them.
			barFormatString = String.Format(Brareza.TaskManagement.UI.TaskControls.StatusBar.GetHtmlTemplate(),
				"{PercentSucceeded}",
				"{PercentFailed}",
				"{PercentReplicated}",
				"{PercentOther}", 
				"{StatusText}");

			// Doubled braces survive formatting as single ones, so {StatusBarDisplay} and
			// {StatusText} stay as row tokens. The provider sets one div to "block" and the other
			// to "none": schedule rows show plain text, all other rows show the bar.
			forMultiColorBar=String.Format("<div class=\"AGridText\" style=\"display: {{StatusBarDisplay}}\">{0}</div><div class=\"AGridText\" style=\"display: {{StatusTextDisplay}}\"><nobr>{{StatusText}}</nobr></div>", barFormatString);
			Options.AddColumn(_rm.GetString("status"),				"StatusText",	forMultiColorBar,				250,	true, false, true);

			// The newest start time sorts first. The base data provider turns a missing or minimum
			// StartTime into DateTime.MaxValue, so those rows also sort at the top.
			Options.SortColumn = "StartTime";
			Options.SortAscending = false;
		}
	}
}
