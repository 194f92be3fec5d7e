using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.Data;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// Levels run from None = 0 to Full = 2, so a default-initialized value means no support.
	/// </summary>
	public enum BrowserSupportLevel
	{
		None = 0,
		Downlevel = 1,
		Full = 2,
	}
	/// <summary>
	/// A view is the part of report rendering which controls what 
	/// is rendered and how.
	/// </summary>
	[Guid("0C6783D3-7D13-46a3-B70D-3633D7B64557")]
	public interface IView
	{
		/// <summary>
		/// Enabled and Default are separate settings, so one view can be both.
		/// </summary>
		bool Enabled { get; set; }
		bool Default { get; set; }
		string ToCopyString(DataView view);

		/// <summary>
		/// ToXml and FromXml should stay symmetric so that a view's saved settings load back the
		/// same.
		/// </summary>
		void ToXml(XmlWriter xw);
		void FromXml(XmlNode xml);

		/// <summary>
		/// Returns a new control each time; the control binds to a report through its DataSource.
		/// </summary>
		IViewControl NewRenderingControl();
	}
}
