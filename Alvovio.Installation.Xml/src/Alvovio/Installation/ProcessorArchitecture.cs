/*
 * Gives processor bitness the values 1 and 2, with zero as Unknown.
 */
namespace Alvovio.Installation
{
    public enum ProcessorArchitecture
    {
        Unknown = 0,
        Proc32Bit = 0x1,
        Proc64Bit = 0x2,
    }
}
