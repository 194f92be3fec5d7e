/*
 * Defines a void callback that receives a VirtualWindowControl and a VirtualWindowEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void VirtualWindowControlEventHandler( VirtualWindowControl virtualWindowControl, VirtualWindowEventArgs e );
}
