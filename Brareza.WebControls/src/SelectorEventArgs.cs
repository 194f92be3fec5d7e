using System;

namespace Brareza.WebControls
{
    /// <summary>
    /// The guids and names of the items chosen in a selector.
    /// </summary>
    public class SelectorEventArgs : EventArgs
    {
        public string[] selectedGuids;
        public string[] selectedNames;
    }
}
