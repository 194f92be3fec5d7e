using System;
using System.Collections.ObjectModel;

namespace Brareza.Common
{
    /// <summary>
    /// An ordered list of integers, such as platform ids.
    /// </summary>
    [Serializable]
    public class IntCollection : Collection<int>
    {
    }
}
