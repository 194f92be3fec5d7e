using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.DotNetLib.UI.WebControls
{
    // A page layout of three stacked sections: the top and bottom keep their heights, the middle takes the rest.
    [ParseChildren(true), PersistChildren(false)]
    public class SectionLayoutControl : CompositeControl, INamingContainer
    {
        private readonly SectionLayoutSection m_top = new SectionLayoutSection(SectionLayoutControlSectionType.Top);
        private readonly SectionLayoutSection m_middle = new SectionLayoutSection(SectionLayoutControlSectionType.Middle);
        private readonly SectionLayoutSection m_bottom = new SectionLayoutSection(SectionLayoutControlSectionType.Bottom);

        public SectionLayoutControl()
        {
            Width = Unit.Percentage(100);
            Height = Unit.Percentage(100);
            Controls.Add(m_top);
            Controls.Add(m_middle);
            Controls.Add(m_bottom);
        }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SectionLayoutSection TopSection
        {
            get { return m_top; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SectionLayoutSection BottomSection
        {
            get { return m_bottom; }
        }
    }
}
