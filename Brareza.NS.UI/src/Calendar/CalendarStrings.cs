using System.Runtime.InteropServices;
using System;
using System.Resources;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Calendar
{
    /// <summary>
    /// Simple class for internal use within the calendar. Get ResourceManager with typeof(CalendarStrings) 
    /// and store that reference locally at once.
    /// </summary>
    [Guid("07b6b8f2-54e0-44d9-86b5-c4b165db4169")]
    class CalendarStrings
    {
    }
}
