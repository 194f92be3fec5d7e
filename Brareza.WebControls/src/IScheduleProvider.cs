/*
 * Contract with one method that returns the list of shared schedules.
 */
using System.Collections.Generic;

namespace Brareza.WebControls
{
    public interface IScheduleProvider
    {
        IList<ISharedSchedule> GetSharedSchedules();
    }


}
