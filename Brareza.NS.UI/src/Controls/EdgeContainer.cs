/*
 * Renders one side of a tab strip. A plain client gets the child controls unchanged. A scripting
 * client gets two spans, around the first and the second child, and their inline display styles
 * are set from the strip's selected tab so that the span matching the current selection starts
 * visible.
 */
using System;
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
  /// <summary>
  /// Represents contents of one edge.
  /// </summary>
  [Obsolete("This class will be removed or made internal to the platform.")]
  [ControlBuilder(typeof(TemplateControlBuilder))]
  public class EdgeContainer : SeparatorContainer
  {
    internal EdgeContainer(ContainerEdge edge, TabStripCtrl tabStripCtrl)
      : base(tabStripCtrl)
    {
      this.edge = edge;
    }

    /// <summary>
    /// Which edge this container is in.
    /// </summary>
    public ContainerEdge Edge
    {
      get { return edge; }
    }

    /// <summary>
    /// The <see cref="Edge"/> that this container will occupy.
    /// </summary>
    private ContainerEdge edge;

    /// <summary>
    /// Write out contents dumb client.
    /// </summary>
    /// <param name="writer">Output writer</param>
    protected override void RenderDumbClient(HtmlTextWriter writer)
    {
      // No spans or display styles here, so every child is written as it is.
      base.RenderChildren(writer);
    }

    /// <summary>
    /// Write out contents smart client.
    /// </summary>
    /// <param name="writer">Output writer</param>
    protected override void RenderSmartClient(HtmlTextWriter writer)
    {
      // WriteBeginTag leaves the tag open, so the style attribute and the closing '>' must be
      // written by hand.
      writer.WriteBeginTag("span");
      writer.WriteAttribute("id", UniqueID + "_unselected");
      writer.Write(" style");
      writer.Write("=\"");
      // A Right edge hides this span when SelectedTabIndex equals LeftTabIndex, and a Left edge
      // hides it when it equals RightTabIndex; every other case shows it.
      writer.WriteStyleAttribute("display",
        (Edge == ContainerEdge.Right && TabStrip.SelectedTabIndex == LeftTabIndex) || 
        (Edge == ContainerEdge.Left && TabStrip.SelectedTabIndex == RightTabIndex)
        ? "none" : "inline");
      writer.Write('"');
      writer.Write('>');
      Controls[0].RenderControl(writer);
      writer.WriteEndTag("span");

      // Indexes 0 and 1 are both read, so at least two child controls are required. For a Right
      // edge this span is shown exactly when the first one is hidden.
      if (Edge == ContainerEdge.Right)
      {
        writer.WriteBeginTag("span");
        writer.WriteAttribute("id", UniqueID + "_leftselected");
        writer.Write(" style");
        writer.Write("=\"");
        writer.WriteStyleAttribute("display",
          TabStrip.SelectedTabIndex == LeftTabIndex ? "inline" : "none");
        writer.Write('"');
        writer.Write('>');
        Controls[1].RenderControl(writer);
        writer.WriteEndTag("span");
      }
      else
      {
        writer.WriteBeginTag("span");
        writer.WriteAttribute("id", UniqueID + "_rightselected");
        writer.Write(" style");
        writer.Write("=\"");
        writer.WriteStyleAttribute("display",
          TabStrip.SelectedTabIndex == RightTabIndex ? "inline" : "none");
        writer.Write('"');
        writer.Write('>');
        Controls[1].RenderControl(writer);
        writer.WriteEndTag("span");
      }
    }
  }
}
