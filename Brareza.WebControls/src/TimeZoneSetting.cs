/*
 * Declares four values, numbered 0 to 3; an unassigned field defaults to Local.
 */
namespace Brareza.WebControls 
{
	public enum TimeZoneSetting { Local, Server, UTC, UseConsoleLocalTime }
}
