/*
 * Internal obsolete type with a COM Guid and only an empty public constructor; it holds no state
 * and does nothing.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using System.Xml.Serialization;
using System.Resources;

namespace Brareza.NS.StandardItems.Query
{
	#region MetaObjectResources
	[Guid("a987b27c-b156-4cbd-b623-7fd3ad4776e0")]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    internal class MetaObjectResources
	{
        public MetaObjectResources()
        {
        }
    }
	#endregion

}
