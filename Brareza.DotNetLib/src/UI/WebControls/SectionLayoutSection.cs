using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.DotNetLib.UI.WebControls
{
    // One section of a SectionLayoutControl; a height of 0 em leaves it to size itself (the middle section fills the rest).
    [ParseChildren(false), PersistChildren(true)]
    public class SectionLayoutSection : Panel
    {
        public SectionLayoutSection(SectionLayoutControlSectionType sectionType)
        {
            SectionType = sectionType;
            ID = sectionType.ToString().ToLowerInvariant() + "Section";
            Width = Unit.Percentage(100);
        }

        public SectionLayoutControlSectionType SectionType { get; private set; }

        public double SectionHeightEm { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (SectionHeightEm > 0)
                Height = new Unit(SectionHeightEm, UnitType.Em);
            else if (SectionType == SectionLayoutControlSectionType.Middle)
                Style["overflow"] = "auto";
            base.AddAttributesToRender(writer);
        }
    }
}
