// Stand-in for Infragistics.WebUI.UltraWebChart.UltraChart and its ChartDataClicked event: a chart area whose data clicks post back the clicked row.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.UltraChart.Shared.Events;

namespace Infragistics.UltraChart.Shared.Events
{
	public class ChartDataEventArgs : EventArgs
	{
		public ChartDataEventArgs( int dataRow )
		{
			DataRow = dataRow;
		}

		public int DataRow { get; private set; }
	}

	public delegate void ChartDataClickedEventHandler( object sender, ChartDataEventArgs e );
}

namespace Infragistics.WebUI.UltraWebChart
{
	public class UltraChart : WebControl, IPostBackEventHandler
	{
		public UltraChart() : base( HtmlTextWriterTag.Div ) { }

		public string JavaScriptFileName { get; set; }

		/// The page that serves the chart's rendered images.
		public string ImagePipePageName { get; set; }

		public event ChartDataClickedEventHandler ChartDataClicked;

		/// A click on a data row posts back its index as the event argument.
		public void RaisePostBackEvent( string eventArgument )
		{
			int row;
			if ( ChartDataClicked != null && int.TryParse( eventArgument, NumberStyles.Integer, CultureInfo.InvariantCulture, out row ) )
				ChartDataClicked( this, new ChartDataEventArgs( row ) );
		}

		protected override void AddAttributesToRender( HtmlTextWriter writer )
		{
			base.AddAttributesToRender( writer );
			if ( !string.IsNullOrEmpty( ImagePipePageName ) )
				writer.AddAttribute( "data-imagepipe", ImagePipePageName );
		}
	}
}
