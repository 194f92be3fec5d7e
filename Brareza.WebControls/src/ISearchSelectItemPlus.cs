/*
 * Search item that adds Type and Tooltip strings to the base item.
 */
using System;

namespace Brareza.WebControls
{
    public interface ISearchSelectItemPlus:ISearchSelectItem
    {
        string Type { get; }
        string Tooltip { get; }
    }
}
