/*
 * Declares one method, UpdateItem, which receives an XmlElement for the kind of update.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    [Guid("1d407F6E-BA9C-2CE6-A1F5-FCD8C7A9E235")]
    public interface IItemUpdate
    {
        void UpdateItem(XmlElement updateTypeElement);
    }
}
