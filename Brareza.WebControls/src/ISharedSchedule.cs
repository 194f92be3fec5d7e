/*
 * Shared schedule with display text, a value, schedule XML and a Guid string.
 */
namespace Brareza.WebControls
{
    public interface ISharedSchedule
    {
        string Text { get; }
        string Value { get; }
        string ScheduleXml { get; }
        string ScheduleGuid { get; }
    }


}
