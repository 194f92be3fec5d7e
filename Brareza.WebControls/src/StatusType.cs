/*
 * Seven status kinds; Info and Information are separate values, as are OK and Success.
 */
namespace Brareza.WebControls
{
    public enum StatusType
    {
        Info,
        Warning,
        Error,
        Information,
        Critical,
        Success,
        OK
    }


}
