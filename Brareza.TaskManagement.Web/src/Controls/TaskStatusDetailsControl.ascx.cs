/*
 * Declares the server-side fields of a user control that shows a task's status as a table of
 * paired labels. Each pair has a name label and a value label, for start time, who started the
 * task and total computers, and then counts for in-progress, queued, running, finished, succeeded,
 * replicated and failed. Each count pair also has its own HtmlTableRow field, so a whole row can
 * be shown or hidden on its own. The class has no logic of its own, and its constructor is empty.
 */
namespace Brareza.TaskManagement.Web.Controls
{
	public class TaskStatusDetailsControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// Fields are protected so the ASP.NET markup can bind controls to them by matching ID.
		/// </summary>
		protected Brareza.WebControls.Secure.LabelControl lNameStartTime;
		protected Brareza.WebControls.Secure.LabelControl lValueStartTime;
		protected Brareza.WebControls.Secure.LabelControl lNameStartedBy;
		protected Brareza.WebControls.Secure.LabelControl lValueStartedBy;
		protected Brareza.WebControls.Secure.LabelControl lNameTotalComputers;
		protected Brareza.WebControls.Secure.LabelControl lValueTotalComputers;
		/// <summary>
		/// Only the count rows have row fields; start time, started-by and total computers have
		/// none, so those rows can't be hidden from here.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlTableRow trInProgress;
		protected Brareza.WebControls.Secure.LabelControl lNameInProgress;
		protected Brareza.WebControls.Secure.LabelControl lValueInProgress;
		protected System.Web.UI.HtmlControls.HtmlTableRow trQueued;
		protected Brareza.WebControls.Secure.LabelControl lNameQueued;
		protected Brareza.WebControls.Secure.LabelControl lValueQueued;
		protected System.Web.UI.HtmlControls.HtmlTableRow trRunning;
		protected Brareza.WebControls.Secure.LabelControl lNameRunning;
		protected Brareza.WebControls.Secure.LabelControl lValueRunning;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFinished;
		protected Brareza.WebControls.Secure.LabelControl lNameFinished;
		protected Brareza.WebControls.Secure.LabelControl lValueFinished;
		protected System.Web.UI.HtmlControls.HtmlTableRow trSucceeded;
		protected Brareza.WebControls.Secure.LabelControl lNameSucceeded;
		protected Brareza.WebControls.Secure.LabelControl lValueSucceeded;
		protected System.Web.UI.HtmlControls.HtmlTableRow trReplicated;
		protected Brareza.WebControls.Secure.LabelControl lNameReplicated;
		protected Brareza.WebControls.Secure.LabelControl lValueReplicated;
		protected System.Web.UI.HtmlControls.HtmlTableRow trFailed;
		protected Brareza.WebControls.Secure.LabelControl lNameFailed;
		protected Brareza.WebControls.Secure.LabelControl lValueFailed;

		public TaskStatusDetailsControl()
		{
		}
	}
}
