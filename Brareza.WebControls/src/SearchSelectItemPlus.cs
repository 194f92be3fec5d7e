namespace Brareza.WebControls
{
    /// <summary>
    /// A search-select item that also carries a type and a tooltip.
    /// </summary>
    public class SearchSelectItemPlus : SearchSelectItem, ISearchSelectItemPlus
    {
        private string _type = string.Empty;
        private string _tooltip = string.Empty;

        public SearchSelectItemPlus(string text, string value) : base(text, value)
        {
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set { _tooltip = value; }
        }
    }
}
