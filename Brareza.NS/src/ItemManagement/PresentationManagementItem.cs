using System;

namespace Brareza.NS.ItemManagement
{
    /// <summary>
    /// <para>
    /// This class is meant to be inherited by classes/items which are also management items
    /// in that they have a corrosponding ManagementItem instance in the database and
    /// should have their logging collators and management entries have the same settings.
    /// This class inherits from <see cref="Brareza.NS.ItemManagement.ManagementItem"/> which
    /// will automatically handle this functionality.
    /// </para>
    /// </summary>
    /// <remarks>
    /// This class is almost identical to PresentationItem, except that it is derived
    /// from ManagementItem.
    /// </remarks>
    /// <seealso cref="Brareza.NS.ItemManagement.ManagementItem"/>
    /// <seealso cref="Brareza.NS.ItemManagement.PresentationItem"/>
    /// <seealso cref="Brareza.NS.ItemManagement.Item"/>
    [Serializable]
    [System.Runtime.InteropServices.Guid("317BF885-1E93-4f8a-B38A-E73F35AB2504")]
    public class PresentationManagementItem : ManagementItem
    {
    }
}
