/*
 * Internal enum naming the modes Computers, Users and All.
 */
namespace Brareza.WebControls
{
    internal enum FilterBuilderModes { Computers, Users, All };


}
