/*
 * Signature for a callback that takes a list of item Guids and returns another list of Guids.
 */
using System;
using System.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
    public delegate List<Guid> FilterDelegate( List<Guid> itemGuids );
}
